/*
 * Builds a line in two confirmed clicks. The first confirmation translates the new node to the
 * clicked point and collapses the geometry to zero length at the local origin. In the second-point
 * state, cursor movement and the second confirmation set the end in node-local coordinates. For
 * later editing, two manipulation nodes mark start and end, and their global positions are mapped
 * back into the line's local space.
 */
namespace LorsaRa.Modelling.Scene.D3.Factories
{
	using LorsaRa.Math.LinearAlgebra.Geometry;
	using LorsaRa.Math.LinearAlgebra.Geometry.D3;
	using LorsaRa.Modelling.Scene.Factories;
	using LorsaRa.Modelling.Scene.Nodes;
	using System.Collections.Generic;
	using LorsaRa.Common;
	using LorsaRa.Common.Events;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.PropertyDefinitions;
	using LorsaRa.Math.LinearAlgebra;
	using LorsaRa.Modelling.Scene.Materials;
	
	using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

	public class LineNodeFactory : GeometryNodeFactory<Line>
	{
        public LineNodeFactory()
		{
		}

		public override string Name => ResourceValue<string>.GetValue("Line");

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// In the begin state only the position can be typed; once the first point is
				// placed, distance and position are offered.
				if (StateMachine.State == BeginState)
				{
					yield return 
					    EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
				}
				else if (StateMachine.State == SecondPointState)
				{
					yield return
						EditorDataProperty.SubProperty(EditorData<Vector3>.DistanceProperty);
					yield return
						EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
				}
			}
		}

		public override string Id => "Line";

		public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(ITransformation<Vector3,double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation, Line geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
		{
			// Each handle's world position comes from transforming the origin with its global
			// transformation; a handle without one stays at the origin. Needs two manipulation
			// nodes in start, end order, as CreateManipulationNodes adds them.
			var start = Vector3.Zero;
			var end = Vector3.Zero;
			if (manipulationNodes[0].GlobalTransformation != null)
			{
				manipulationNodes[0].GlobalTransformation.TransformPoint(ref start);
			}
			if (manipulationNodes[1].GlobalTransformation != null)
			{
				manipulationNodes[1].GlobalTransformation.TransformPoint(ref end);
			}
			// The inverse global transformation brings both endpoints into the line's local space,
			// e.g. node translated by (5,0,0) and handle at (7,0,0) gives start (2,0,0).
			if (inverseGlobalTransformation != null)
			{
				inverseGlobalTransformation.TransformPoint(ref start);
				inverseGlobalTransformation.TransformPoint(ref end);
			}
			geometry.Start = start;
			geometry.End = end;

			// No transformation is returned; the change is carried entirely by the new start and
			// end.
			return null;
		}

		protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Line geometry, List<ISceneNode<Vector3>> manipulationNodes)
		{
			// Without a template no handles are created.
			if (ManipulationNodeTemplate == null)
			{
				return;
			}
			// Index 0 stands for the start and index 1 for the end, matching the point order
			// passed in UpdateManipulationNodes.
			manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
			manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
		}

		protected override bool UpdateManipulationNodes(ITransformation<Vector3,double> globalTransformation, Line geometry, List<ISceneNode<Vector3>> manipulationNodes)
		{
			return Scene.Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, new[] { geometry.Start, geometry.End });
		}

		protected override string[] CreateStates()
		{
			// The order of these states drives the flow: first point, second point, then done.
			return new[] { BeginState, SecondPointState, EndState };
		}

		protected override Line CreateGeometry()
		{
			return new Line
			{
				Type = LineTypes.Line
			};
		}

		protected override void PointMoved()
		{
			if (StateMachine.State == BeginState)
			{
				// A typed, fixed position is kept; cursor movement is ignored until it is
				// released.
				if (EditorData.IsPositionFixed == false)
				{
					EditorData.SetPosition(CursorPositionRelativeToCreatedNode());
				}
			}
			else if (StateMachine.State == SecondPointState)
			{
				if (EditorData.IsPositionFixed == false)
				{
					var newPoint = CursorPositionRelativeToCreatedNode();
					// The cursor point is mapped into node-local space, e.g. node at (1,2,0) and
					// cursor at (4,6,0) gives End (3,4,0). The editor position keeps the unmapped
					// point.
					EditedGeometry.End = EditedNode.InverseTransformation.ToMatrixD3().TransformPoint(newPoint);
					EditorData.SetPosition(newPoint);
					
				}
			}
		}

		protected override void PointConfirmed(Vector3 point)
		{
			base.PointConfirmed(point);

			if (StateMachine.State == BeginState)
			{
				// Both ends sit at the local origin, so the line starts with zero length exactly
				// at the translated node position.
				EditedGeometry.End = EditedGeometry.Start = Vector3.Zero;
				EditedNode.Transformation =
					MatrixD3.Translation(point);
			}
			else if (StateMachine.State == SecondPointState)
			{
				// The confirmed point is mapped into local space the same way as while moving, so
				// the final end matches the preview.
				EditedGeometry.End = EditedNode.InverseTransformation.ToMatrixD3().TransformPoint(point);
			}
		}


		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[]
			{
				new FactoryMode("LineTwoPoints", Name)
			};
		}

        /// <summary>
        /// States other than the two point states, such as the end state, get no message.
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

            return null;
        }
    }
}
