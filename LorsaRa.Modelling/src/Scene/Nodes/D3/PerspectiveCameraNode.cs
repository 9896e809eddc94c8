/*
 * Implements a perspective camera defined by a vertical field of view in degrees plus the
 * inherited near and far planes and node transformation. Zoom can move the camera back until a
 * bounding box fits the view, and can separately tighten the near and far planes around that box.
 * TanHalfFov feeds both the fitting distance and the viewport size. Projection changes are
 * announced through a property change named after Projection, and the field of view is serialized
 * under "FieldOfView".
 */
using System;

using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
	public class PerspectiveCameraNode : ProjectionCameraNode
	{
		#region Definitions

		/// <summary>
		/// FillProperties writes the field directly after the base restores the planes, so loading
		/// raises no Projection change.
		/// </summary>
		public class Activator : ProjectionCameraNode.Activator
		{
			public override Object CreateObject(IDeserializationData data)
			{
				return new PerspectiveCameraNode();
			}

			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);

				(item as PerspectiveCameraNode)._fieldOfView = (Double)data.GetPropertyValue("FieldOfView");
			}
		}

		#endregion

		#region Constructors

		public PerspectiveCameraNode(Vector3 position, Vector3 lookDirection, Vector3 upDirection, Double fieldOfView = 45, Double nearPlaneDistance = 0.125, Double farPlaneDistance = 1000)
			: base(position, lookDirection, upDirection, nearPlaneDistance, farPlaneDistance)
		{
			_fieldOfView = fieldOfView;
		}

		private PerspectiveCameraNode()
		{

		}

		#endregion

		#region Properties

		public Double FieldOfView
		{
			get
			{
				return _fieldOfView;
			}
			set
			{
				// An unchanged value returns early, so no change events are raised.
				if (value == _fieldOfView)
				{
					return;
				}

				SetValue("FieldOfView", value, ref _fieldOfView);

				OnPropertyChanged(nameof(Projection), null, null);
			}
		}

		/// <summary>
		/// FieldOfView is in degrees, and dividing by 360 instead of 180 halves the angle. Example:
		/// 45 degrees gives tan(22.5 degrees), about 0.414.
		/// </summary>
		public Double TanHalfFov
		{
			get
			{
				return System.Math.Tan(FieldOfView * System.Math.PI / 360.0);
			}
		}

		#endregion

		#region Methods

		public override void Zoom(IBoundingBox<Vector3> bounding, Vector3 padding, SizeModes3D mode, Double aspectRatio)
		{
			if (bounding == null)
			{
				return;
			}

			if (TypeHelper.IsSetAny(mode, SizeModes3D.Contain, SizeModes3D.Cover))
			{
				Vector3[] corners = bounding.Corners;

				View?.TransformPoints(corners);

				Vector3 min = Vector3.Zero;
				Vector3 max = Vector3.Zero;

				Math.LinearAlgebra.Geometry.D3.BoundingBox.FromPoints(corners, ref min, ref max);

				if (!padding.IsZero)
				{
					Vector3 paddingInPoints = max;

					// The depth component of the padding is zeroed here and is only used for the
					// planes in the Height branch.
					paddingInPoints.Product(new Vector3(padding.X1, padding.X2, 0));

					max += paddingInPoints;
				}

				// The fitted extent is divided by twice the half-angle tangent and then offset by
				// max.X3. Worked example: Contain with max.X1 = 1 gives an extent of 2. At FOV 90
				// the divisor is 2, so the distance is 1 + max.X3.
				Double distance = (((TypeHelper.IsSet(mode, SizeModes3D.Swap) ? max.X1 / max.X2 >= aspectRatio : TypeHelper.IsSet(mode, SizeModes3D.Contain)) ? max.X1 * 2 : max.X2 * aspectRatio * 2) / System.Math.Abs(2 * TanHalfFov)) + max.X3;

				Double delta = -min.X3 - distance;
				Vector3 translation = min;
				// -delta equals min.X3 + distance, so the camera moves to the box's minimum corner
				// in X1 and X2 and backs off along depth.
				translation.X3 = -delta;

				if (translation.Norm > 1e-9)
				{
					MatrixD3 matrix = LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD3(this.Transformation);

					matrix.Prepend(MatrixD3.Translation(translation));

					Transformation = matrix;
				}
			}

			if (TypeHelper.IsSet(mode, SizeModes3D.Height))
			{
				Vector3 min = Vector3.Zero;
				Vector3 max = Vector3.Zero;


				// Corners and the direction vector are transformed again with the current View,
				// not reused from the fitting branch.
				Vector3[] corners = bounding.Corners;
				Vector3 directionVector = Vector3.E3;

				View?.TransformVector(ref directionVector);

				// The length of the view-transformed Z unit vector sets the scale for the smallest
				// allowed near plane: a tenth of it.
				Double minimalFarNearPlaneDifference = directionVector.Norm;

				View?.TransformPoints(corners);

				Math.LinearAlgebra.Geometry.D3.BoundingBox.FromPoints(corners, ref min, ref max);

				Double epsilon = 5e-3;
				// The camera looks down negative Z, so distances are negated depths. Example: view
				// depths from -10 to -2 with zero depth padding give far 10.005 and near 1.995.
				Double newFarPlaneDistance = -min.X3 + epsilon + System.Math.Abs(max.X3 * padding.X3);
				Double newNearPlaneDistance = -max.X3 - epsilon - System.Math.Abs(max.X3 * padding.X3);

				Double minDistance = minimalFarNearPlaneDifference * 0.1;

				// A box reaching behind the camera would give a negative near distance, so it is
				// clamped to the minimum.
				if (newNearPlaneDistance <= minDistance)
				{
					newNearPlaneDistance = minDistance;
				}

				if (newNearPlaneDistance < newFarPlaneDistance)
				{
					if (!newNearPlaneDistance.Equal(NearPlaneDistance, 1e-9) || !newFarPlaneDistance.Equal(FarPlaneDistance, 1e-9))
					{
						SetPlanes(newNearPlaneDistance, newFarPlaneDistance);

						OnPropertyChanged(nameof(Projection), null, null);
					}
				}
			}
		}

		/// <summary>
		/// Width of the frustum at the near plane, 2 * near * tan(fov/2), scaled by the node's
		/// X-axis length. Example: near 0.125 at 45 degrees gives about 0.1036.
		/// </summary>
		public override Size2 GetViewportSize(Double aspectRatio)
		{
			Double width = NearPlaneDistance * TanHalfFov * 2;

			if (Transformation != null)
			{
				Double distance = Transformation.TransformVector(Vector3.E1).Norm;

				width *= distance;
			}

			return new Size2(width, (Double)(width / aspectRatio));
		}

		public override ITransformation<Vector3, Double> Projection(Double aspectRatio)
		{
			return MatrixD3.PerspectiveProjection(Math.AngleHelper.DegreeToRadian(FieldOfView), aspectRatio, NearPlaneDistance, FarPlaneDistance);
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(_fieldOfView, "FieldOfView");
		}

		/// <summary>
		/// Comparisons use a 1e-12 tolerance. The FieldOfView setter raises the Projection change
		/// when the angle differs; otherwise it is raised here if the planes changed. planesChange
		/// is computed before SetPlanes overwrites the old values.
		/// </summary>
		public void Set(Double fieldOfView, Double nearPlaneDistance, Double farPlaneDistance, ITransformation<Vector3, Double> transformation)
		{
			Boolean planesChange = !NearPlaneDistance.Equal(nearPlaneDistance, 1e-12) || !FarPlaneDistance.Equal(farPlaneDistance, 1e-12);

			SetPlanes(nearPlaneDistance, farPlaneDistance);

			if (!FieldOfView.Equal(fieldOfView, 1e-12))
			{
				FieldOfView = fieldOfView;
			}
			else if (planesChange)
			{
				OnPropertyChanged(nameof(Projection), null, null);
			}

			this.Transformation = transformation;
		}

		#endregion

		#region Fields

		private Double _fieldOfView;

		#endregion
	}
}
