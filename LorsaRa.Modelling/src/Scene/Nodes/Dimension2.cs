/*
 * Base for dimensions that measure the span between PointA and PointB. Extension lines run from
 * each point toward a corner, a dimension line joins the corners, and end nodes sit at each side.
 * Most layout properties trigger Update, whose DoUpdate recomputes the corners from the points,
 * OutgoingDirection and CornersOffset, lets the subclass build the line and end nodes, and then
 * runs the base text and material step. Changing the end type or size first discards both end
 * nodes. GeneratePoints turns the segments into point pairs with index polylines.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    using LorsaRa.Modelling.Dimensions;
	public abstract partial class Dimension2<V> : Dimension<V>, IDimension2<V> 
        where V : struct, IVector<V, double>
	{
        /// <summary>
        /// Derived by UpdateCorners from PointA; there is no setter, so it is refreshed on each
        /// update and after deserialization.
        /// </summary>
        private V _cornerA;
        private V _cornerB;
        private V _pointA;
        private V _pointB;
        private V _outgoingDirection;
        private ISceneNode<V> _linesNode;
        private ISceneNode<V> _pointAEndNode;
        private ISceneNode<V> _pointBEndNode;
        private bool _invertEnds;
        private bool _invertText;
        private bool _textInside;
        private double _skipedLenght;
        private double _cornersOffset;
        /// <summary>
        /// New instances start with true, but the Activator reads false when the entry is missing.
        /// </summary>
        private bool _invertEndsTextToRight = true;

        #region IDimensionNode Members

        public V PointA { get { return _pointA; } set { SetValue("PointA", !_pointA.Equals(value), value, ref _pointA); } }

        public V PointB { get { return _pointB; } set { SetValue("PointB", !_pointB.Equals(value), value, ref _pointB); } }

        public V OutgoingDirection { get { return _outgoingDirection; } set { SetValue("OutgoingDirection", !_outgoingDirection.Equals(value), value, ref _outgoingDirection); } }

        public bool InvertEnds
        {
            get { return _invertEnds; }
            set { SetValue<bool>("InvertEnds", value != _invertEnds, value, ref _invertEnds); }
        }

        /// <summary>
        /// Turns the ends outwards when the span between the points is shorter than the text and both ends.
        /// </summary>
        public void EnsureInvertEnds()
        {
            // Example: points 10 apart, text width 6 and end size 3 give 10 < 6 + 6, so InvertEnds
            // becomes true. With no text node only the two ends count.
            InvertEnds = PointA.Distance(PointB) < (TextNode != null ? TextNode.Size.Width : 0d) + 2d * DimensionEndSize;
        }

        public bool InvertText
        {
            get { return _invertText; }
            set { SetValue<bool>("InvertText", value != _invertText, value, ref _invertText); }
        }

        public bool TextInside
        {
            get { return _textInside; }
            set { SetValue<bool>("TextInside", value != _textInside, value, ref _textInside); }
        }

        public bool InvertEndsTextToRight
        {
            get { return _invertEndsTextToRight; }
            set { SetValue<bool>("InvertEndsTextToRight", value != _invertEndsTextToRight, value, ref _invertEndsTextToRight); }
        }

        public double SkipedLenght
        {
            get { return _skipedLenght; }
            set { SetValue<double>("SkipedLenght", value != _skipedLenght, value, ref _skipedLenght); }
        }

        public double CornersOffset
        {
            get { return _cornersOffset; }
            set { SetValue<double>("CornersOffset", value != _cornersOffset, value, ref _cornersOffset); }
        }

        public ISceneNode<V> PointAEndNode
        {
            get { return _pointAEndNode; }
            protected set { SetValue<ISceneNode<V>>("PointAEndNode", value != _pointAEndNode, value, ref _pointAEndNode); }
        }

        public ISceneNode<V> PointBEndNode
        {
            get { return _pointBEndNode; }
            protected set { SetValue<ISceneNode<V>>("PointBEndNode", value != _pointBEndNode, value, ref _pointBEndNode); }
        }

        public ISceneNode<V> LinesNode
        {
            get { return _linesNode; }
            protected set { SetValue<ISceneNode<V>>("LinesNode", value != _linesNode, value, ref _linesNode); }
        }

        #endregion

        protected Dimension2(TextMaterial<V> textMaterial)
            : base(textMaterial)
        {

        }

        public V CornerA { get { return _cornerA; } }

        public V CornerB { get { return _cornerB; } }

        /// <summary>
        /// Runs after the corners are recomputed and before the text node is refreshed.
        /// </summary>
        protected abstract void UpdateNodes();

        /// <summary>
        /// The corners are the measured points moved by the outgoing direction, less CornersOffset
        /// along it (the extension lines reach past the dimension line by that much).
        /// </summary>
        private void UpdateCorners()
        {
            V offset = _outgoingDirection;
            // A zero direction is not normalized, so the corners then coincide with the points and
            // CornersOffset has no effect.
            if (!offset.IsZero)
            {
                // Offset = direction − CornersOffset × unit direction. Example: direction (0,5)
                // and CornersOffset 1 give (0,1), then (0,−1), then (0,4).
                offset = offset.Normalized;
                offset.Product(-_cornersOffset);
                offset.Plus(_outgoingDirection);
            }
            // V is a struct, so the copy is moved and _pointA stays unchanged.
            _cornerA = _pointA;
            _cornerA.Plus(offset);
            _cornerB = _pointB;
            _cornerB.Plus(offset);
        }

        /// <summary>
        /// Adds the two extension lines (from each point moved by positionOffset to its corner moved
        /// by cornersOffset) and the dimension line between the corners. With inverted ends the
        /// dimension line runs two end sizes past each corner, and past B also by the text length
        /// when the text is put to the right.
        /// </summary>
        protected static void GeneratePoints(IList<V> points, IList<IndexPolyline> indexes, V pointA, V pointB, V cornerA, V cornerB,
            V positionOffset, V cornersOffset, double endSize, double textLength, bool invertEnds, bool invertEndsTextToRight)
        {
            void Line(V from, V to)
            {
                // Indices are taken from points.Count before the pair is appended, so they refer
                // to the two points just added; with 4 points present the segment uses 4 and 5.
                indexes.Add(new IndexPolyline(points.Count, points.Count + 1));
                points.Add(from);
                points.Add(to);
            }
            V Moved(V point, V offset, double factor)
            {
                // V parameters are copies, so scaling and moving here leaves the caller's vectors
                // unchanged.
                offset.Product(factor);
                point.Plus(offset);
                return point;
            }

            // The first two segments are the extension lines, each shifted by positionOffset at
            // the point end and by cornersOffset at the corner end.
            Line(Moved(pointA, positionOffset, 1), Moved(cornerA, cornersOffset, 1));
            Line(Moved(pointB, positionOffset, 1), Moved(cornerB, cornersOffset, 1));
            V start = cornerA, end = cornerB;
            if (invertEnds)
            {
                // Inverted example: corners (0,0) and (10,0), end size 1, text length 4 to the
                // right give direction (1,0), start (−2,0) and end (10 + 2 + 4, 0) = (16,0).
                V direction = cornerB;
                direction.Minus(cornerA);
                direction = direction.Normalized;
                start = Moved(cornerA, direction, -2 * endSize);
                end = Moved(cornerB, direction, 2 * endSize + (invertEndsTextToRight ? textLength : 0));
            }
            // The third segment is the dimension line, drawn between the corners without either
            // offset.
            Line(start, end);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType<V>(PointA, "PointA");
            data.AddValueType<V>(PointB, "PointB");
            data.AddValueType<V>(OutgoingDirection, "OutgoingDirection");
            data.AddValueType<bool>(InvertEnds, "InvertEnds");
            data.AddValueType<bool>(InvertText, "InvertText");
            data.AddValueType<bool>(TextInside, "TextInside");
            data.AddValueType<bool>(InvertEndsTextToRight, "InvertEndsTextToRight");
            data.AddValueType<double>(SkipedLenght, "SkipedLenght");
            data.AddValueType<double>(CornersOffset, "CornersOffset");
            data.Add(PointAEndNode, "PointAEndNode");
            data.Add(PointBEndNode, "PointBEndNode");
            data.Add(LinesNode, "LinesNode");
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case "PointA":
                case "PointB":
                case "OutgoingDirection":
                case "InvertEnds":
                case "InvertText":
                case "TextInside":
                case "SkipedLenght":
                case "CornersOffset":
                case "InvertEndsTextToRight":
                case "DimensionEnd":
                case "DimensionEndSize":
                    if (propertyName == "DimensionEnd" || propertyName == "DimensionEndSize")
                    {
                        // The end nodes are cleared with the action stack suppressed, and the
                        // PointAEndNode and PointBEndNode setters remove them from Children before
                        // Update runs.
                        using (ActionStack.SuppressCurrent())
                        {
                            PointAEndNode = null;
                            PointBEndNode = null;
                        }
                    }
                    Update();
                    return;
                case "PointAEndNode":
                case "PointBEndNode":
                case "LinesNode":
                    if (oldValue is ISceneNode<V>)
                        Children.Remove(oldValue as ISceneNode<V>);
                    if (newValue is ISceneNode<V>)
                        Children.Add(newValue as ISceneNode<V>);
                    return;
            }
        }

        protected override void DoUpdate()
        {
            // Corners are recomputed first so UpdateNodes works from the current points and
            // offset. The base step runs last, so SetMaterialToNodes reaches the newly built
            // nodes.
            UpdateCorners();
            UpdateNodes();
            base.DoUpdate();
        }

        protected override void SetMaterialToNodes()
        {
            // Each of the three nodes receives the material only if it is a geometry node; null or
            // other nodes are skipped.
            var m = Material;
            if (LinesNode is IGeometryNode<V>)
                (LinesNode as IGeometryNode<V>).Material = m;
            if (PointAEndNode is IGeometryNode<V>)
                (PointAEndNode as IGeometryNode<V>).Material = m;
            if (PointBEndNode is IGeometryNode<V>)
                (PointBEndNode as IGeometryNode<V>).Material = m;
        }

        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as Dimension2<V>;
            // The base clone has emptied Children, so the node fields are cleared to match, and
            // AfterDoClone's Update rebuilds them.
            clone._linesNode = null;
            clone._pointAEndNode = null;
            clone._pointBEndNode = null;
            return clone;
        }

        public class Activator : Dimension<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // Fields are set directly, so no change handling or rebuild runs. The corners are
                // not stored, so they are recomputed at the end from the restored points and
                // offsets.
                base.FillProperties(data, item);
                (item as Dimension2<V>)._pointA = data.GetPropertyValue<V>("PointA", default(V));
                (item as Dimension2<V>)._pointB = data.GetPropertyValue<V>("PointB", default(V));
                (item as Dimension2<V>)._outgoingDirection = data.GetPropertyValue<V>("OutgoingDirection", default(V));
                (item as Dimension2<V>)._invertEnds = data.GetPropertyValue<bool>("InvertEnds", false);
                (item as Dimension2<V>)._invertEndsTextToRight = data.GetPropertyValue<bool>("InvertEndsTextToRight", false);
                (item as Dimension2<V>)._textInside = data.GetPropertyValue<bool>("TextInside", false);
                (item as Dimension2<V>)._invertText = data.GetPropertyValue<bool>("InvertText", false); 
                (item as Dimension2<V>)._skipedLenght = data.GetPropertyValue<double>("SkipedLenght", 0);
                (item as Dimension2<V>)._cornersOffset = data.GetPropertyValue<double>("CornersOffset", 0);
                (item as Dimension2<V>)._pointAEndNode = data.GetPropertyValue<ISceneNode<V>>("PointAEndNode", null);
                (item as Dimension2<V>)._pointBEndNode = data.GetPropertyValue<ISceneNode<V>>("PointBEndNode", null);
                (item as Dimension2<V>)._linesNode = data.GetPropertyValue<ISceneNode<V>>("LinesNode", null);
                (item as Dimension2<V>).UpdateCorners();
            }
        }
    }
}
