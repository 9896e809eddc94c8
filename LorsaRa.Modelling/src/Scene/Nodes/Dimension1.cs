/*
 * Base for dimensions that annotate a single target point with a line node and an end node.
 * Changes to the target point, either direction, or the inherited end type and size trigger
 * Update. The DoUpdate override runs the base text and material step first, then asks subclasses
 * for new line and end nodes, whose setters keep Children in step. The bounding region covers only
 * the text node.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    using LorsaRa.Modelling.Dimensions;
	public abstract class Dimension1<V> : Dimension<V>, IDimension1<V> 
        where V : struct, IVector<V, double>
	{
        private V _targetPoint;
        private V _outgoingDirection;
        private V _valueDirection;
        private ISceneNode<V> _lineNode;
        private ISceneNode<V> _lineNodeEnd;

        #region IDimensionNode Members

        /// <summary>
        /// Each change redraws the dimension.
        /// </summary>
        public V TargetPoint { get { return _targetPoint; } set { SetValue("TargetPoint", !_targetPoint.Equals(value), value, ref _targetPoint); } }

        /// <summary>
        /// V is a struct, so Equals compares values and an equal vector causes no change or
        /// rebuild.
        /// </summary>
        public V OutgoingDirection { get { return _outgoingDirection; } set { SetValue("OutgoingDirection", !_outgoingDirection.Equals(value), value, ref _outgoingDirection); } }

        public V ValueDirection { get { return _valueDirection; } set { SetValue("ValueDirection", !_valueDirection.Equals(value), value, ref _valueDirection); } }

        protected ISceneNode<V> LineNode
        {
            get { return _lineNode; }
            // Replacing the line node removes the previous one from Children and adds the new one
            // through DoOnPropertyChanged.
            set { SetValue<ISceneNode<V>>("LineNode", value != _lineNode, value, ref _lineNode); }
        }

        protected ISceneNode<V> LineNodeEnd
        {
            get { return _lineNodeEnd; }
            set { SetValue<ISceneNode<V>>("LineNodeEnd", value != _lineNodeEnd, value, ref _lineNodeEnd); }
        }

        #endregion

        protected Dimension1(TextMaterial<V> textMaterial)
            : base(textMaterial)
        {
        }

        /// <summary>
        /// Called on every rebuild; the returned node becomes LineNode and replaces the previous
        /// one in Children.
        /// </summary>
        protected abstract ISceneNode<V> UpdateLineNode();

        /// <summary>
        /// Called on every rebuild right after UpdateLineNode; the result becomes LineNodeEnd.
        /// </summary>
        protected abstract ISceneNode<V> UpdateLineNodeEnd();

        public override void FillBoundingRegion(CompoundBoundingRegion<V> compoundBoundingRegion)
        {
            // Only the text contributes, as an oriented box in the text node's global frame; the
            // line nodes are not added.
            if (TextNode != null)
                compoundBoundingRegion.Children.Add(TextNode.CreateOrientedBoundingBox(TextNode.GlobalTransformation));
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(TargetPoint, "TargetPoint");
            data.Add(OutgoingDirection, "OutgoingDirection");
            data.Add(ValueDirection, "ValueDirection");
            data.Add(LineNode, "LineNode");
            data.Add(LineNodeEnd, "LineNodeEnd");
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case "TargetPoint":
                case "OutgoingDirection":
                // End type and size are handled here because the base class rebuilds only for
                // Value and TextMaterial changes.
                case "DimensionEnd":
                case "DimensionEndSize":
                case "ValueDirection":
                    Update();
                    return;
                case "LineNode":
                case "LineNodeEnd":
                    if (oldValue is ISceneNode<V>)
                        Children.Remove(oldValue as ISceneNode<V>);
                    if (newValue is ISceneNode<V>)
                        Children.Add(newValue as ISceneNode<V>);
                    return;
            }
        }

        protected override void DoUpdate()
        {
            // Text and materials are refreshed first, then both line nodes are rebuilt; assigning
            // through the properties keeps Children in step.
            base.DoUpdate();
            LineNode = UpdateLineNode();
            LineNodeEnd = UpdateLineNodeEnd();
        }

        protected override void SetMaterialToNodes()
        {
            // Only LineNode receives the surface material, and only when it is a geometry node;
            // LineNodeEnd is left as the subclass returned it.
            if (LineNode is IGeometryNode<V>)
                (LineNode as IGeometryNode<V>).Material = Material;
        }

        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as Dimension1<V>;
            // The base clone has already emptied Children, so the line fields are cleared to
            // match; the Update in AfterDoClone creates new nodes.
            clone._lineNode = null;
            clone._lineNodeEnd = null;
            return clone;
        }

        public class Activator : Dimension<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // Missing vectors fall back to default(V), and missing nodes to null; no rebuild
                // runs here.
                base.FillProperties(data, item);
                (item as Dimension1<V>)._targetPoint = data.GetPropertyValue<V>("TargetPoint", default(V));
                (item as Dimension1<V>)._outgoingDirection = data.GetPropertyValue<V>("OutgoingDirection", default(V));
                (item as Dimension1<V>)._valueDirection = data.GetPropertyValue<V>("ValueDirection", default(V));
                (item as Dimension1<V>)._lineNode = data.GetPropertyValue<ISceneNode<V>>("LineNode", null);
                (item as Dimension1<V>)._lineNodeEnd = data.GetPropertyValue<ISceneNode<V>>("LineNodeEnd", null);
            }
        }
    }
}
