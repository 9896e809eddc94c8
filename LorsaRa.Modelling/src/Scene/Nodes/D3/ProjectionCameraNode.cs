/*
 * Provides the shared base for 3D projection cameras: near and far plane distances plus camera
 * axes read off the node's Transformation. In the camera frame, X is right and Y is up, and a set
 * transformation maps negative Z to the look direction. The view matrix is the inverse of the
 * global transformation and is recomputed by UpdateViewMatrix. Subclasses change the planes
 * through SetPlanes, which raises no events, so they announce Projection changes themselves. The
 * planes are serialized under "NearPlaneDistance" and "FarPlaneDistance".
 */
using System;

using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
	public abstract class ProjectionCameraNode : CameraNode<Vector3>
	{
		#region Definitions

		/// <summary>
		/// Plane distances are written straight into the fields, so loading raises no Projection
		/// change.
		/// </summary>
		public abstract class Activator : CameraNode<Vector3>.Activator
		{
			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);

				(item as ProjectionCameraNode)._farPlaneDistance = (Double)data.GetPropertyValue("FarPlaneDistance");
				(item as ProjectionCameraNode)._nearPlaneDistance = (Double)data.GetPropertyValue("NearPlaneDistance");
			}
		}

		#endregion

		#region Constructors

		protected ProjectionCameraNode()
		{

		}

		public ProjectionCameraNode(Vector3 position, Vector3 lookDirection, Vector3 upDirection, Double nearPlaneDistance = 0.125, Double farPlaneDistance = 1000)
			: this()
		{
			// The transformation is set before the planes; the planes are assigned to the fields
			// without events.
			SetView(position, lookDirection, upDirection);

			_nearPlaneDistance = nearPlaneDistance;
			_farPlaneDistance = farPlaneDistance;
		}


		#endregion

		#region Properties

		public Double NearPlaneDistance
		{
			get
			{
				return _nearPlaneDistance;
			}
			set
			{
				// An unchanged value returns early, so no change events are raised.
				if (value == _nearPlaneDistance)
				{
					return;
				}

				this.SetValue("NearPlaneDistance", value, ref _nearPlaneDistance);

				OnPropertyChanged(nameof(Projection), null, null);
			}
		}

		public Double FarPlaneDistance
		{
			get
			{
				return _farPlaneDistance;
			}
			set
			{
				if (value == _farPlaneDistance)
				{
					return;
				}

				this.SetValue("FarPlaneDistance", value, ref _farPlaneDistance);

				OnPropertyChanged(nameof(Projection), null, null);
			}
		}

		/// <summary>
		/// The axis getters transform unit vectors and normalize them, so scaling in the
		/// transformation does not affect the returned directions.
		/// </summary>
		public Vector3 UpDirection
		{
			get
			{
				return Transformation == null ? Vector3.E2 : Transformation.TransformVector(Vector3.E2).Normalized;
			}
		}

		public Vector3 RightDirection
		{
			get
			{
				return Transformation == null ? Vector3.E1 : Transformation.TransformVector(Vector3.E1).Normalized;
			}
		}

		public Vector3 LookDirection
		{
			get
			{
				return Transformation == null ? Vector3.E3 : Transformation.TransformVector(Vector3.E3Negated).Normalized;
			}
		}

		public Vector3 Position
		{
			get
			{
				// Position is the image of the local origin, which is the translation part of the
				// transformation.
				return Transformation == null ? Vector3.Zero : Transformation.TransformPoint(Vector3.Zero);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the same negated basis as CreateTransformation, using z = look, x = up × look and
		/// y = x × z, then inverts it. A look direction parallel to up gives a zero x axis, which
		/// Normalized cannot turn into a valid direction.
		/// </summary>
		public static MatrixD3 CreateViewMatrix(Vector3 lookDirection, Vector3 upDirection)
		{
			Vector3 zAxis = lookDirection.Normalized;
			Vector3 xAxis = upDirection.CrossProduct(lookDirection).Normalized;
			Vector3 yAxis = xAxis.CrossProduct(zAxis).Normalized;

			return new MatrixD3(
				-xAxis.X1, -xAxis.X2, -xAxis.X3, 0,
				-yAxis.X1, -yAxis.X2, -yAxis.X3, 0,
				-zAxis.X1, -zAxis.X2, -zAxis.X3, 0,
				0, 0, 0, 1
				).Inverse;
		}

		public void SetView(Vector3 position, Vector3 lookDirection, Vector3 upDirection)
		{
			MatrixD3 orientation = CreateTransformation(lookDirection, upDirection);

			// The orientation and the position translation are combined by matrix multiplication,
			// so the order of the factors decides whether the position is applied in world or
			// rotated space.
			Transformation = orientation * MatrixD3.Translation(position);
		}

		/// <summary>
		/// Replaces the whole transformation with a pure orientation, so any earlier position is
		/// discarded.
		/// </summary>
		public void SetView(Vector3 lookDirection, Vector3 upDirection)
		{
			Vector3 zAxis = lookDirection.Normalized;
			Vector3 xAxis = upDirection.CrossProduct(lookDirection).Normalized;
			Vector3 yAxis = xAxis.CrossProduct(zAxis).Normalized;

			Transformation = new MatrixD3(
				-xAxis.X1, -xAxis.X2, -xAxis.X3, 0,
				-yAxis.X1, -yAxis.X2, -yAxis.X3, 0,
				-zAxis.X1, -zAxis.X2, -zAxis.X3, 0,
				0, 0, 0, 1
				);
		}

		public void LookAt(Vector3 position, Vector3 at, Vector3 upDirection)
		{
			// z points from the target back to the camera, so the camera looks down its negative
			// Z. yAxis is left unnormalized because the cross product of two orthonormal vectors
			// is already unit length.
			Vector3 zAxis = (position - at).Normalized;
			Vector3 xAxis = upDirection.CrossProduct(zAxis).Normalized;
			Vector3 yAxis = zAxis.CrossProduct(xAxis);

			MatrixD3 matrix = MatrixD3.Identity;

			// Each column stores one axis and the negated projection of the position onto it, building a
			// world-to-camera matrix that is inverted to get the camera transformation.
			matrix.C1 = new Vector4(xAxis, -xAxis.DotProduct(position));
			matrix.C2 = new Vector4(yAxis, -yAxis.DotProduct(position));
			matrix.C3 = new Vector4(zAxis, -zAxis.DotProduct(position));

			Transformation = matrix.Inverse;
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(_nearPlaneDistance, "NearPlaneDistance");
			data.AddValueType(_farPlaneDistance, "FarPlaneDistance");
		}

		public static MatrixD3 CreateTransformation(Vector3 lookDirection, Vector3 upDirection)
		{
			Vector3 zAxis = lookDirection.Normalized;
			Vector3 xAxis = upDirection.CrossProduct(lookDirection).Normalized;
			Vector3 yAxis = xAxis.CrossProduct(zAxis).Normalized;

			return new MatrixD3(
				-xAxis.X1, -xAxis.X2, -xAxis.X3, 0,
				-yAxis.X1, -yAxis.X2, -yAxis.X3, 0,
				-zAxis.X1, -zAxis.X2, -zAxis.X3, 0,
				0, 0, 0, 1
				);
		}

		/// <summary>
		/// View is the inverse of the global transformation. If computing the inverse throws, View
		/// becomes a NaN matrix instead of propagating the exception. Without a global
		/// transformation, View is the identity.
		/// </summary>
		protected override void UpdateViewMatrix()
		{
			if (GlobalTransformation != null)
			{
				try
				{
					View = InverseGlobalTransformation;
				}
				catch
				{
					View = MatrixD3.NaN;
				}
			}
			else
			{
				View = MatrixD3.Identity;
			}
		}

		/// <summary>
		/// Assigns both distances with no validation and no change event; callers raise the
		/// Projection change when needed.
		/// </summary>
		protected void SetPlanes(Double nearPlaneDistance, Double farPlaneDistance)
		{
			_nearPlaneDistance = nearPlaneDistance;
			_farPlaneDistance = farPlaneDistance;
		}

		#endregion

		#region Fields

		private Double _nearPlaneDistance;
		private Double _farPlaneDistance;

		#endregion
	}
}
