/*
 * Builds the outline of a rectangle in the XY plane (z = 0) with one chosen corner cut off
 * diagonally, as a list of points offset by the shape's untransformed middle. The deserialization
 * Activator only creates an empty instance, and the sized constructor passes everything to
 * CornerShape. DoCreatePoints reads Size, RemovedSize, RemovedCorner, NonTransformMiddle and
 * IsValidSurface from the base class and appends either five points or, with no removed area,
 * four.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class SlantCornerShape : CornerShape
	{
		public class Activator : CornerShape.Activator
		{
			/// <summary>
			/// Returns a blank shape; it reads nothing from the data itself.
			/// </summary>
			public override object CreateObject(IDeserializationData data)
			{
				return new SlantCornerShape();
			}
		}

		public SlantCornerShape()
		{
		}

		public SlantCornerShape(Size2 size, Size2 removedSize, Corner removedCorner,
			OriginLocation location = OriginLocation.Center) : base(size, removedSize, removedCorner, location)
		{
		}

		/// <summary>
		/// Appends to the caller's list and never clears it. An invalid surface adds nothing, and a
		/// RemovedCorner value other than the four handled cases also adds nothing.
		/// </summary>
		protected override void DoCreatePoints(IList<Vector3> points)
		{
			if (!IsValidSurface)
			{
				return;
			}

			Size2 halfSize = Size / 2;
			Vector3 middle = NonTransformMiddle;
			// The cut corner is replaced by two points, one on each adjacent side. For example,
			// Size 4x2, RemovedSize 1x1 and LeftTop give halfSize 2x1 and the points (2,-1),
			// (2,1), (-1,1), (-2,0), (-2,-1), each plus middle.
			if (RemovedSize.HasArea)
			{
				switch (RemovedCorner)
				{
					case Corner.LeftTop:
						points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width + RemovedSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, halfSize.Height - RemovedSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0) + middle);
						break;
					case Corner.RightTop:
						points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, halfSize.Height - RemovedSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width - RemovedSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0) + middle);
						break;
					case Corner.RightBottom:
						points.Add(new Vector3(halfSize.Width - RemovedSize.Width, -halfSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, -halfSize.Height + RemovedSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0) + middle);
						break;
					case Corner.LeftBottom:
						points.Add(new Vector3(-halfSize.Width + RemovedSize.Width, -halfSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0) + middle);
						points.Add(new Vector3(halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0) + middle);
						points.Add(new Vector3(-halfSize.Width, -halfSize.Height + RemovedSize.Height, 0) + middle);
						break;
				}
			}
			else
			{
				// Without a removed area the plain rectangle is emitted, starting at the same
				// (+w/2, -h/2) corner as the top-corner cases.
				points.Add(new Vector3(halfSize.Width, -halfSize.Height, 0) + middle);
				points.Add(new Vector3(halfSize.Width, halfSize.Height, 0) + middle);
				points.Add(new Vector3(-halfSize.Width, halfSize.Height, 0) + middle);
				points.Add(new Vector3(-halfSize.Width, -halfSize.Height, 0) + middle);
			}
		}
	}
}
