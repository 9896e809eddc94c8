/*
 * Implements a 3D trackball that turns 2D pointer positions into rotation, scaling and translation
 * matrices. Positions are projected either onto a virtual unit sphere spanning the render window
 * or, by ray casting, onto the working plane. SetPreviousPosition caches both projections, and
 * Rotate and Translate measure the current pointer against them. Each operation replaces Transform
 * with one matrix and then calls CallProcessTransform.
 */
using System;


using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Scene.D3
{
	public class Trackball : LorsaRa.Modelling.Scene.Trackball<Vector3>
	{
		/// <summary>
		/// Normal of the working plane where the translation is done.
		/// </summary>
		private Vector3 _workingPlaneNormal;

		/// <summary>
		/// Distance from working plane to the global origin.
		/// </summary>
		private double _workingPlaneD;

		/// <summary>
		/// Current rotation axis of the trackball.
		/// </summary>
		private Vector3 _axis;

		/// <summary>
		/// Cached previous position projected on the working plane.
		/// </summary>
		private Vector3 _previousPositionPlane;

		/// <summary>
		/// Cached previous position projected on the trackball.
		/// </summary>
		private Vector3 _previousPositionTrackball;

		/// <summary>
		/// Defaults to the global origin, a working plane with normal E3 through the origin, and an
		/// identity transform.
		/// </summary>
		public Trackball()
		{
			Center = Vector3.Zero;
			SetWorkingPlane(planeNormal: Vector3.E3, planeD: 0.0);
			Transform = MatrixD3.Identity;
		}

		public Trackball(Vector3 center, Vector3 workingPlaneNormal, double workingPlaneD)
		{
			Center = center;
			SetWorkingPlane(workingPlaneNormal, workingPlaneD);
			Transform = MatrixD3.Identity;
		}
		public Vector3 WorkingPlaneNormal => _workingPlaneNormal;
		public double WorkingPlaneD => _workingPlaneD;

		public MatrixD3 Transform { get; protected set; }
		/// <summary>
		/// Stores the values as given; the normal is not normalized here.
		/// </summary>
		public void SetWorkingPlane(Vector3 planeNormal, double planeD)
		{
			_workingPlaneNormal = planeNormal;
			_workingPlaneD = planeD;
		}
		protected override void SetPreviousPosition(Vector2 value)
		{
			base.SetPreviousPosition(value);
			_previousPositionTrackball = ProjectToTrackball(value);
			_previousPositionPlane = ProjectToWorkingPlane(value);
		}
		protected override void Rotate(Vector2 currentPosition)
		{
			Vector3 currentPositionPlane = ProjectToTrackball(currentPosition);
			Vector3 diff = _previousPositionTrackball;
			// The axis is perpendicular to the previous and current sphere points. When they
			// coincide or are parallel, the axis is zero and the method returns without updating
			// PreviousPosition, so later moves are still measured from the earlier point.
			_axis = diff.CrossProduct(currentPositionPlane).Normalized;
			if (_axis.IsZero)
				return;

			double rad = LorsaRa.Math.LinearAlgebra.Helper.Angle(diff, currentPositionPlane);
			this.PreviousPosition = currentPosition;
			DoRotation(rad);
		}
		protected override void Scale(Vector2 currentPosition)
		{
			// Vertical pointer motion maps exponentially to a factor: 100 units down gives e
			// (about 2.718), 100 units up gives about 0.368, and no motion gives 1.
			double scale = System.Math.Exp((currentPosition.X2 - this.PreviousPosition.X2) / 100.0);
			DoScale(scale);

		}
		protected override void Translate(Vector2 currentPosition)
		{
			// Offset between the plane hits of the cached and the current position; Transform is
			// replaced, not composed with earlier moves.
			Vector3 diff = ProjectToWorkingPlane(currentPosition) - _previousPositionPlane;
			this.Transform = MatrixD3.Translation(diff);
			CallProcessTransform();
		}
		protected override void DoScale(double scale)
		{
			Vector3 center = Observable.CurrentRenderWindow.SceneViewer.Camera.View.TransformPoint(Center);
			this.Transform = MatrixD3.Scaling(new Vector3(scale), center);
			CallProcessTransform();
		}
		protected override void DoRotation(double p)
		{
			this.Transform = MatrixD3.Rotation(_axis, p, Center);
			CallProcessTransform();
		}

		private Vector3 ProjectToTrackball(Vector2 point)
		{
			Size2 size = Observable.CurrentRenderWindow.Host.Size;
			double width = size.Width;
			double height = size.Height;
			// Maps window coordinates to [-1,1] with y flipped: in an 800x600 window, the point
			// (600,150) gives x 0.5, y 0.5, d 0.5 and z about 0.707, while points outside the unit
			// circle get z 0.
			double x = point.X1 / (width / 2.0);
			double y = point.X2 / (height / 2.0);
			x -= 1.0;
			y = 1.0 - y;
			double d = 1.0 - x * x - y * y;
			double z = d > 0 ? System.Math.Sqrt(d) : 0.0;
			return new Vector3(x, y, z);
		}

		private Vector3 ProjectToWorkingPlane(Vector2 point)
		{
			RenderWindow<Vector3> window = Observable.CurrentRenderWindow;

			Vector3 lineP0, lineP1;
			try
			{
				Helper.RayFromViewportToWorld(window.SceneViewer.ViewportToWorld, new Vector2(point.X1, point.X2), out lineP0, out lineP1);
			}
			catch (Exception)
			{
				return default(Vector3);
			}

			window.SceneViewer.Camera?.View?.TransformLine(ref lineP0, ref lineP1);

			if (!lineP1.IsZero)
				lineP1.Normalize();

			Vector3 intersection = Vector3.Zero;
			Plane.IntersectionPoint(_workingPlaneNormal, _workingPlaneD, lineP0, lineP1, LineTypes.Ray, 1e-6, ref intersection);
			return intersection;
		}
	}
}
