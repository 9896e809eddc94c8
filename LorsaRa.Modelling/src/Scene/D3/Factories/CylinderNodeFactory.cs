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
	/// Factory for <see cref="Cylinder"/>.
	/// </summary>
	public class CylinderNodeFactory : GeometryNodeFactory<Cylinder>
	{
		/// <summary>
		/// First pick point; it is the base centre and later also carries the picked height in X2.
		/// </summary>
		private Vector3 _first;
		private Vector3 _second;
		/// <summary>
		/// Plane of the base; it is set from the cursor normal at the first pick and can be
		/// re-guessed while the second point moves.
		/// </summary>
		private Plane _plane;

		/// <summary>
		/// Constructor.
		/// </summary>
		public CylinderNodeFactory()
		{
		}

		/// <summary>
		/// Name.
		/// </summary>
		public override string Name => ResourceValue<string>.GetValue("Cylinder");

		///<inheritdoc/>
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Only the values the current step can take are offered, so fixing a value applies
				// to the step being prompted.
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
				else if (StateMachine.State == HeightState)
				{
					yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty,
						EditorData<Vector3>.HeightProperty, null);
				}
			}
		}

		/// <summary>
		/// Id.
		/// </summary>
		public override string Id => "Cylinder";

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
			ITransformation<Vector3, double> transformation, Cylinder geometry,
			List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
		{
			Vector3 position = Vector3.Zero;

			// The handle's world position is its global transformation applied to the origin.
			manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref position);

			if (!(inverseGlobalTransformation is null))
			{
				inverseGlobalTransformation.TransformPoint(ref position);
			}

			// The base ellipse transformation maps the point into the base frame, so that X1 runs
			// along the half width and X2 along the half height.
			ITransformation<Vector3, double> baseTransformation =
				(geometry.Bottom as Ellipse).Transformation;

			if (!(baseTransformation is null))
			{
				baseTransformation.Inverse.TransformPoint(ref position);
			}

			// Handles 0 and 2 lie on the height axis of the base and 1 and 3 on the width axis, so
			// each drag changes one half size only.
			if (changedNodeIndex == 0 || changedNodeIndex == 2)
			{
				// Change only height.
				Size2 size = geometry.HalfBaseSize;

				// Abs keeps the half size non-negative when a handle is dragged across the centre;
				// for example a handle at X2 = -3 gives a half height of 3.
				size.Height = System.Math.Abs(position.X2);

				geometry.HalfBaseSize = size;
			}
			else
			{
				Size2 size = geometry.HalfBaseSize;

				size.Width = System.Math.Abs(position.X1);

				geometry.HalfBaseSize = size;
			}

			// Resizing keeps the base centre fixed, so the node origin never moves.
			return null;
		}

		/// <summary>
		/// Creates manipulation nodes.
		/// </summary>
		/// <param name="globalTransformation">Global transformation.</param>
		/// <param name="geometry">Geometry.</param>
		/// <param name="manipulationNodes">Manipulation nodes.</param>
		protected override void CreateManipulationNodes(
			ITransformation<Vector3, double> globalTransformation, Cylinder geometry,
			List<ISceneNode<Vector3>> manipulationNodes)
		{
			// With no template no handles are created and the list stays empty.
			if (ManipulationNodeTemplate == null)
			{
				return;
			}

			// The first four handles are visible resize handles; the next four are added hidden,
			// so the list always holds eight nodes.
			for (int i = 0; i < 4; ++i)
			{
				manipulationNodes.Add(LorsaRa.Common.Helper.CloneOrDefault(ManipulationNodeTemplate, null));
			}

			for (int i = 0; i < 4; ++i)
			{
				ISceneNode<Vector3> scaleTopBottomNode =
					LorsaRa.Common.Helper.CloneOrDefault(ManipulationNodeTemplate, null);

				scaleTopBottomNode.IsVisible = false;

				manipulationNodes.Add(scaleTopBottomNode);
			}
		}

		/// <summary>
		/// Creates array of states.
		/// </summary>
		protected override string[] CreateStates()
		{
			return new[] { BeginState, SecondPointState, HeightState, EndState };
		}

		/// <summary>
		/// Creates geometry.
		/// </summary>
		protected override Cylinder CreateGeometry() => new Cylinder(false);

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

					// Until a centre is confirmed both points follow the cursor, so the preview
					// has zero size.
					_first = _second = position;

					EditorData.SetPosition(position);
				}
				return;
			}
			if (StateMachine.State == SecondPointState)
			{
				if (!EditorData.IsPositionFixed)
				{
					// The plane may be re-guessed from the first point and the cursor before the
					// second point is projected onto it.
					Helper.TryGuessPlane(_first, CursorPositionRelativeToCreatedNode(),
						CursorNormalRelativeToCreatedNode(), ref _plane);

					_second = ProjectCursorPositionToPlane(_plane);

					UpdatePositionAndSize();
				}
				return;
			}
			if (StateMachine.State == HeightState)
			{
				UpdatePositionAndSize();
				return;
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
				_second = _first;
				// The plane through the centre uses the surface normal under the cursor at the
				// moment of confirmation.
				_plane = new Plane(_first, CursorNormalRelativeToCreatedNode());

				// The node origin is placed at the centre so that later geometry is built relative
				// to it.
				EditedNode.Transformation = MatrixD3.Translation(_first);
				return;
			}
			if (StateMachine.State == SecondPointState)
			{
				_second = _plane.ProjectPointOnPlane(point);

				UpdatePositionAndSize();
				return;
			}
			if (StateMachine.State == HeightState)
			{
				Vector3 height = point;

				// The picked height is kept in _first.X2 as the distance from the second point to
				// the confirmed point.
				_first.X2 = (_second - height).Norm;

				UpdatePositionAndSize();
				return;
			}
		}

		/// <summary>
		/// Called when the editor state of the point has been changed.
		/// </summary>
		/// <param name="oldState">Previous state.</param>
		/// <param name="newState">New state.</param>
		protected override void OnStateChanged(string oldState, string newState)
		{
			if (oldState == HeightState)
			{
				// The extrusion working plane exists only while in the height step, so it is
				// removed whenever that step is left.
				Helper.RemoveHeightExtrusionWorkingPlane(this);

				if (newState == SecondPointState)
				{
					// If going back to previous state meaning that the point
					// choosing phase has to be restarted then set height to be zero
					// because if we would keep height here then after we have
					// chosen the first point it would flit between the second and
					// choosing height states.
					EditedGeometry.Height = 0;
					UpdatePositionAndSize();
				}
			}
			if (newState == HeightState)
			{
				// A working plane along the base normal through the centre is what the height step
				// measures the cursor against.
				Helper.PrepareHeightExtrusionWorkingPlane(this, _first, _plane.Normal);
			}
			// The base call runs last so that it sees the working plane already prepared or
			// removed.
			base.OnStateChanged(oldState, newState);
		}

		/// <summary>
		/// Unsubscribes.
		/// </summary>
		/// <param name="observable">
		/// Observable to subscribe to that should invoke this factory.
		/// </param>
		protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
		{
			// The working plane is removed on unsubscribe so none is left behind if the tool
			// closes in the height step.
			Helper.RemoveHeightExtrusionWorkingPlane(this);
			base.DoUnsubscribe(observable);
		}

		/// <summary>
		/// Creates factory modes.
		/// </summary>
		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[] { new FactoryMode("Cylinder", Name, null) };
		}

		/// <summary>
		/// Gets message for given editor state.
		/// </summary>
		/// <param name="state">State.</param>
		/// <returns>Message for given editor state.</returns>
		protected override string GetMessage(string state)
		{
			if (state == BeginState)
			{
				return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmCenter");
			}
			if (state == SecondPointState)
			{
				return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmPoint");
			}
			if (state == HeightState)
			{
				return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmHeight");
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
				Size2 halfSize = EditedGeometry.BaseSize;

				// The height step is entered only when both base dimensions exceed 1e-12, so a
				// zero-width or zero-height base cannot be extruded.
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
			ITransformation<Vector3, double> globalTransformation, Cylinder geometry,
			List<ISceneNode<Vector3>> manipulationNodes)
		{
			return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes,
				geometry.TransformedCorners);
		}

		private void UpdatePositionAndSize()
		{
			if (StateMachine.State == HeightState)
			{
				double height = 0;

				if (EditorData.IsHeightFixed)
				{
					height = EditorData.Height;
				}
				else
				{
					// The height is the cursor's distance from the start of the extrusion line on
					// the working plane.
					Vector3 lineStart = (Observable.WorkingPlane.Geometry as
						WorkingPlane.D3.Line).Start;

					height = (CursorPositionRelativeToCreatedNode() - lineStart).Norm;

					EditorData.SetHeight(height);
				}

				double previousHeight = EditedGeometry.Height;

				// Height is written only when it differs by more than 1e-12, which avoids
				// redundant geometry updates while the cursor stays still.
				if (!DoubleHelper.Equal(height, previousHeight, 1e-12))
				{
					EditedGeometry.Height = height;
				}
			}
			else
			{
				MatrixD3 transformationFromPlane =
					Helper.CreateTransformationFromPlaneNormal(_plane.Normal);
				// The half size is measured in the base frame rotated into the chosen plane.
				MatrixD3 ellipseTransformation = (EditedGeometry.Base as
					Ellipse).Transformation.ToMatrixD3() * transformationFromPlane;
				Vector2 halfSize = Helper.GetEllipseHalfSize(EditorData, ellipseTransformation, _first,
					_second);

				// A zero half size leaves the previous node transformation and base unchanged.
				if (!halfSize.IsZero)
				{
					transformationFromPlane.Offset = _first;
					EditedNode.Transformation = transformationFromPlane;
					EditedGeometry.HalfBaseSize = new Size2(halfSize.X1, halfSize.X2);
				}

				if (!EditorData.IsRadiusFixed)
				{
					EditorData.SetRadius(halfSize.X1);
				}
			}
		}

		private static ITransformation<Vector3, double>
			UpdatePositionAndSizeFromManipulationNodes(
			ITransformation<Vector3, double> transformation, Cylinder geometry, Vector3 first,
			Vector3 second)
		{
			Vector3 size = Helper.GetSize(first, second, default(OriginLocation3D), out Vector3 upShift);

			if (!size.IsZero)
			{
				// The box size maps X1 to width and X3 to depth of the base, both halved, and X2
				// to height; for example a size of (4, 6, 2) gives a half base of 2 by 1 and
				// height 6.
				geometry.HalfBaseSize = new Size2(size.X1 / 2, size.X3 / 2);
				geometry.Height = size.X2;
			}

			// A shift shorter than about 3e-8 (squared below 1e-15) counts as no origin change.
			if (upShift.NormSquared < 1e-15)
			{
				return null;
			}

			if (!(transformation is null))
			{
				// The shift is converted into the parent frame before it becomes a translation.
				transformation.TransformVector(ref upShift);
			}

			return MatrixD3.Translation(upShift);
		}
	}
}
