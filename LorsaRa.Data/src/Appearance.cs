/*
 * Abstract base for appearances that carry a multi-culture name, an arbitrary tag and an optional
 * object they depend on. The static constructor registers the Name property descriptor and gives
 * it a sort path and the general group resource. Serialize writes Tag and Name, and the nested
 * Activator reads them back into the fields under the same keys. Cloning is shallow except for the
 * name, which gets its own copy.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;



namespace LorsaRa.Data
{
    using static LorsaRa.Common.Helper;
    using static LorsaRa.Common.PropertyDefinitions.Helper;

    public abstract class Appearance : IAppearance, ICloneable, ISerializable, IHaveAvailableProperties
    {
        public static readonly IProperty NameProperty;

        static Appearance()
        {
            NameProperty = Common.PropertyDefinitions.Helper.PropertyOf<Appearance>(nameof(Name),
                false, false, new ResourceValue<string>(nameof(Name)));
            // Sorting by Name uses the Current member of the multi-culture value, which is the
            // text for the current culture.
            Metadata.SortPath[NameProperty.Metadata] = nameof(IMultiCulture<string>.Current);
            Metadata.Group[NameProperty.Metadata] = Common.Collections.ResourceValue<string>.GetValue("Group_General");
        }

        private object _tag;
        private IMultiCulture<string> _name;

        protected Appearance()
        { }
        protected Appearance(IMultiCulture<string> name, object tag)
        {
            this._tag = tag;
            this._name = name;
        }

        public object Tag => _tag;

        public IMultiCulture<string> Name => _name;

        private object _dependsOnObject;

        /// <summary>
        /// Whether the appearance follows DependsOnObject.
        /// </summary>
        public virtual bool IsDependent => this is IDependantAppearance;

        public object DependsOnObject
        {
            get => _dependsOnObject;
            // The change hook is called on every assignment, even when the new value equals the
            // old one, and it receives both the new and the old value.
            set
            {
                var oldValue = _dependsOnObject;
                _dependsOnObject = value;
                DoOnPropertyChanged(nameof(DependsOnObject), value, oldValue);
            }
        }

        /// <summary>
        /// Empty hook; subclasses override it to react to changes such as a new DependsOnObject.
        /// </summary>
        protected virtual void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return NameProperty;
            }
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(this._tag, nameof(Tag));
            data.Add(this._name, nameof(Name));
        }

        public object Clone()
        {
            return DoClone();
        }

        /// <summary>
        /// MemberwiseClone copies the tag and DependsOnObject references as they are; only the name
        /// is copied separately through CloneOrDefault.
        /// </summary>
        protected virtual object DoClone()
        {
            Appearance clone = this.MemberwiseClone() as Appearance;
            clone._name = this._name.CloneOrDefault();
            return clone;
        }


        public abstract class Activator :
            IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties
            {
                get { return true; }
            }

            /// <summary>
            /// Sets the fields directly, using the same keys that Serialize writes; both casts
            /// assume that item is an Appearance.
            /// </summary>
            public virtual void FillProperties(IDeserializationData data, object item)
            {
                (item as Appearance)._tag = data.GetPropertyValue(nameof(Tag));
                (item as Appearance)._name = data.GetPropertyValue<IMultiCulture<string>>(nameof(Name));
            }
        }
    }
}
