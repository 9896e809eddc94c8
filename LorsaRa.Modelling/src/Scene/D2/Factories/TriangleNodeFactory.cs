/*
 * Builds a 2D triangle node interactively through begin, second-, third-point and end states, then
 * lets one handle per corner move that corner. While a point is still unset, PointMoved and OnBack
 * collapse the remaining corners onto the latest point. Because of this, the preview shows a
 * point, then a segment, then the full triangle. Confirmed points are written into EditedGeometry
 * in the same order as the states, and dragging handle 0, 1 or 2 rewrites Point1, Point2 or
 * Point3.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    public class TriangleNodeFactory : GeometryNodeFactory<Triangle>
    {
        public TriangleNodeFactory()
        { }

        public override string Name
        {
            get { return ResourceValue<string>.GetValue("Triangle"); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Before the first point only position is editable; during the second and third
                // points, distance and position are editable; in any other state nothing is
                // offered.
                if (StateMachine.State == BeginState)
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty, null);
                else if (StateMachine.State == SecondPointState || StateMachine.State == ThirdPointState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.DistanceProperty, null);
                    yield return EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        public override string Id
        {
            get { return "Triangle"; }
        }

        public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Triangle geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            // The handle's origin is mapped to scene space by its global transformation, then into
            // the edited node's frame by the inverse global transformation.
            Vector2 newPosition = Vector2.Zero;
            if (manipulationNodes[changedNodeIndex].GlobalTransformation != null)
                manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref newPosition);

            if (inverseGlobalTransformation != null)
                inverseGlobalTransformation.TransformPoint(ref newPosition);

            // Indexes other than 0, 1 or 2 leave the geometry unchanged.
            switch (changedNodeIndex)
            {
                case 0:
                    geometry.Point1 = newPosition;
                    break;
                case 1:
                    geometry.Point2 = newPosition;
                    break;
                case 2:
                    geometry.Point3 = newPosition;
                    break;
            }

            // Moving a corner changes only the geometry, so null is returned and no node
            // translation is produced.
            return null;
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Triangle geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            if (ManipulationNodeTemplate == null)
                return;
            // One handle per border corner; none when there is no template.
            for (int i = 0; i < geometry.BorderCorners.Length; i++)
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault(null));
        }

        protected override string[] CreateStates()
        {
            return new[] { BeginState, SecondPointState, ThirdPointState, EndState };
        }

        protected override Triangle CreateGeometry()
        {
            return new Triangle();
        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 pos = CursorPositionRelativeToCreatedNode();

                    // All three points follow the cursor until the first point is confirmed,
                    // giving a degenerate triangle.
                    Triangle triangle = EditedGeometry;
                    triangle.Point1 = pos;
                    triangle.Point2 = pos;
                    triangle.Point3 = pos;

                    EditorData.SetPosition(pos);
                }
            }
            else if (StateMachine.State == SecondPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 pos = CursorPositionRelativeToCreatedNode();

                    // Point2 and Point3 move together, so the preview is a segment from Point1.
                    Triangle triangle = EditedGeometry;
                    triangle.Point2 = pos;
                    triangle.Point3 = pos;

                    EditorData.SetPosition(pos);
                }
            }
            else if (StateMachine.State == ThirdPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 pos = CursorPositionRelativeToCreatedNode();

                    // Only the last corner follows the cursor now.
                    EditedGeometry.Point3 = pos;

                    EditorData.SetPosition(pos);
                }
            }
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);

            // The first confirmation sets all three corners to the point, so later states start
            // from a collapsed triangle.
            if (StateMachine.State == BeginState)
            {
                EditedGeometry.Point1 = point;
                EditedGeometry.Point2 = point;
                EditedGeometry.Point3 = point;
            }
            else if (StateMachine.State == SecondPointState)
            {
                EditedGeometry.Point2 = point;
            }
            else if (StateMachine.State == ThirdPointState)
            {
                EditedGeometry.Point3 = point;
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            // The single mode has no description string.
            return new[] { new FactoryMode("TriangleThreePoints", Name, null) };
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            if (state == SecondPointState)
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            if (state == ThirdPointState)
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmThirdPoint");
            // States without a prompt, such as the end state, return null.
            return null;
        }

        public override void OnBack()
        {
            // After the base handling, corners that are no longer confirmed for the current state
            // are collapsed onto Point1.
            base.OnBack();

            // Back in the second-point state, Point2 stays where it was and only Point3 is reset.
            if (StateMachine.State == SecondPointState)
                EditedGeometry.Point3 = EditedGeometry.Point1;
            else
            if (StateMachine.State == BeginState)
            {
                EditedGeometry.Point2 = EditedGeometry.Point1;
                EditedGeometry.Point3 = EditedGeometry.Point1;
            }
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Triangle geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // Handles are placed on the border corners in order, which matches the indexes used in
            // UpdateManipulatedNodeGeometry.
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, geometry.BorderCorners);
        }
    }
}
