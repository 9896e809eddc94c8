/*
 * Base for scene nodes whose children are generated from a Template node. Regenerate clears
 * Children, lets the subclass's DoRegenerate fill them with clones from CloneTemplate, and then
 * publishes one reset notification. It runs again when Template is replaced or the template
 * reports a change. Cloning and deserialization register the template so that those changes reach
 * this node.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Nodes.Factories
{
    public abstract class SceneNodeFactory<V> : SceneNode<V>
        where V : struct, IVector<V, double>
    {
        public static readonly IProperty TemplateProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SceneNodeFactory<V>>(nameof(Template));
        private ISceneNode<V> _template;
        private bool _skipRegeneration = false;

        public ISceneNode<V> Template { get => _template; set => SetValue(nameof(Template), value, ref _template); }
        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(TemplateProperty);
        public bool SkipRegeneration { get => _skipRegeneration; set => _skipRegeneration = value; }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_template, nameof(Template), SerializationType.ReferenceType);
        }

        public void Regenerate()
        {
            // Guards against re-entry, since changes raised during the rebuild could call
            // Regenerate again. Setting the flag back to false from outside does not regenerate by
            // itself.
            if (SkipRegeneration) return;
            SkipRegeneration = true;
            using (Children.SuppressChangeNotifications())
            {
                if (PrepareRegeneration())
                {
                    // In the base, DoRegenerate runs only when a template exists, so CloneTemplate
                    // can count on _template being set. AfterRegeneration runs either way.
                    DoRegenerate();
                }
                AfterRegeneration();
            }
            Children.OnItemsReset();
            SkipRegeneration = false;
        }

        protected abstract void DoRegenerate();

        protected virtual bool PrepareRegeneration()
        {
            Children.Clear();
            return Template != null;
        }

        protected virtual void AfterRegeneration()
        {
        }

        protected ISceneNode<V> CloneTemplate(SceneNodeCloningContext context)
        {
            ISceneNode<V> result = _template.Clone(context) as ISceneNode<V>;
            // Marks the clone and everything under it as generated.
            result.SetIsGeneratedRecursively(true);
            return result;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Template)) Regenerate();
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);
            if (sender == Template)
            {
                string propertyName = e.PropertyName();
                if (propertyName == null) return;

                // Ignores changes to Parent or to any property whose name ends in IsVisible, so
                // reparenting or hiding the template does not rebuild the children.
                if (propertyName == nameof(Parent) || propertyName.EndsWith(nameof(IsVisible))) return;
                Regenerate();
            }
        }

        protected override object DoClone(object context)
        {
            SceneNodeFactory<V> result = base.DoClone(context) as SceneNodeFactory<V>;
            if (_template != null)
            {
                // The copy of the template is registered, so the clone's OnSubChanged sees changes
                // to its own template.
                result._template = Template.Clone(context) as ISceneNode<V>;
                result.RegisterSubChange(true, result._template, nameof(Template));
            }
            return result;
        }

        public abstract class Activator : SceneNode<Vector3>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                SceneNodeFactory<V> factory = item as SceneNodeFactory<V>;
                // Assigns the field directly, not through Template, so deserialization skips the
                // property-changed path to Regenerate.
                factory._template = data.GetPropertyValue(nameof(Template)) as ISceneNode<V>;
                factory.RegisterSubChange(true, factory._template, nameof(Template));
            }
        }
    }
}
