/*
 * Drives an interactive 3D rotation gizmo. It measures a signed angle from the rotation start
 * point to the cursor around the rotation center, and builds the matching rotation about the
 * working plane's world-space normal. It also draws an ellipse, a filled arc sector, an angle
 * label and tick points as children of the scene root. Gizmo nodes are created lazily on mouse
 * down, the arc and label are hidden on mouse up, and all are removed when the rotator is
 * disabled. `_canUpdateGizmoSize` freezes the gizmo radius while a rotation is under way and is
 * reset when the state machine returns to its begin state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.WorkingPlane.D3;

namespace LorsaRa.Modelling.Scene.D3
{
	public class Rotator : Rotator<Vector3>
	{
		public GeometryNode<Ellipse> ArcNode { get; private set; }

		public GeometryNode<Ellipse> EllipseNode { get; private set; }

		public TextNode AngleValueNode { get; private set; }

		protected override double GetRotationAngle()
		{
			// The cursor is mapped back into the first snapper's local space with the inverse
			// transformation; without a snapper it stays in world space.
			Vector3 cursorPositionInWorld = Observable.CursorPositionInWorld;
			ITransformation<Vector3, double> localSpaceTransformation = Observable?.Observers.OfType<Snapper<Vector3>>().FirstOrDefault()?.LocalSpaceTransformation;
			localSpaceTransformation?.Inverse.TransformPoint(ref cursorPositionInWorld);
			Vector3 vector = RotationStartPoint - CenterOfRotation;
			Vector3 vector2 = cursorPositionInWorld - CenterOfRotation;
			// A zero arm has no direction, so the angle is defined as 0 when the start point or
			// the cursor coincides with the center.
			if (vector.IsZero || vector2.IsZero)
			{
				return 0.0;
			}
			// The result of `Angle` is used as the magnitude, and its sign comes from the cross
			// product below.
			double num = vector.Angle(vector2);
			Vector3 normal = Observable.WorkingPlane.Geometry.Normal;
			Observable.WorkingPlane.Transformation?.TransformVector(ref normal);
			// The sign follows the working plane's world-space normal. For example, with start arm
			// (1,0,0), cursor arm (0,1,0) and normal (0,0,1), the cross product is (0,0,1), the
			// dot product is 1 and the angle stays +π/2; with the cursor arm at (0,-1,0) it
			// becomes -π/2.
			if (vector.CrossProduct(vector2).DotProduct(normal) < 0.0)
			{
				num = 0.0 - num;
			}
			return num;
		}

		protected override ITransformation<Vector3, double> CreateRotatorTransformation(double angle, Vector3 centerOfRotation)
		{
			// The rotation axis is the plane normal moved into world space by the plane
			// transformation, so the angle sign matches `GetRotationAngle`.
			Vector3 vector = Observable.WorkingPlane.Geometry.Normal;
			Observable.WorkingPlane.Transformation?.TransformVector(ref vector);
			return MatrixD3.Rotation(vector, angle, centerOfRotation);
		}

		protected override void UpdateArc(double angle)
		{
			Vector3 vector = Observable.CursorPositionInWorld;
			ITransformation<Vector3, double> localSpaceTransformation = Observable?.Observers.OfType<Snapper<Vector3>>().FirstOrDefault()?.LocalSpaceTransformation;
			Vector3 v = CenterOfRotation;
			Vector3 v2 = RotationStartPoint;
			// Center and start point go from snapper-local space to world space, then through the
			// inverse of the arc node's frame, so the arc is measured in the arc's own plane.
			localSpaceTransformation?.TransformPoint(ref v);
			localSpaceTransformation?.TransformPoint(ref v2);
			ITransformation<Vector3, double> transformation = ArcNode.Transformation;
			MatrixD3 matrixD = transformation.ToMatrixD3().Inverse;
			matrixD.TransformPoint(ref v2);
			matrixD.TransformPoint(ref vector);
			matrixD.TransformPoint(ref v);
			Vector3 vector2 = v2 - v;
			// Gives the start angle of the arc in [0, 2π) from the E1 axis. For example, arm
			// (0,-1,0) yields π/2 from `Angle`, and because X2 < 0 it becomes 3π/2.
			double num = vector2.Angle(Vector3.E1);
			if (vector2.X2 < 0.0)
			{
				num = System.Math.PI * 2.0 - num;
			}
			double num2 = num + angle;
			// The sign of the first applied angle picks the sweep direction, so the arc keeps
			// turning the way the rotation began.
			if (System.Math.Sign(FirstAppliedAngle) > 0)
			{
				EnsureArcAnglesCCW(ref num, ref num2);
			}
			else
			{
				EnsureArcAnglesCW(ref num, ref num2);
			}
			ArcNode.Geometry.ArcInterval = new DoubleInterval(num, true, num2, true, true);
			UpdateAngleValueNode(angle);
		}

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();
			if (!IsEnabled)
			{
				// Each node is removed from the scene root and nulled so that `InitGizmoNodes`
				// builds it again on the next mouse down.
				if (EllipseNode != null)
				{
					Observable.SceneManager.Root.Children.Remove(EllipseNode);
					EllipseNode = null;
				}
				if (ArcNode != null)
				{
					Observable.SceneManager.Root.Children.Remove(ArcNode);
					ArcNode = null;
				}
				if (AngleValueNode != null)
				{
					Observable.SceneManager.Root.Children.Remove(AngleValueNode);
					AngleValueNode = null;
				}
				ClearTickItems();
			}
		}

		protected override void OnSceneEditorLeftMouseDown()
		{
			base.OnSceneEditorLeftMouseDown();
			InitGizmoNodes();
			// Entering rotation freezes the radius and draws an empty arc (angle 0) before the
			// nodes are shown.
			if (base.StateMachine.State == RotationState)
			{
				_canUpdateGizmoSize = false;
				UpdateArc(0.0);
				if (AngleValueNode != null)
				{
					AngleValueNode.IsVisible = true;
				}
				if (ArcNode != null)
				{
					ArcNode.IsVisible = true;
				}
				if (EllipseNode != null)
				{
					EllipseNode.IsVisible = true;
				}
			}
		}

		protected override void OnSceneEditorLeftMouseUp()
		{
			base.OnSceneEditorLeftMouseUp();
			// Only the arc and label are hidden; the ellipse and ticks stay until the rotator is
			// disabled.
			if (ArcNode != null)
			{
				ArcNode.IsVisible = false;
			}
			if (AngleValueNode != null)
			{
				AngleValueNode.IsVisible = false;
			}
		}

		protected override void ApplyCenterOfRotationToWorkingPlane(Vector3 centerOfRotation)
		{
			// Keeps the plane's orientation and replaces only its offset, then assigns the matrix
			// back to the working plane.
			MatrixD3 matrixD = Observable.WorkingPlane.Transformation.ToMatrixD3();
			matrixD.Offset = centerOfRotation;
			Observable.WorkingPlane.Transformation = matrixD;
		}

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			// Center changes resize the gizmo only while it is not frozen by an active rotation.
			if (propertyName == "CenterOfRotation" && _canUpdateGizmoSize)
			{
				UpdateGizmoNodes();
			}
		}

		protected override void PointMoved()
		{
			base.PointMoved();
			// Before a rotation starts, the gizmo radius follows the cursor distance from the
			// center.
			if (_canUpdateGizmoSize && base.StateMachine.State == RotationState)
			{
				UpdateGizmoNodes();
				EllipseNode.IsVisible = true;
			}
		}

		protected override void OnStateChanged(string oldState, string newState)
		{
			base.OnStateChanged(oldState, newState);
			// Returning to the begin state unfreezes the gizmo size for the next rotation.
			if (newState == ObservableWithStateMachine<Vector3>.BeginState)
			{
				_canUpdateGizmoSize = true;
			}
		}

		private void UpdateAngleValueNode(double angle)
		{
			if (AngleValueNode == null || AngleFormatter == null)
			{
				return;
			}
			ITransformation<Vector3, double> localSpaceTransformation = Observable?.Observers.OfType<Snapper<Vector3>>().FirstOrDefault()?.LocalSpaceTransformation;
			Vector3 v = CenterOfRotation;
			Vector3 cursorPositionInWorld = Observable.CursorPositionInWorld;
			localSpaceTransformation?.TransformPoint(ref v);
			// The label sits just outside the arc radius. For example, with radius 2 and a text
			// material size of 20, the offset is 2 + 0.02 = 2.02 along the center-to-cursor
			// direction.
			double num = ArcNode.Geometry.HalfSize.Width;
			if (TickTextMaterial != null)
			{
				num += TickTextMaterial.Size * 0.001;
			}
			AngleValueNode.Value = AngleFormatter(angle);
			Vector3 vector = global::LorsaRa.Modelling.Scene.Nodes.D3.Helper.WorldSpacePlaneNormal(Observable.WorkingPlane);
			Vector3 vector2 = cursorPositionInWorld - v;
			// A zero direction is left as it is, which places the label on the center itself.
			if (!vector2.IsZero)
			{
				vector2.Normalize();
			}
			// The label is turned so that its E3 axis matches the plane normal, then moved to its
			// position.
			AngleValueNode.Transformation = MatrixD3.RotationFromE3(vector) * MatrixD3.Translation(v + vector2 * num);
		}

		private void UpdateGizmoNodes()
		{
			// Ellipse and arc share one frame and half size, so the arc always lies on the ring;
			// the ticks are rebuilt for the new radius.
			MatrixD3 gizmoData = GetGizmoData(out Size2 halfSize);
			if (ArcNode != null)
			{
				ArcNode.Transformation = gizmoData;
				ArcNode.Geometry.HalfSize = halfSize;
			}
			if (EllipseNode != null)
			{
				EllipseNode.Transformation = gizmoData;
				EllipseNode.Geometry.HalfSize = halfSize;
			}
			RegenerateTickNodes(halfSize.Width);
		}

		private void RegenerateTickNodes(double radius)
		{
			ClearTickItems();
			if (TickMaterial != null)
			{
				// The radius is reduced by half the tick size, converted from WPF points to
				// meters, so the ticks sit inside the ring.
				radius -= TickMaterial.Size * 0.5 * global::LorsaRa.Common.Helper.WPFPointToMeter;
			}
			if (radius > 0.0 && TickMaterial != null && EllipseNode != null)
			{
				global::LorsaRa.Modelling.WorkingPlane.D3.Plane plane = Observable?.WorkingPlane?.Geometry as global::LorsaRa.Modelling.WorkingPlane.D3.Plane;
				if (plane != null)
				{
					double num = 0.0;
					Point geometry = new Point();
					MatrixD3 matrixD = EllipseNode.Transformation.ToMatrixD3();
					// One tick is placed per angle snapping step, from 0 up to just below 2π. For
					// example, a step of π/4 gives 8 ticks at 0, π/4, …, 7π/4.
					while (num < System.Math.PI * 2.0)
					{
						GeometryNode<Point> geometryNode = geometry.Node3D(TickMaterial);
						// The point on the circle is computed in the ellipse's local XY plane,
						// then turned into the plane orientation by the ellipse frame.
						Vector3 v = new Vector3(Ellipse<Vector3>.PositionX1(radius, System.Math.Cos(num)), Ellipse<Vector3>.PositionX2(radius, System.Math.Sin(num)), 0.0);
						matrixD.TransformVector(ref v);
						geometryNode.Transformation = matrixD * MatrixD3.Translation(v);
						Observable.SceneManager.Root.Children.Add(geometryNode);
						// Tick nodes are tracked so that `ClearTickItems` can remove them from the
						// root later.
						_tickNodes.Add(geometryNode);
						num += plane.AngleSnappingStep;
					}
				}
			}
		}

		private void ClearTickItems()
		{
			foreach (ISceneNode<Vector3> tickNode in _tickNodes)
			{
				Observable.SceneManager.Root.Children.Remove(tickNode);
			}
			_tickNodes.Clear();
		}

		private void InitGizmoNodes()
		{
			if (EllipseNode == null)
			{
				EllipseNode = new Ellipse().Node3D(EllipseMaterial);
				Observable.SceneManager.Root.Children.Add(EllipseNode);
			}
			if (ArcNode == null)
			{
				Ellipse geometry = new Ellipse
				{
					ArcMode = ArcModes.ClosedByCenter
				};
				ArcNode = geometry.Node3D(ArcMaterial);
				Observable.SceneManager.Root.Children.Add(ArcNode);
			}
			// The label exists only when both a text material and an angle formatter are set;
			// `UpdateAngleValueNode` checks for the same condition.
			if (AngleValueNode == null && TickTextMaterial != null && AngleFormatter != null)
			{
				AngleValueNode = new TextNode(null, TickTextMaterial);
				Observable.SceneManager.Root.Children.Add(AngleValueNode);
			}
		}

		private MatrixD3 GetGizmoData(out Size2 halfSize)
		{
			ITransformation<Vector3, double> localSpaceTransformation = Observable?.Observers.OfType<Snapper<Vector3>>().FirstOrDefault()?.LocalSpaceTransformation;
			Vector3 v = CenterOfRotation;
			Vector3 depthInWorld = Observable.CursorPositionInWorld;
			Vector3 v2 = RotationStartPoint;
			if (localSpaceTransformation != null)
			{
				localSpaceTransformation.TransformPoint(ref v);
				localSpaceTransformation.TransformPoint(ref v2);
			}
			// The frame's E3 axis is the world-space plane normal and its origin is the
			// world-space center; the radius is the distance from that center to the cursor.
			MatrixD3 result = MatrixD3.RotationFromE3(global::LorsaRa.Modelling.Scene.Nodes.D3.Helper.WorldSpacePlaneNormal(Observable.WorkingPlane));
			result.Offset = v;
			halfSize = new Size2(v.Distance(depthInWorld));
			return result;
		}

		/// <summary>
		/// Tick point nodes currently added to the scene root, owned by this rotator.
		/// </summary>
		private List<ISceneNode<Vector3>> _tickNodes = new List<ISceneNode<Vector3>>();

		/// <summary>
		/// False from mouse down in rotation state until the begin state is re-entered; while
		/// false, the gizmo radius is not recomputed.
		/// </summary>
		private bool _canUpdateGizmoSize = true;
	}
}
