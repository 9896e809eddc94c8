/*
 * Holds the settings shared by its subclasses: a strictly positive Step, an unrestricted Offset
 * and an optional ItemRotation. Step and Offset carry a meter quality in their property metadata,
 * and a change to either is answered with Regenerate. ItemRotation is not among the names checked
 * there. All three values are serialized and restored by Activator, which writes the fields
 * directly.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.Factories
{
    public abstract class PolylineNodeFactory<V> : SceneNodeFactory<V> where V : struct, IVector<V, double>
    {
        public static IProperty StepProperty;
        public static IProperty OffsetProperty;
        public static IProperty ItemRotationProperty;

        static PolylineNodeFactory()
        {
            // Step and Offset are marked as lengths in meters through Metadata.Quality;
            // ItemRotation gets no quality.
            var prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineNodeFactory<V>>(nameof(Step), true, false, new ResourceValue<string>("Step"));

            StepProperty = prop;
            Metadata.Quality[prop.Metadata] = SI.Base.Meter;

            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineNodeFactory<V>>(nameof(Offset), true, false, new ResourceValue<string>("PolylineNodeFactoryOffset"));
            
            OffsetProperty = prop;
            Metadata.Quality[prop.Metadata] = SI.Base.Meter;
            
            ItemRotationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineNodeFactory<V>>(nameof(ItemRotation), true, false, new ResourceValue<string>("Rotation"));
        }
        
        /// <summary>
        /// Only Step needs a default here; Offset starts at 0 and ItemRotation at null as field
        /// defaults.
        /// </summary>
        protected PolylineNodeFactory()
        {
            _step = 1.0;
        }

        public double Step 
        { 
            get => _step;
            set
            {
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThan, nameof(Step));
                SetValue(nameof(Step), value != _step, value, ref _step); 
            }
        }

        /// <summary>
        /// Offset has no range check, so zero and negative values are accepted.
        /// </summary>
        public double Offset
        {
            get => _offset;
            set => SetValue(nameof(Offset), _offset != value, value, ref _offset, true);
        }

        public ITransformation<V, double> ItemRotation
        {
            get => _itemRotation;
            set => SetValue(nameof(ItemRotation), value, ref _itemRotation);
        }

        public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties => LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, StepProperty, OffsetProperty, ItemRotationProperty);

        /// <summary>
        /// Step is written as a value type, while ItemRotation and Offset go through Add; Activator
        /// reads all three back by the same names.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            
            data.AddValueType(_step, nameof(Step));
            data.Add(_itemRotation, nameof(ItemRotation));
            data.Add(_offset, nameof(Offset));
        }

        /// <summary>
        /// Only Step and Offset lead to Regenerate; an ItemRotation change is passed to the base
        /// handling alone.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Step) || propertyName == nameof(Offset))
            {
                Regenerate();
            }
        }

        private double _step;
        private double _offset;
        private ITransformation<V, double> _itemRotation;

        public abstract class Activator : SceneNodeFactory<V>.Activator
        {
            protected Activator()
            {
            }

            /// <summary>
            /// Writes the fields directly, skipping validation and change handling. Offset is read
            /// with a default argument of 0.0, while Step must be stored as a boxed double for its
            /// unboxing cast.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                (item as PolylineNodeFactory<V>)._step = (double) data.GetPropertyValue(nameof(Step));
                (item as PolylineNodeFactory<V>)._offset = data.GetPropertyValue(nameof(Offset), 0.0);
                (item as PolylineNodeFactory<V>)._itemRotation = (ITransformation<V, double>) data.GetPropertyValue(nameof(ItemRotation));
            }
        }
    }
}
