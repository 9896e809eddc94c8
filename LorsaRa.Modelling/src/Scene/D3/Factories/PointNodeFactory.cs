/*
 * Builds a single point in one confirmed click. Until confirmation, cursor movement only updates
 * the editor position; confirming places the node by translation, and the geometry keeps its
 * default values. The factory offers no handles: none are created, their update reports false, and
 * manipulation returns no transformation. Finishing is allowed as soon as a node exists, and every
 * node counts as valid.
 */
namespace LorsaRa.Modelling.Scene.D3.Factories
{
	using LorsaRa.Math.LinearAlgebra.Geometry;
	using LorsaRa.Math.LinearAlgebra.Geometry.D3;
	using LorsaRa.Modelling.Scene.Factories;
	using LorsaRa.Modelling.Scene.Nodes;
	using System.Collections.Generic;
	using LorsaRa.Common;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.Events;
	using LorsaRa.Common.PropertyDefinitions;
	using LorsaRa.Math.LinearAlgebra;
	using LorsaRa.Modelling.Scene.Materials;
	using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

	public class PointNodeFactory : GeometryNodeFactory<Point>
    {
		public PointNodeFactory()
		{
		}

		public override string Name => ResourceValue<string>.GetValue("Point");

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Only the position can be typed, and only before the point is confirmed.
				if (StateMachine.State == BeginState)
				{
					yield return
						EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
				}
			}
		}

		public override string Id => "Point";

		public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(ITransformation<Vector3,double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation, Point geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
		{
			return null;
		}

		public override bool OnCanFinish()
		{
			// Finishing depends only on a node having been created, not on the current state.
			return !EditedNode.IsNull();
		}

		protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Point geometry, List<ISceneNode<Vector3>> manipulationNodes)
		{
		}

		protected override string[] CreateStates()
		{
			// Two states mean a single confirmation completes the point.
			return new[] { BeginState, EndState };
		}

		protected override Point CreateGeometry()
		{
			return new Point();
		}

		protected override void PointMoved()
		{
			if (StateMachine.State == BeginState)
			{
				// A typed, fixed position is kept; cursor movement is ignored until it is
				// released.
				if (EditorData.IsPositionFixed == false)
				{
					var newPoint = CursorPositionRelativeToCreatedNode();
					EditorData.SetPosition(newPoint);
				}
			}
		}

		protected override void PointConfirmed(Vector3 point)
		{
			base.PointConfirmed(point);

			if (StateMachine.State == BeginState)
			{
				// The location is held entirely in the node's translation; the point geometry
				// itself is left unchanged.
				EditedNode.Transformation =
					MatrixD3.Translation(point);
			}
		}


		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[]
			{
				new FactoryMode("Point", Name)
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

		protected override bool UpdateManipulationNodes(ITransformation<Vector3,double> globalTransformation, Point geometry, List<ISceneNode<Vector3>> manipulationNodes)
		{
			// With no handles there is nothing to update, so this always reports false.
			return false;
		}

		/// <summary>
		/// Every scene node is accepted as valid for a point.
		/// </summary>
		protected override bool IsNodeValid(ISceneNode<Vector3> sceneNode)
		{
			return true;
		}
	}
}
