/*
 * Represents a scene layer: a named scene item with a visibility flag and a Guid identity, where
 * equality against any IId<Guid> compares Ids only. Serialization adds both fields after the base
 * ones. The Activator creates the layer from its stored Id, then fills fields directly, passing
 * true for IsVisible as the fallback value.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Modelling.Scene
{
    public class SceneNodeLayer : SceneItem, ISceneNodeLayer
    {
        private bool _isVisible;
        private Guid _id;
        /// <summary>
        /// Each default-constructed layer gets a new random Id.
        /// </summary>
        public SceneNodeLayer() : this(Guid.NewGuid())
        {
        }
        public SceneNodeLayer(Guid id) : this(id, null)
        {
        }

        public SceneNodeLayer(Guid id, string name, bool isVisible = true) : base(name)
        {
            _isVisible = isVisible;
            _id = id;
        }

        public bool IsVisible { get => _isVisible; set => SetValue(nameof(IsVisible), value != _isVisible, value, ref _isVisible); }

        public Guid Id => _id;

        public virtual bool Equals(IId<Guid> other)
        {
            if(other == null)
            {
                return false;
            }

            // Name and visibility take no part in this comparison.
            return Id.Equals(other.Id);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_isVisible, nameof(IsVisible));
            data.AddValueType(_id, nameof(Id));
        }

        public class Activator : SceneItem.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new SceneNodeLayer((Guid)data.GetPropertyValue(nameof(Id)));
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // Id is assigned again from the same stored value that CreateObject already used.
                base.FillProperties(data, item);
                (item as SceneNodeLayer)._isVisible = data.GetPropertyValue(nameof(IsVisible), true);
                (item as SceneNodeLayer)._id = (Guid)data.GetPropertyValue(nameof(Id));
            }
        }
    }
}
