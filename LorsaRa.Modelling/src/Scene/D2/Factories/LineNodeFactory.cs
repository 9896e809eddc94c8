/*
 * Builds a straight line segment from two confirmed points in three steps, BeginState,
 * SecondPointState and EndState, with a single mode. During the first step both endpoints follow
 * the cursor, so the preview is a zero-length segment; during the second step only the end moves.
 * After creation, two manipulation nodes mark the start and the end. Moving either handle rebuilds
 * both endpoints from the handles' current positions.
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
    public class LineNodeFactory : GeometryNodeFactory<Line>
    {
        public override string Name => ResourceValue<string>.GetValue("Line");

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (StateMachine.State == BeginState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
                else if (StateMachine.State == SecondPointState)
                {
                    // The second step also offers a distance, while the first step only takes a
                    // position.
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.DistanceProperty, null);
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        public override string Id => "Line";

        public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Line geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            var updatedPosition1 = Vector2.Zero;
            var updatedPosition2 = Vector2.Zero;

            // Both endpoints are rebuilt whatever changedNodeIndex is, so the unchanged handle
            // simply reproduces its own endpoint. A handle without a global transformation leaves
            // its endpoint at the origin before the inverse is applied.
            if (manipulationNodes[0].GlobalTransformation != null)
            {
                manipulationNodes[0].GlobalTransformation.TransformPoint(ref updatedPosition1);
            }
            if (manipulationNodes[1].GlobalTransformation != null)
            {
                manipulationNodes[1].GlobalTransformation.TransformPoint(ref updatedPosition2);
            }

            // Only the inverse global transformation is applied, so the endpoints are stored in
            // the node's local frame, the same frame that UpdateManipulationNodes passes to the
            // helper.
            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref updatedPosition1);
                inverseGlobalTransformation.TransformPoint(ref updatedPosition2);
            }

            geometry.Start = updatedPosition1;
            geometry.End = updatedPosition2;

            // The geometry is updated in place, and no transformation is returned.
            return null;
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Line geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            if (ManipulationNodeTemplate == null)
            {
                return;
            }
            // Handle 0 is the start and handle 1 is the end, matching the array in
            // UpdateManipulationNodes; with no template, none are added.
            manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
            manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
        }

        protected override string[] CreateStates()
        {
            return new[]
            {
                BeginState,
                SecondPointState,
                EndState
            };
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Line geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, new[] { geometry.Start, geometry.End });
        }
        protected override Line CreateGeometry()
        {
            // The Segment type bounds the line between Start and End.
            return new Line{Type = LineTypes.Segment};
        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var point = CursorPositionRelativeToCreatedNode();
                    var geometry = EditedGeometry;
                    // Start and End both follow the cursor until the first point is confirmed.
                    geometry.Start = point;
                    geometry.End = point;
                    EditorData.SetPosition(point);
                    return;
                }
            }
            else if (StateMachine.State == SecondPointState)
            {
                // A fixed position leaves the end where it was.
                if (!EditorData.IsPositionFixed)
                {
                    var point = CursorPositionRelativeToCreatedNode();
                    EditedGeometry.End = point;
                    EditorData.SetPosition(point);
                }
            }
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);
            if (StateMachine.State == BeginState)
            {
                // Confirming collapses the segment onto the first point. This runs even when the
                // position was fixed, so a typed point is still used.
                var startPoint = point;
                var geometry = EditedGeometry;
                geometry.Start = startPoint;
                geometry.End = startPoint;
                return;
            }
            if (StateMachine.State == SecondPointState)
            {
                // Only End changes, and Start keeps the first confirmed point.
                EditedGeometry.End = point;
                return;
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            // One mode, labelled with the factory's own Name.
            return new[]
            {
                new FactoryMode("LineTwoPoints", Name, null)
            };
        }
        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            if (state == SecondPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            }
            // EndState and any other state get no prompt.
            return null;
        }
    }
}
