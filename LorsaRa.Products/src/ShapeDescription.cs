/*
 * Base for shape descriptions that keep a collection of image appearances and report changes to
 * it, including changes inside the collection through RegisterSubChange. The collection can come
 * from a constructor, the property setter or deserialization, and each path registers sub-change
 * tracking for it. Serialize writes it as an array under "ShapesAppearances", and
 * Activator.FillProperties reads it back under the same name. Derived types supply
 * AvailableProperties and can build length properties through CreateProperty.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Modelling;
using LorsaRa.Physics.Flows.Connections;
using System;
using System.Collections.Generic;

namespace LorsaRa.Products
{
    public abstract class ShapeDescription : NotifyPropertyChange, IHaveAvailableProperties, ISerializable
    {
        private IEnumerable<LorsaRa.Data.ImageAppearance> _shapesAppearances;
        public ShapeDescription(IEnumerable<LorsaRa.Data.ImageAppearance> shapesAppearances = null)
        {
            _shapesAppearances = shapesAppearances;
            RegisterSubChange(true, _shapesAppearances, "ShapesAppearances");
        }

        /// <summary>
        /// The cast sends the call to the IEnumerable constructor. Without it, an array argument
        /// would match this params constructor in its normal form, and the constructor would call
        /// itself.
        /// </summary>
        public ShapeDescription(params LorsaRa.Data.ImageAppearance[] shapesAppearances) : this((IEnumerable<LorsaRa.Data.ImageAppearance>)shapesAppearances)
        {
        }

        public IEnumerable<LorsaRa.Data.ImageAppearance> ShapesAppearances
        {
            get { return _shapesAppearances; }
            // The changed flag compares references, so assigning the same collection instance
            // passes false to SetValue.
            set { SetValue("ShapesAppearances", (value != _shapesAppearances), value, ref _shapesAppearances, true); }
        }

        public abstract IEnumerable<IProperty> AvailableProperties { get; }

        /// <summary>
        /// Builds a writable property definition for a member of a derived shape type. The quality
        /// is metres and the display quality is metres times the milli prefix, so a stored value of
        /// 0.25 is shown as 250.
        /// </summary>
        protected static IProperty CreateProperty<T>(string name)
            where T : ShapeDescription
        {
            var result = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<T>(name, true, false, null);
            // All three read-only flags are cleared so the value can be edited through the
            // property.
            Metadata.IsReadOnlyValueAccess[result.Metadata] = false;
            Metadata.IsReadOnlyValue[result.Metadata] = false;
            Metadata.IsReadOnly[result.Metadata] = false;
            Metadata.Quality[result.Metadata] = Base.Meter;
            Metadata.DisplayQuality[result.Metadata] = LorsaRa.Common.Qualities.Helper.Multiply(Base.Meter, Prefixes.Milli);
            return result;
        }

        public abstract class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return true; } }

            public abstract object CreateObject(IDeserializationData data);

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                ShapeDescription shapeDescription = item as ShapeDescription;
                // Writes the field directly instead of going through the ShapesAppearances setter,
                // so no property change is raised while the object is being deserialized.
                shapeDescription._shapesAppearances =
                    data.GetPropertyValue("ShapesAppearances") as IEnumerable<LorsaRa.Data.ImageAppearance>;
                // The constructor registered sub-change tracking for whatever collection the
                // object was created with. The restored collection has to be registered here so
                // that changes inside it are reported.
                shapeDescription.RegisterSubChange(true, shapeDescription._shapesAppearances, "ShapesAppearances");
            }
        }

        public virtual void Serialize(ISerializationData data)
        {
            // Writes under the same "ShapesAppearances" name that Activator.FillProperties reads.
            data.AddArray(_shapesAppearances, "ShapesAppearances", false, SerializationType.ReferenceType);
        }
    }
}
