using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
	/// <summary>
	/// Factory for <see cref="Ellipse"/>.
	/// </summary>
	public class EllipseNodeFactory : GeometryNodeFactory<Ellipse>
	{
		/// <summary>
		/// First pick point: the centre in the centre mode and a corner in the two-corner modes.
		/// </summary>
		private Vector3 _first;
		private Vector3 _second;
		private Plane _plane;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EllipseNodeFactory()
		{
		}

		/// <summary>
		/// Name.
		/// </summary>
		public override string Name => ResourceValue<string>.GetValue("Ellipse");

		///<inheritdoc/>
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Mode 0 is the centre-and-corner circle mode, which offers a radius; the other
				// modes offer width and height.
				if (ActiveFactoryMode == FactoryModes[0])
				{
					if (StateMachine.State == BeginState)
					{
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.PositionProperty, null);
					}
					else if (StateMachine.State == SecondPointState)
					{
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.RadiusProperty, null);
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.PositionProperty, null);
					}
				}
				else
				{
					if (StateMachine.State == BeginState)
					{
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.PositionProperty, null);
					}
					else if (StateMachine.State == SecondPointState)
					{
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.WidthProperty, null);
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.HeightProperty, null);
						yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
							EditorData<Vector3>.PositionProperty, null);
					}
				}
			}
		}

		/// <summary>
		/// Id.
		/// </summary>
		public override string Id => "Ellipse";

		/// <summary>
		/// Updates manipulated node geometry corresponding to node with the
		/// changed geometry.
		/// </summary>
		/// <param name="inverseGlobalTransformation">
		/// Transformation of node used for transforming points or vectors defined in
		/// world coordinate frame to node coordinate frame.
		/// </param>
		/// <param name="transformation">
		/// Transformation which should be applied to local transformation so that
		/// the world/global coordinates of manipulation nodes are the same as the
		/// world coordinates of nodes with changed geometry. Transformation
		/// argument can be null.
		/// </param>
		/// <param name="geometry">
		/// Manipulated geometry.
		/// </param>
		/// <param name="manipulationNodes">
		/// Manipulation nodes.
		/// </param>
		/// <param name="changedNodeIndex">
		/// Node index which position has been changed by editor.
		/// </param>
		/// <returns>
		/// Non-null transformation to be applied to the local transformation of the
		/// edited node, if the origin of the edited node must be changed.
		/// </returns>
		public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
			ITransformation<Vector3, double> inverseGlobalTransformation,
			ITransformation<Vector3, double> transformation, Ellipse geometry,
			List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
		{
			Vector3 position = Vector3.Zero;

			manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref position);

			if (!(inverseGlobalTransformation is null))
			{
				inverseGlobalTransformation.TransformPoint(ref position);
			}

			// The ellipse transformation maps the point into its local frame, so that X1 is along
			// the width and X2 along the height.
			if (!(geometry.Transformation is null))
			{
				geometry.Transformation.Inverse.TransformPoint(ref position);
			}

			// Handles 0 and 2 sit on the height axis and 1 and 3 on the width axis, in the order
			// the corners are built when the handles are updated.
			if (changedNodeIndex == 0 || changedNodeIndex == 2)
			{
				// Change only height.
				Size2 size = geometry.HalfSize;

				// Abs keeps the half size non-negative when a handle crosses the centre.
				size.Height = System.Math.Abs(position.X2);

				geometry.HalfSize = size;
			}
			else
			{
				Size2 size = geometry.HalfSize;

				size.Width = System.Math.Abs(position.X1);

				geometry.HalfSize = size;
			}

			return null;
		}

		/// <summary>
		/// Creates manipulation nodes.
		/// </summary>
		/// <param name="globalTransformation">Global transformation.</param>
		/// <param name="geometry">Geometry.</param>
		/// <param name="manipulationNodes">Manipulation nodes.</param>
		protected override void CreateManipulationNodes(
			ITransformation<Vector3, double> globalTransformation, Ellipse geometry,
			List<ISceneNode<Vector3>> manipulationNodes)
		{
			if (ManipulationNodeTemplate == null)
			{
				return;
			}

			for (int i = 0; i < 4; ++i)
			{
				manipulationNodes.Add(LorsaRa.Common.Helper.CloneOrDefault(ManipulationNodeTemplate, null));
			}
		}

		/// <summary>
		/// Creates array of states.
		/// </summary>
		protected override string[] CreateStates()
		{
			return new[] { BeginState, SecondPointState, EndState };
		}

		/// <summary>
		/// Creates geometry.
		/// </summary>
		protected override Ellipse CreateGeometry() => new Ellipse();

		/// <summary>
		/// Called when the pointer has been moved.
		/// </summary>
		protected override void PointMoved()
		{
			if (StateMachine.State == BeginState)
			{
				if (!EditorData.IsPositionFixed)
				{
					Vector3 position = CursorPositionRelativeToCreatedNode();

					_first = _second = position;

					EditorData.SetPosition(position);
				}
			}
			else if (StateMachine.State == SecondPointState)
			{
				if (!EditorData.IsPositionFixed)
				{
					Helper.TryGuessPlane(_first, CursorPositionRelativeToCreatedNode(),
						CursorNormalRelativeToCreatedNode(), ref _plane);

					_second = ProjectCursorPositionToPlane(_plane);

					UpdatePositionAndSize();
				}
			}
		}

		/// <summary>
		/// Called when the point has been confirmed.
		/// </summary>
		/// <param name="point">Point.</param>
		protected override void PointConfirmed(Vector3 point)
		{
			base.PointConfirmed(point);

			if (StateMachine.State == BeginState)
			{
				_first = point;
				_plane = new Plane(_first, CursorNormalRelativeToCreatedNode());
			}
			else if (StateMachine.State == SecondPointState)
			{
				_second = _plane.ProjectPointOnPlane(point);

				UpdatePositionAndSize();
			}
		}

		/// <summary>
		/// Creates factory modes.
		/// </summary>
		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[]
			{
				new FactoryMode("CircleCenterAndCorner",
					ResourceValue<string>.GetValue("Ellipse_Circle"), ResourceValue<string>.GetValue("FactoryCenterAndCorner")),
				new FactoryMode("EllipseTwoCorners",
					ResourceValue<string>.GetValue("Ellipse"), ResourceValue<string>.GetValue("FactoryTwoCorners")),
				new FactoryMode("CircleTwoCorners",
					ResourceValue<string>.GetValue("Ellipse_Circle"), ResourceValue<string>.GetValue("FactoryTwoCorners"))
			};
		}

		/// <summary>
		/// Gets message for given editor state.
		/// </summary>
		/// <param name="state">State.</param>
		/// <returns>Message for given editor state.</returns>
		protected override string GetMessage(string state)
		{
			if (ActiveFactoryMode == FactoryModes[0])
			{
				if (state == BeginState)
				{
					return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmCenter");
				}
				if (state == SecondPointState)
				{
					return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmPoint");
				}
			}
			else
			{
				if (state == BeginState)
				{
					return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
				}
				if (state == SecondPointState)
				{
					return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
				}
			}
			return null;
		}

		/// <summary>
		/// Moves state forward after point has been confirmed.
		/// </summary>
		/// <returns>
		/// True if the state has been moved forward, false otherwise.
		/// </returns>
		protected override bool MoveStateForwardAfterPointConfirmed()
		{
			if (StateMachine.State == SecondPointState)
			{
				Size2 halfSize = EditedGeometry.HalfSize;

				// The second point is accepted only when both half sizes exceed 1e-12, so a
				// degenerate ellipse cannot be completed.
				return halfSize.Width > 1e-12 && halfSize.Height > 1e-12;
			}
			else
			{
				return base.MoveStateForwardAfterPointConfirmed();
			}
		}

		/// <summary>
		/// Updates manipulation nodes.
		/// </summary>
		/// <param name="globalTransformation">
		/// Global transformation.
		/// </param>
		/// <param name="geometry">
		/// Geometry.
		/// </param>
		/// <param name="manipulationNodes">
		/// Manipulation nodes.
		/// </param>
		/// <returns>True if changed, false otherwise.</returns>
		protected override bool UpdateManipulationNodes(
			ITransformation<Vector3, double> globalTransformation, Ellipse geometry,
			List<ISceneNode<Vector3>> manipulationNodes)
		{
			Size2 halfSize = geometry.HalfSize;

			// Handles are placed at the top, right, bottom and left ends of the axes, in the same
			// order the resize index check expects.
			var corners = new Vector3[]
				{
					new Vector3(0, halfSize.Height, 0),
					new Vector3(halfSize.Width, 0, 0),
					new Vector3(0, -halfSize.Height, 0),
					new Vector3(-halfSize.Width, 0, 0)
				};

			geometry.Transformation?.TransformPoints(corners);

			return Helper.UpdateManipulationNodes(globalTransformation,
				manipulationNodes, corners);
		}

		private void UpdatePositionAndSize()
		{
			Vector3 upShift = Vector3.Zero;

			Vector3 direction = Vector3.E3;
			Vector3 normal = _plane.Normal;
			// This rotation takes the local Z axis onto the plane normal, so the ellipse lies in
			// the picked plane.
			MatrixD3 transformationFromPlane = MatrixD3.Rotation(direction, normal, Vector3.Zero);

			Vector3 offset = _first;

			Vector2 halfSize;

			if (ActiveFactoryMode.Id == "CircleCenterAndCorner")
			{
				// In centre mode the value is doubled to a full size, so the halving further down
				// yields the half size again.
				halfSize = Helper.GetEllipseHalfSize(EditorData, transformationFromPlane,
					_first, _second) * 2;
			}
			else
			{
				halfSize = Helper.GetSizeWidthHeight(EditorData, transformationFromPlane,
					_first, _second, out upShift, out bool widthHeightFixed);

				if (ActiveFactoryMode.Id.EndsWith("TwoCorners"))
				{
					// In two-corner modes the centre lies halfway along the diagonal between the
					// two corners.
					offset = _first + upShift / 2;
				}
				else if (!widthHeightFixed)
				{
					// A size derived from a cursor offset from the centre is doubled; a size the
					// user has typed is already a full size.
					halfSize *= 2;
				}
			}

			if (ActiveFactoryMode.Id.StartsWith("Circle"))
			{
				// Circle modes use the larger absolute component for both axes; for example a size
				// of (3, -5) becomes (5, 5).
				halfSize = new Vector2(halfSize.AbsMaxComponent);
			}

			if (!halfSize.IsZero)
			{
				transformationFromPlane.Offset = offset;
				EditedNode.Transformation = transformationFromPlane;
				// The halfSize variable holds full sizes at this point, so it is halved here; for
				// example (6, 4) gives half sizes 3 by 2.
				EditedGeometry.HalfSize = new Size2(halfSize.X1 / 2, halfSize.X2 / 2);
			}

			if (!EditorData.IsRadiusFixed)
			{
				// The radius shown is half the full width.
				EditorData.SetRadius(halfSize.X1 / 2);
			}

			if (!EditorData.IsWidthFixed)
			{
				EditorData.SetWidth(halfSize.X1);
			}

			if (!EditorData.IsHeightFixed)
			{
				EditorData.SetHeight(halfSize.X2);
			}
		}
	}
}
