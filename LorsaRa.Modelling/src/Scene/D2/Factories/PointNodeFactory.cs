/*
 * Places a single point in one step. While in BeginState, the cursor only updates the editor's
 * position. Confirming moves the edited node by a translation to the confirmed point and leaves
 * the Point geometry as it was created. Points have no manipulation nodes, so the manipulation
 * methods do nothing and report no change.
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
    public class PointNodeFactory : GeometryNodeFactory<Point>
    {
        public override string Name => ResourceValue<string>.GetValue("Point");

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (StateMachine.State == BeginState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        public override string Id => "Point";

        public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Point geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            // A point has no handles, so there is nothing to change and no transformation to
            // return.
            return null;
        }


        public override bool OnCanFinish()
        {
            // Finishing is allowed as soon as an edited node exists, whatever the state.
            return !TypeHelper.IsNull(EditedNode);
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Point geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
        }

        protected override string[] CreateStates()
        {
            // Only one point is needed, so BeginState leads straight to EndState.
            return new[]
            {
                BeginState,
                EndState
            };
        }

        protected override Point CreateGeometry()
        {
            return new Point();
        }


        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    // The node is not moved here; only the editor's position shows the cursor
                    // until the point is confirmed.
                    var point = CursorPositionRelativeToCreatedNode();
                    EditorData.SetPosition(point);
                    return;
                }
            }
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);
            if (StateMachine.State == BeginState)
            {
                // The location lives in the node's transformation, not in the geometry: confirming
                // (2, 3) gives a translation by (2, 3).
                EditedNode.Transformation = MatrixD2.Translation(point);
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[]
            {
                new FactoryMode("Point", Name, null)
            };
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmPoint");
            }
            return null;
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Point geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // With no handles, there is nothing to update.
            return false;
        }

        protected override bool IsNodeValid(ISceneNode<Vector2> sceneNode)
        {
            // Every node is accepted, with no size or shape test.
            return true;
        }
    }
}
