/*
 * Builds a rectangle scene node from cursor input and lets its corners and edge midpoints be
 * dragged afterwards. A state machine drives creation. In two-corner mode the first and second
 * confirmed points span the diagonal. In two-edge mode the second point fixes one edge and a third
 * point sets the height. PointMoved and PointConfirmed store the points in shared fields,
 * projected onto a common plane, and UpdatePositionAndSize turns them into the node
 * transformation, the geometry half size and the editor width and height. After creation, eight
 * manipulation nodes (four corners, then four edge midpoints) feed dragged positions back through
 * UpdateManipulatedNodeGeometry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using static LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    public class RectangleNodeFactory : GeometryNodeFactory<Rectangle>
    {
        /// <summary>
        /// First point; every size calculation is measured from it, and it tracks the cursor until
        /// the first confirmation.
        /// </summary>
        Vector3 _first;
        /// <summary>
        /// Second point, projected onto _plane once the first point is confirmed; together with
        /// _first it spans the diagonal or the first edge.
        /// </summary>
        Vector3 _second;
        /// <summary>
        /// Third point, which gives the extent across the first edge in two-edge mode; it is reset
        /// to the cursor point while in the begin state.
        /// </summary>
        Vector3 _third;

        /// <summary>
        /// Drawing plane, created through _first with the cursor normal on the first confirmation;
        /// TryGuessPlane may replace it while the second point moves, and later points are
        /// projected onto it.
        /// </summary>
        Plane _plane;

        public RectangleNodeFactory()
        {

        }

        /// <summary>
        /// Display name is looked up in resources under the key "Rectangle", while Id stays the
        /// fixed type name.
        /// </summary>
        public override string Name => ResourceValue<string>.GetValue(nameof(Rectangle));
        public override string Id => nameof(Rectangle);

        /// <summary>
        /// Lists the editable editor-data sub-properties for the current mode and state; a state
        /// matched by no branch, such as the end state, yields nothing.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
                {
                    // Before the first point only the position can be typed.
                    if (StateMachine.State == BeginState)
                    {
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);

                    }
                    else if (StateMachine.State == SecondPointState)
                    {
                        // In two-corner mode the second point defines both width and height, so
                        // both are offered along with the position.
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.WidthProperty);
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.HeightProperty);
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                }
                else
                {
                    if (StateMachine.State == BeginState)
                    {
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == SecondPointState)
                    {
                        // In two-edge mode the second point fixes only one edge, so only the width
                        // is offered here.
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.WidthProperty);
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == SecondPointState || StateMachine.State == ThirdPointState)
                    {
                        // Only the third-point state reaches this branch, because the second-point
                        // state is caught above; the height is entered here.
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.HeightProperty);
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a drag of one manipulation node into a new half size plus the translation to apply
        /// to the node. Dragging a corner (0–3) resizes both sides, and dragging an edge midpoint
        /// (4–7) resizes only one.
        /// </summary>
        public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(ITransformation<Vector3, double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation, Rectangle geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
        {
            // The opposite node lies two places on within the same group of four, e.g. corner 1 →
            // 3, midpoint 5 → (7 % 4) + 4 = 7.
            int oppositeNodeIndex = (changedNodeIndex + 2) % 4;
            if (changedNodeIndex >= 4)
            {
                oppositeNodeIndex += 4;
            }
            // Both positions are read from the nodes' global offsets and, when an inverse is
            // supplied, brought into the node's local frame.
            var firstPoint = manipulationNodes[changedNodeIndex].GlobalTransformation.ToMatrixD3().Offset;
            var secondPoint = manipulationNodes[oppositeNodeIndex].GlobalTransformation.ToMatrixD3().Offset;

            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref firstPoint);
                inverseGlobalTransformation.TransformPoint(ref secondPoint);
            }
            // Corners and midpoints use different sizing helpers, and each returns a move vector
            // that is wrapped into a pure translation.
            if (changedNodeIndex < 4)
            {
                return MatrixD3.Translation(UpdatePositionAndSizeFromManipulationNodes(transformation, geometry, firstPoint, secondPoint));

            }
            else
            {
                return MatrixD3.Translation(UpdatePositionAndSizeFromManipulationNodes2(transformation, geometry, firstPoint, secondPoint));

            }
        }

        /// <summary>
        /// Adds nothing unless both templates exist. Otherwise it adds four corner clones and then
        /// four midpoint clones, and the index arithmetic in UpdateManipulatedNodeGeometry and
        /// UpdateManipulationNodes depends on that order.
        /// </summary>
        protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Rectangle geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            if (ManipulationNodeTemplate == null || EdgeMidPointTemplate == null)
            {
                return;
            }
            for (int i = 0; i < 4; ++i)
            {
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
            }
            for (int i = 0; i < 4; ++i)
            {
                manipulationNodes.Add(EdgeMidPointTemplate.CloneOrDefault());
            }
        }

        protected override Rectangle CreateGeometry()
        {
            return new Rectangle();
        }

        /// <summary>
        /// Live preview while the cursor moves; each step is skipped once the position is fixed in
        /// the editor data.
        /// </summary>
        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var point = CursorPositionRelativeToCreatedNode();
                    // All three points track the cursor here, so the next state starts from a
                    // zero-size rectangle at that spot.
                    _first = _second = _third = point;
                    EditorData.SetPosition(point);
                }
            }
            else if (StateMachine.State == SecondPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var point = CursorPositionRelativeToCreatedNode();
                    // The plane may be re-guessed from the first point, the cursor and its normal
                    // before the second point is projected onto it.
                    Helper.TryGuessPlane(_first, point, CursorNormalRelativeToCreatedNode(), ref _plane);

                    _second = ProjectCursorPositionToPlane(_plane);
                    UpdatePositionAndSize();
                }
            }
            else if (StateMachine.State == ThirdPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    _third = ProjectCursorPositionToPlane(_plane);
                    UpdatePositionAndSize();
                }
            }
        }

        /// <summary>
        /// Records the confirmed point for whichever state StateMachine reports after the base
        /// handler has run.
        /// </summary>
        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                _first = _second = point;
                // The plane is set here from the first point and the cursor normal, and later
                // confirmed points are projected onto it.
                _plane = new Plane(_first, CursorNormalRelativeToCreatedNode());
            }
            else if (StateMachine.State == SecondPointState)
            {
                _second = _plane.ProjectPointOnPlane(point);
                UpdatePositionAndSize();
            }
            else if (StateMachine.State == ThirdPointState)
            {
                _third = _plane.ProjectPointOnPlane(point);
                UpdatePositionAndSize();
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new FactoryMode[] { FactoryMode.TwoCornersMode, FactoryMode.TwoEdgesMode };
        }

        /// <summary>
        /// The third-point state exists only outside two-corner mode, where a second edge must be
        /// picked.
        /// </summary>
        protected override string[] CreateStates()
        {
            if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
            {
                return new string[]
                {
                    BeginState,
                    SecondPointState,
                    EndState,
                };
            }
            else
            {
                return new string[]
                {
                    BeginState,
                    SecondPointState,
                    ThirdPointState,
                    EndState,
                };
            }
        }

        /// <summary>
        /// On reaching the end state the origin moves to the first corner. The node is then
        /// translated by the negated untransformed middle, mapped as a vector through the node's
        /// transformation when it has one, before the base handler runs.
        /// </summary>
        protected override void OnStateChanged(string oldState, string newState)
        {
            if (newState == EndState)
            {
                EditedGeometry.OriginLocation = OriginLocation.FirstCorner;
                var middle = -EditedGeometry.NonTransformMiddle;
                EditedNode.Transformation?.TransformVector(ref middle);
                EditedNode.Transform(MatrixD3.Translation(middle));
            }
            base.OnStateChanged(oldState, newState);
        }

        /// <summary>
        /// Prompts exist only for the first two points; every other state, including the
        /// third-point state, gets null.
        /// </summary>
        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            else if (state == SecondPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            }
            else
            {
                return null;
            }
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            if (StateMachine.State == SecondPointState)
            {
                var diagonal = EditedGeometry.HalfSize;
                // Ensures the state only advances when the half extents defined so far exceed
                // 1e-12 (both corners, or only the width in two-edge mode), so a degenerate
                // rectangle cannot be confirmed.
                return diagonal.Width > 1e-12 && (ActiveFactoryMode != FactoryMode.TwoCornersMode || diagonal.Height > 1e-12);
            }
            // All other states defer to the base rule.
            return base.MoveStateForwardAfterPointConfirmed();
        }

        /// <summary>
        /// Places the eight manipulation nodes: corners 0–3 come from the transformed corners, and
        /// midpoints 4–7 lie on edges 0–1, 1–2, 2–3 and 3–0.
        /// </summary>
        protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Rectangle geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            var points = new Vector3[8];
            Array.Copy(geometry.TransformedCorners, points, 4);
            // E.g. corners (0,0,0) and (2,0,0) give midpoint (1,0,0) for node 4.
            points[4] = (points[0] + points[1]) / 2;
            points[5] = (points[1] + points[2]) / 2;
            points[6] = (points[2] + points[3]) / 2;
            points[7] = (points[3] + points[0]) / 2;

            // Move constraints are set only if the helper reports that the nodes were updated;
            // otherwise false is returned and the constraints stay as they were.
            if (Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, points))
            {
                for (int i = 0; i < 4; ++i)
                {
                    var p0 = points[i];
                    var p1 = points[(i + 1) % 4];

                    // Crossing the edge direction with the plane normal gives an in-plane
                    // direction perpendicular to the edge. For example, edge (2,0,0) × normal
                    // (0,0,1) = (0,−2,0), which normalizes to (0,−1,0); midpoint node i+4 is then
                    // constrained to that direction.
                    var outVector = p1 - p0;
                    outVector = outVector.CrossProduct(geometry.PlaneNormal);
                    var normalizedOutVector = outVector.Normalized;
                    globalTransformation?.TransformVector(ref normalizedOutVector);
                    manipulationNodes[i + 4].SetValue(ManipulationPointMoveConstraintD3Property, normalizedOutVector);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recomputes the rectangle when a width or depth change arrives while that value is fixed,
        /// so the fixed value takes effect at once.
        /// </summary>
        protected override void OnEditorDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnEditorDataPropertyChanged(sender, e);
            var propertyName = e.SinglePropertyName();
            if (propertyName == nameof(EditorData<Vector3>.Width) && EditorData.IsWidthFixed
                || propertyName == nameof(EditorData<Vector3>.Depth) && EditorData.IsDepthFixed)
            {
                UpdatePositionAndSize();
            }
        }

        /// <summary>
        /// Projects the segment between two corners onto an axis and halves it: length = |line| ·
        /// cos(angle) / 2, written into the first component where the axis is non-zero. E.g.
        /// corners (4,0,0) and (0,0,0) with axis (1,0,0) give 4·1/2 = 2 in component 0.
        /// </summary>
        static Size2 ProcessMovedEdgeCenter(Vector3 corner1, Vector3 corner2, Vector2 halfSize, Vector3 axis)
        {
            var line = corner1 - corner2;
            var normalizedLine = line.Normalized;
            var dot = normalizedLine.DotProduct(axis);
            var length = line.Norm * dot / 2;

            for (int i = 0; i < halfSize.Dimension; ++i)
            {
                if (axis[i] != 0)
                {
                    halfSize[i] = length;
                    break;
                }
            }

            return (Size2)halfSize;
        }


        /// <summary>
        /// Corner drag. Both points are taken into the geometry's untransformed frame,
        /// Helper.GetSize gives the full diagonal and a move vector for the current origin
        /// location, and the move vector is mapped back out.
        /// </summary>
        static Vector3 UpdatePositionAndSizeFromManipulationNodes(ITransformation<Vector3, double> transformation, Rectangle geometry, Vector3 first, Vector3 second)
        {
            if (geometry.Transformation != null)
            {
                geometry.InverseTransformation.TransformPoint(ref first);
                geometry.InverseTransformation.TransformPoint(ref second);
            }
            var diagonal = Helper.GetSize(first, second, geometry.OriginLocation, out var moveVector);
            if (geometry.Transformation != null)
            {
                geometry.Transformation.TransformVector(ref moveVector);
            }

            // A zero diagonal keeps the previous size; otherwise, e.g., a diagonal of (4,2) sets a
            // half size of (2,1).
            if (!diagonal.IsZero)
            {
                geometry.HalfSize = new Size2(diagonal.X1 / 2, diagonal.X2 / 2);
            }

            // Moves whose squared length is below 1e-15 count as no move, so zero is returned
            // instead of a tiny translation.
            if (moveVector.NormSquared < 1e-15)
            {
                return Vector3.Zero;
            }
            else
            {
                transformation?.TransformVector(ref moveVector);
                return moveVector;
            }
        }

        /// <summary>
        /// Edge-midpoint drag. The diagonal component with the smallest magnitude, the one along
        /// the dragged edge, is replaced by the current full size and its move is zeroed, so only
        /// the perpendicular dimension changes.
        /// </summary>
        static Vector3 UpdatePositionAndSizeFromManipulationNodes2(ITransformation<Vector3, double> transformation, Rectangle geometry, Vector3 first, Vector3 second)
        {
            if (geometry.Transformation != null)
            {
                geometry.InverseTransformation.TransformPoint(ref first);
                geometry.InverseTransformation.TransformPoint(ref second);
            }
            var diagonal = Helper.GetSize(first, second, geometry.OriginLocation, out var moveVector);
            // E.g. with half size (2,1) and a diagonal of (5,0), index 1 is restored to 2, giving
            // a half size of (2.5,1).
            var index = diagonal.AbsMinComponentIndex;
            diagonal[index] = ((Vector2)geometry.HalfSize)[index] * 2;
            moveVector[index] = 0;

            if (geometry.Transformation != null)
            {
                geometry.Transformation.TransformVector(ref moveVector);
            }

            if (!diagonal.IsZero)
            {
                geometry.HalfSize = new Size2(diagonal.X1 / 2, diagonal.X2 / 2);
            }

            if (moveVector.NormSquared < 1e-15)
            {
                return Vector3.Zero;
            }
            else
            {
                transformation?.TransformVector(ref moveVector);
                return moveVector;
            }
        }

        /// <summary>
        /// Turns the stored points into the node transformation and half size for the current
        /// creation state, then writes the computed width or height back to the editor data unless
        /// that value is fixed.
        /// </summary>
        private void UpdatePositionAndSize()
        {
            if (StateMachine.State == SecondPointState)
            {
                if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
                {
                    // The rotation takes the Z axis onto the plane normal, and the helper measures
                    // the size in that rotated frame.
                    var rotation = MatrixD3.Rotation(Vector3.E3, _plane.Normal);
                    var offset = _first;
                    var size = Helper.GetSizeWidthHeight(EditorData, rotation, _first, _second, out var transformationOffset, out var isTwoCornersMode);
                    // A mode id ending in "TwoCorners" centres the node halfway along the returned
                    // offset. Otherwise, when the helper did not report two-corner measuring, the
                    // size is doubled. Mode ids starting with "Square" use the larger absolute
                    // component for both sides.
                    if (ActiveFactoryMode.Id.EndsWith("TwoCorners"))
                    {
                        offset = _first + transformationOffset / 2;
                    }
                    else if (!isTwoCornersMode)
                    {
                        size *= 2;
                    }
                    if (ActiveFactoryMode.Id.StartsWith("Square"))
                    {
                        size = new Vector2(size.AbsMaxComponent);
                    }

                    // A zero size leaves the previous transformation and half size in place.
                    if (!size.IsZero)
                    {
                        rotation.Offset = offset;
                        EditedNode.Transformation = rotation;
                        EditedGeometry.HalfSize = new Size2(size.X1 / 2, size.X2 / 2);
                    }

                    if (!EditorData.IsWidthFixed)
                    {
                        EditorData.SetWidth(size.X1);
                    }
                    if (!EditorData.IsHeightFixed)
                    {
                        EditorData.SetHeight(size.X2);
                    }
                }
                else
                {
                    // For the second point in two-edge mode, the helper may adjust _second and
                    // _third through ref and returns the whole transformation; only the width is
                    // written back here.
                    var size = Helper.GetRectangleWidthAndHeight(EditorData, _plane.Normal, _first, ref _second, ref _third
                        , out var transformation);

                    if (!size.IsZero)
                    {
                        EditedNode.Transformation = transformation;
                        EditedGeometry.HalfSize = new Size2(size.X1 / 2, size.X2 / 2);
                    }
                    if (!EditorData.IsWidthFixed)
                    {
                        EditorData.SetWidth(size.X1);
                    }
                }
            }
            else if (StateMachine.State == ThirdPointState)
            {
                // In the third-point state the result is applied even when the size is zero, and
                // only the height is written back.
                var size = Helper.GetRectangleWidthAndHeight(EditorData, _plane.Normal, _first, ref _second, ref _third
                    , out var transformation);

                EditedGeometry.HalfSize = new Size2(size.X1 / 2, size.X2 / 2);
                EditedNode.Transformation = transformation;

                if (!EditorData.IsHeightFixed)
                {
                    EditorData.SetHeight(size.X2);
                }
            }
        }
    }
}
