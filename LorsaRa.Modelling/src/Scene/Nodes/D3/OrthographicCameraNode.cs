/*
 * Implements an orthographic camera whose visible extent is a width in scene units, with the
 * height derived from the aspect ratio at use time. Near and far planes and the node
 * transformation come from ProjectionCameraNode. Each change that alters the projection raises a
 * property change named after Projection so listeners can rebuild the matrix. Zoom fits the camera
 * to a bounding box by rescaling the width, moving the camera and optionally resetting the planes.
 * GetViewportSize and Projection read the width, and Serialize and the Activator store and restore
 * it under the "Width" key.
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
	public class OrthographicCameraNode : ProjectionCameraNode
	{
		#region Definitions

		/// <summary>
		/// Rebuilds a camera from serialized data: CreateObject uses the private parameterless
		/// constructor, and FillProperties lets the base restore the planes first, then writes the
		/// width field directly, so no Projection change is raised while loading.
		/// </summary>
		public class Activator : ProjectionCameraNode.Activator
		{
			public override Object CreateObject(IDeserializationData data)
			{
				return new OrthographicCameraNode();
			}

			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);

				(item as OrthographicCameraNode)._width = (Double)data.GetPropertyValue("Width");
			}
		}

		#endregion

		#region Constructors

		private OrthographicCameraNode()
		{

		}

		public OrthographicCameraNode(Vector3 position, Vector3 lookDirection, Vector3 upDirection, Double width = 0.5, Double nearPlaneDistance = 0.125, Double farPlaneDistance = 1000)
			: base(position, lookDirection, upDirection, nearPlaneDistance, farPlaneDistance)
		{
			// Zero is rejected as well as negative values, so the width stays strictly positive.
			if (width <= 0)
			{
				throw new InvalidOperationException("Camera width has to be non negative value.");
			}

			_width = width;
		}

		#endregion

		#region Properties

		public Double Width
		{
			get
			{
				return _width;
			}
			set
			{
				// An unchanged value returns early, so no change events are raised.
				if (value == _width)
				{
					return;
				}

				if (value <= 0)
				{
					throw new InvalidOperationException("Camera width has to be non negative value.");
				}

				this.SetValue("Width", value, ref _width);

				// The projection matrix depends on the width, so listeners are told to rebuild it.
				OnPropertyChanged(nameof(Projection), null, null);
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

			Vector3[] corners = bounding.Corners;

			// With a View, the corners are taken into camera space, so min and max below are
			// camera-relative; without one they stay in the coordinates the box was given in.
			View?.TransformPoints(corners);

			Vector3 min = Vector3.Zero;
			Vector3 max = Vector3.Zero;

			Math.LinearAlgebra.Geometry.D3.BoundingBox.FromPoints(corners, ref min, ref max);

			if(!padding.IsZero)
			{
				// Padding is scaled by the far corner, so the growth is relative to the box size
				// and not absolute.
				Vector3 paddingInPoints = max;

				paddingInPoints.Product(padding);

				max += paddingInPoints;
			}

			Vector3 translation = Vector3.Zero;

			if (TypeHelper.IsSetAny(mode, SizeModes3D.Contain, SizeModes3D.Cover))
			{
				// The camera is moved to the box's minimum corner in X1 and X2; depth is set only
				// in the Height branch below.
				translation = min;
				translation.X3 = 0;

				Double factor;

				// With Swap, the box aspect max.X1/max.X2 is compared with the viewport aspect and
				// the fitting side is chosen from that. Without Swap, Contain fits the X1 extent
				// and Cover fits the X2 extent scaled by the aspect ratio.
				if (TypeHelper.IsSet(mode, SizeModes3D.Swap) ?
					(max.X1 / max.X2 >= aspectRatio) :
					(TypeHelper.IsSet(mode, SizeModes3D.Contain)))
				{
					factor = max.X1 / Width;
				}
				else
				{
					factor = (Double)aspectRatio * max.X2 / Width;
				}

				// Worked example: Width 0.5, Contain, max.X1 = 1 gives factor 1 / 0.5 = 2, doubled
				// to 4, so Width becomes 2.
				factor *= 2;

				// A factor of about 1 is skipped to avoid a redundant change event. A non-positive
				// factor is skipped so the Width setter is never given a value it would reject.
				if (!factor.Equal(1, 1e-9) && factor > 0)
				{
					Width *= factor;
				}
			}

			Double nearPlane = 0.01;
			// The far plane is clamped to at least the near plane, so a box lying wholly in front
			// of the camera still yields a valid range.
			Double farPlane = System.Math.Max(max.X3, nearPlane);

			if (TypeHelper.IsSet(mode, SizeModes3D.Height))
			{
				// Example: min.X3 = -5 and max.X3 = 3 give farPlane 3. The camera moves by -5 + 3
				// + 0.02 = -1.98 in depth, and the far plane becomes 6.02.
				translation.X3 = min.X3 + farPlane + (2 * nearPlane);

				Double newFarPlaneDistance = (2 * farPlane) + (2 * nearPlane);
				Double newNearPlaneDistance = nearPlane;

				// New planes are applied only when they are ordered and differ from the current
				// ones. This keeps events to real changes, and SetPlanes itself raises none.
				if (newNearPlaneDistance < newFarPlaneDistance)
				{
					if (!newNearPlaneDistance.Equal(NearPlaneDistance, 1e-9) || !newFarPlaneDistance.Equal(FarPlaneDistance, 1e-9))
					{
						SetPlanes(newNearPlaneDistance, newFarPlaneDistance);

						OnPropertyChanged(nameof(Projection), null, null);
					}
				}
			}

			// A negligible translation leaves the transformation untouched, so no transformation
			// change is triggered.
			if (translation.Norm > 1e-9)
			{
				MatrixD3 matrix = LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD3(this.Transformation);

				matrix.Prepend(MatrixD3.Translation(translation));

				Transformation = matrix;
			}
		}

		/// <summary>
		/// The width is scaled by the length of the transformed X unit vector, so a scaled camera
		/// node reports a proportionally larger viewport. Example: width 2 at aspect 2 gives 2 by
		/// 1.
		/// </summary>
		public override Size2 GetViewportSize(Double aspectRatio)
		{
			Double width = Width;

			if (Transformation != null)
			{
				width *= Transformation.TransformVector(Vector3.E1).Norm;
			}

			return new Size2(width, (Double)(width / aspectRatio));
		}

		/// <summary>
		/// Builds the matrix from sizes converted by MeterToWPFPoint. X and Y are scaled by 2/width
		/// and 2/height. With points read as row vectors, depth z maps to (z + near) / (near -
		/// far), so z = -near gives 0 and z = -far gives 1.
		/// </summary>
		public override ITransformation<Vector3, Double> Projection(Double aspectRatio)
		{
			Double width = Width * LorsaRa.Common.Helper.MeterToWPFPoint;
			Double height = width / aspectRatio;

			Double af = FarPlaneDistance * LorsaRa.Common.Helper.MeterToWPFPoint; 
			Double an = NearPlaneDistance * LorsaRa.Common.Helper.MeterToWPFPoint;  
			Double waf = 1.0 / (an - af); 

			return new MatrixD3(
				2 / width, 0, 0, 0,
				0, 2 / height, 0, 0,
				0, 0, waf, 0,
				0, 0, an * waf, 1);
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddValueType(_width, "Width");
		}

		public void Set(Double width, Double nearPlaneDistance, Double farPlaneDistance, ITransformation<Vector3, Double> transformation)
		{
			// The Width setter raises the Projection change if the width differs; otherwise it is
			// raised here when the planes differ.
			Boolean notify = width == _width && (nearPlaneDistance != NearPlaneDistance || farPlaneDistance != FarPlaneDistance);

			// notify is computed above, before SetPlanes overwrites the old plane values it
			// compares against.
			SetPlanes(nearPlaneDistance, farPlaneDistance);

			if (notify)
			{
				OnPropertyChanged(nameof(Projection), null, null);
			}

			// The Width setter raises the Projection change itself when the width differs, and it
			// throws for non-positive widths after the planes have already been written.
			this.Width = width;
			this.Transformation = transformation;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Visible width; the constructor and the setter keep it strictly positive.
		/// </summary>
		private Double _width;

		#endregion
	}
}
