/*
 * Builds a 2D rectangle node interactively through begin, second-point and end states, then lets
 * four corner handles reshape it. Cursor moves and confirmed points feed _first and _second. From
 * these, UpdatePositionAndSize derives the node's translation, its half size and the editor width
 * and height according to the active factory mode: two corners, centre and corner, or square from
 * centre and corner. Reaching the end state moves the rectangle's origin to its left-bottom
 * corner. Dragging a corner handle goes through UpdateManipulatedNodeGeometry, which pairs the
 * dragged corner with the opposite one.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    public class RectangleNodeFactory : GeometryNodeFactory<Rectangle>
    {
        /// <summary>
        /// First point: a corner in the two-corner mode, otherwise the centre.
        /// </summary>
        private Vector2 _first;
        private Vector2 _second;

        public RectangleNodeFactory()
        { }

        public override string Name
        {
            get { return ResourceValue<string>.GetValue("Rectangle"); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            // Only position is editable before the first point; width, height and position are
            // editable while the second point is chosen; in any other state nothing is offered.
            get
            {
                if (StateMachine.State == BeginState)
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty, null);
                else if (StateMachine.State == SecondPointState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.WidthProperty, null);
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.HeightProperty, null);
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        public override string Id
        {
            get { return "Rectangle"; }
        }

        public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Rectangle geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            // Corners are indexed so that the opposite corner is two places away: index 3 pairs
            // with 1, and index 1 pairs with 3.
            int next = (changedNodeIndex + 2) % 4;

            Vector2 changedNode = Vector2.Zero;
            Vector2 nextNode = Vector2.Zero;

            // Each handle's origin is mapped through its global transformation to scene space and
            // then through the inverse global transformation into the edited node's frame; a null
            // transformation leaves the point as it is.
            ITransformation<Vector2, double> tempGlobalTransformation = manipulationNodes[changedNodeIndex].GlobalTransformation;
            if (tempGlobalTransformation != null)
                tempGlobalTransformation.TransformPoint(ref changedNode);

            tempGlobalTransformation = manipulationNodes[next].GlobalTransformation;
            if (tempGlobalTransformation != null)
                tempGlobalTransformation.TransformPoint(ref nextNode);

            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref changedNode);
                inverseGlobalTransformation.TransformPoint(ref nextNode);
            }

            return UpdatePositionAndSizeFromManipulationNodes(transformation, geometry, changedNode, nextNode);
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Rectangle geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // With no template no handles are created, so the list stays empty.
            if (ManipulationNodeTemplate == null)
                return;
            for (int i = 0; i < 4; i++)
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault(null));
        }

        protected override string[] CreateStates()
        {
            return new[] { BeginState, SecondPointState, EndState };
        }

        protected override Rectangle CreateGeometry()
        {
            return new Rectangle();
        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                // While the position is fixed in the editor, cursor moves are ignored.
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 pos = CursorPositionRelativeToCreatedNode();
                    // Both points start together, so the rectangle has zero size until the second
                    // point moves.
                    _first = _second = pos;

                    EditorData.SetPosition(pos);
                }
            }
            else
                if (StateMachine.State == SecondPointState)
                {
                    if (!EditorData.IsPositionFixed)
                    {
                        Vector2 pos = CursorPositionRelativeToCreatedNode();
                        _second = pos;

                        UpdatePositionAndSize();

                        EditorData.SetPosition(pos);
                    }
                }
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                _first = point;
            }
            else
                if (StateMachine.State == SecondPointState)
                {
                    _second = point;
                    UpdatePositionAndSize();
                }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[]
            {
                new FactoryMode("RectangleTwoCorners", ResourceValue<string>.GetValue("Rectangle"), ResourceValue<string>.GetValue("FactoryTwoCorners")),
                new FactoryMode("RectangleCenterAndCorner", ResourceValue<string>.GetValue("Rectangle"), ResourceValue<string>.GetValue("FactoryCenterAndCorner")),
                new FactoryMode("SquareCenterAndCorner", ResourceValue<string>.GetValue("Rectangle_Square"), ResourceValue<string>.GetValue("FactoryCenterAndCorner"))
            };
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // Runs before the base call, so the base sees the node with its final origin.
            if (newState == EndState)
                ChangeToOriginWithLeftBottom();

            base.OnStateChanged(oldState, newState);
        }

        private void ChangeToOriginWithLeftBottom()
        {
            // Switches the origin to the left-bottom corner and translates the node by the negated
            // middle, taken through the node's transformation as a vector so only its linear part
            // applies.
            EditedGeometry.OriginLocation = OriginLocation.LeftBottom;
            Vector2 leftBottom = -EditedGeometry.NonTransformMiddle;

            var transformation = EditedNode.Transformation;
            if (transformation != null)
                transformation.TransformVector(ref leftBottom);

            EditedNode.Transform(MatrixD2.Translation(leftBottom));
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            if (state == SecondPointState)
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            // States without a prompt, such as the end state, return null.
            return null;
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            if (StateMachine.State == SecondPointState)
            {
                Size2 halfSize = EditedGeometry.HalfSize;
                // A rectangle whose half width or half height is 1e-12 or less does not let the
                // second point advance the state.
                return halfSize.Width > 1e-12 && halfSize.Height > 1e-12;
            }
            return base.MoveStateForwardAfterPointConfirmed();
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Rectangle geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // Handles are placed on the transformed corners; the helper's return value is passed
            // through unchanged.
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, geometry.TransformedCorners);
        }

        private static ITransformation<Vector2, double> UpdatePositionAndSizeFromManipulationNodes(ITransformation<Vector2, double> transformation, Rectangle geometry, Vector2 first, Vector2 second)
        {
            Vector2 position;
            Vector2 size = Helper.GetSize(first, second, geometry.OriginLocation, out position);

            // A zero size keeps the previous half size, for example while both handles coincide.
            if (!size.IsZero)
                geometry.HalfSize = new Size2(size.X1 / 2, size.X2 / 2);

            // A near-zero offset returns null, meaning no translation, instead of a tiny matrix.
            if (position.NormSquared < 1e-15)
                return null;

            // The offset is turned into the node's parent frame as a vector, so only the linear
            // part of the transformation applies.
            if (transformation != null)
                transformation.TransformVector(ref position);

            return MatrixD2.Translation(position);
        }

        private void UpdatePositionAndSize()
        {
            Vector2 position = _first;

            Vector2 size = Helper.GetSize(EditorData, _first, _second, out Vector2 first, out bool useFirstAsRelativePos);
            // In the two-corner mode, the node is placed at _first plus half the vector the helper
            // returns through first.
            if (ActiveFactoryMode.Id.EndsWith("TwoCorners"))
                position = _first + first / 2;
            else
            {
                // In the centre modes, _first is the centre, so the size is doubled unless the
                // helper reports that first is already relative.
                if (!useFirstAsRelativePos)
                    size *= 2;
            }

            if (ActiveFactoryMode.Id.StartsWith("Square"))
                size = new Vector2(size.AbsMaxComponent);

            if (!size.IsZero)
            {
                // The transformation and half size change only for a nonzero size; example: size
                // (40, 20) gives HalfSize (20, 10).
                EditedNode.Transformation = MatrixD2.Translation(position);
                EditedGeometry.HalfSize = new Size2(size.X1 / 2, size.X2 / 2);
            }

            // Editor width and height follow the computed size unless the user fixed them.
            if (!EditorData.IsWidthFixed)
                EditorData.SetWidth(size.X1);

            if (!EditorData.IsHeightFixed)
                EditorData.SetHeight(size.X2);
        }
    }
}
