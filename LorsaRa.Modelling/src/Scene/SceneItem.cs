/*
 * Provides an abstract base for scene objects that carry a name, a description and an untyped tag,
 * built on DynamicProperties so that public setters go through SetValue. A static constructor
 * creates property descriptors for Name and Description in the general group, and
 * AvailableProperties appends them to the base list. Serialization writes all three fields. The
 * nested Activator reads them back straight into the fields, so deserialization raises no change
 * notifications, and the Set...Fast methods skip notifications the same way.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
    public abstract class SceneItem : DynamicProperties, ISceneItem
    {
        public static readonly IProperty NameProperty;
        public static readonly IProperty DescriptionProperty;

        private string _name;
        private string _description;
        private object _tag;

        static SceneItem()
        {
            ResourceValue<string> group = new ResourceValue<string>("Group_General");
            // Only Name and Description get descriptors, so Tag is serialized but never appears in
            // AvailableProperties.
            NameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SceneItem>(nameof(Name), false, false, new ResourceValue<string>(nameof(Name)), null);
            Metadata.Group[NameProperty.Metadata] = group;
            DescriptionProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SceneItem>(nameof(Description), false, false, new ResourceValue<string>(nameof(Description)), null);
            Metadata.Group[DescriptionProperty.Metadata] = group;
        }

        protected SceneItem()
        {
        }

        protected SceneItem(string name)
        {
            _name = name;
        }

        public string Name
        {
            get => _name;
            // String != compares by value, so assigning an equal string passes false as the
            // changed flag.
            set => SetValue(nameof(Name), value != _name, value, ref _name);
        }
        public virtual string DefaultName => null;

        public string Description
        {
            get => _description;
            set => SetValue(nameof(Description), value != _description, value, ref _description);
        }

        public object Tag
        {
            get => _tag;
            // For object, != compares references, so a distinct but equal boxed value still counts
            // as a change.
            set => SetValue(nameof(Tag), value != _tag, value, ref _tag);
        }

        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(NameProperty, DescriptionProperty);

        /// <summary>
        /// Falls back to the type's default text while Name is null.
        /// </summary>
        public override string ToString() => Name ?? base.ToString();

        public abstract class Activator : DynamicProperties.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // Base fields are restored first; the three fields here are then written directly,
                // not through the property setters.
                base.FillProperties(data, item);
                (item as SceneItem)._name = (string)data.GetPropertyValue(nameof(Name));
                (item as SceneItem)._description = (string)data.GetPropertyValue(nameof(Description));
                (item as SceneItem)._tag = data.GetPropertyValue(nameof(Tag));
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_name, nameof(Name));
            data.AddReferenceType(_description, nameof(Description));
            data.Add(_tag, nameof(Tag), SerializationType.ReferenceType);
        }

        /// <summary>
        /// These write the field without SetValue, so listeners get no change notification.
        /// </summary>
        public void SetNameFast(string name) => _name = name;
        public void SetDescriptionFast(string description) => _description = description;
        public void SetTagFast(object tag) => _tag = tag;
    }
}
