/*
 * Base for dimension annotation nodes that group a text node with material-carrying geometry.
 * Property setters report changes through SetValue, and DoOnPropertyChanged reacts by rebuilding
 * through Update, pushing materials again, or swapping the text node in Children. Update calls
 * DoUpdate, which refreshes the text node and then assigns materials through abstract hooks, all
 * with the current action stack suppressed. SuppressUpdate lets callers hold off rebuilds while
 * several properties change. Cloning drops the text node and children and rebuilds them, while the
 * Activator restores fields directly during deserialization.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    using LorsaRa.Modelling.Dimensions;
    public abstract class Dimension<V> : GroupNode<V>, IDimension<V>
        where V : struct, IVector<V, double>
    {
        private SurfaceMaterial<V> _material;
        private TextMaterial<V> _textMaterial;
        private TextNode<V> _textNode;
        private string _value;
        private DimensionEnd _dimensionEndType;
        private double _dimensionEndSize;

        #region IDimension<V> Members

        public string Value
        {
            get { return _value; }
            set { SetValue<string>("Value", value != _value, value, ref _value); }
        }

        public DimensionEnd DimensionEnd
        {
            get { return _dimensionEndType; }
            set { SetValue<DimensionEnd>("DimensionEnd", value != _dimensionEndType, value, ref _dimensionEndType); }
        }

        public double DimensionEndSize
        {
            get { return _dimensionEndSize; }
            set { SetValue<double>("DimensionEndSize", value != _dimensionEndSize, value, ref _dimensionEndSize); }
        }

        public TextMaterial<V> TextMaterial
        {
            get { return _textMaterial; }
            set
            {
                // Null is rejected here as in the constructor.
                ValidationHelper.ValidateNonNullArgument(value, "TextMaterial");
                SetValue<TextMaterial<V>>("TextMaterial", value != _textMaterial, value, ref _textMaterial);
            }
        }

        public SurfaceMaterial<V> Material
        {
            get { return _material; }
            set { SetValue<SurfaceMaterial<V>>("Material", value != _material, value, ref _material); }
        }

        public TextNode<V> TextNode
        {
            get { return _textNode; }
            // Replacing the text node moves it in Children through the "TextNode" case of
            // DoOnPropertyChanged.
            protected set { SetValue<TextNode<V>>("TextNode", value != _textNode, value, ref _textNode); }
        }

        protected Dimension(TextMaterial<V> textMaterial)
        {
            ValidationHelper.ValidateNonNullArgument(textMaterial, "TextMaterial");
            _textMaterial = textMaterial;
        }

        #endregion

        public abstract void FillBoundingRegion(CompoundBoundingRegion<V> compoundBoundingRegion);

        /// <summary>
        /// Non-null only while a suppression set up by SuppressUpdate is in place; the release
        /// callback resets it to null.
        /// </summary>
        private SuppressHelper<Dimension<V>, string> _suppressUpdateHelper;

        public IDisposable SuppressUpdate()
        {
            // The callback given to Suppress clears the helper field before calling Update, so
            // Update finds no suppression and performs the deferred rebuild.
            SuppressHelper<Dimension<V>, string>.Suppress(this, ref _suppressUpdateHelper, string.Empty, (parameter) =>
                {
                    _suppressUpdateHelper = null;
                    this.Update();
                });
            return _suppressUpdateHelper;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType<SurfaceMaterial<V>>(_material, "Material");
            data.AddReferenceType<TextMaterial<V>>(_textMaterial, "TextMaterial");
            data.AddReferenceType<TextNode<V>>(_textNode, "TextNode");
            data.AddReferenceType<string>(_value, "Value");
            data.AddValueType<DimensionEnd>(_dimensionEndType, "DimensionEndType");
            data.AddValueType<double>(_dimensionEndSize, "DimensionEndSize");
            data.Add(TextNode, "TextNode");
        }

        #region System.Object Members

        public override string ToString()
        {
            // Shows the dimension's Value, which is null until one is set or deserialized.
            return _value;
        }

        #endregion

        protected virtual double TextYOffset
        {
            // Half the text height plus 0.0001; for example a text node 2 high gives 1.0001. With
            // no text node the offset is 0.
            get { return TextNode != null ? TextNode.Size.Height / 2d + 0.0001d : 0d; }
        }

        protected void Update()
        {
            // While a SuppressUpdate scope is active the rebuild is skipped entirely.
            if (_suppressUpdateHelper == null || !_suppressUpdateHelper.IsSuppressedInternal)
            {
                // The node and material replacements made by DoUpdate run with the current action
                // stack suppressed.
                using (ActionStack.SuppressCurrent())
                    DoUpdate();
            }
        }

        protected virtual void DoUpdate()
        {
            // The text node is refreshed before materials are assigned, so SetMaterialToNodes sees
            // the current nodes.
            UpdateTextNode();
            SetMaterialToNodes();
        }

        protected abstract void UpdateTextNode();

        protected abstract void SetMaterialToNodes();

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // The base handling runs first, and each case returns, so one change triggers at most
            // one rebuild here.
            switch (propertyName)
            {
                case "Value":
                    Update();
                    return;
                case "Material":
                    // A surface material change only pushes the material to the existing nodes,
                    // without a rebuild.
                    using (ActionStack.SuppressCurrent())
                        SetMaterialToNodes();
                    return;
                case "TextMaterial":
                    using (ActionStack.SuppressCurrent())
                    {
                        // The new text material is set on the current text node before the full
                        // rebuild.
                        if (TextNode != null)
                            TextNode.Material = TextMaterial;
                    }
                    Update();
                    return;
                case "TextNode":
                    // Keeps Children in step with the TextNode property: the old node is removed
                    // and the new one added.
                    if (oldValue is ISceneNode<V>)
                        Children.Remove(oldValue as ISceneNode<V>);
                    if (newValue is ISceneNode<V>)
                        Children.Add(newValue as ISceneNode<V>);
                    return;
            }
        }


        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as Dimension<V>;
            // The field is cleared directly and Children emptied, so no change handling runs;
            // AfterDoClone's Update then builds the clone's nodes.
            clone._textNode = null;
            clone.Children.Clear();
            return clone;
        }

        protected override void AfterDoClone(object clone, object context)
        {
            base.AfterDoClone(clone, context);
            (clone as Dimension<V>).Update();
        }

        public class Activator : SceneNode<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // Fields are written directly rather than through the setters, so deserialization
                // triggers no change handling or rebuild. Missing entries fall back to null,
                // DimensionEnd.Thin and 0. The text material is not read here and comes from the
                // constructor.
                base.FillProperties(data, item);
                (item as Dimension<V>)._value = data.GetPropertyValue<string>("Value", null);
                (item as Dimension<V>)._dimensionEndType = data.GetPropertyValue<DimensionEnd>("DimensionEndType", DimensionEnd.Thin);
                (item as Dimension<V>)._dimensionEndSize = data.GetPropertyValue<double>("DimensionEndSize", 0);
                (item as Dimension<V>)._material = data.GetPropertyValue<SurfaceMaterial<V>>("Material", null);
                (item as Dimension<V>)._textNode = data.GetPropertyValue<TextNode<V>>("TextNode", null);
            }
        }

    }
}
