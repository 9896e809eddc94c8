/*
 * Fills in the 3D parts of a compound bounding region. The Activator builds an empty region
 * without reading any property, the oriented box reuses the center and half size of the
 * axis-aligned BoundingBox, and a single point becomes a zero-size box.
 */
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class CompoundBoundingRegion : Geometry.CompoundBoundingRegion<Vector3>
	{
		public class Activator : Geometry.CompoundBoundingRegion<Vector3>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new CompoundBoundingRegion();
			}
		}

		public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
		{
			IBoundingBox<Vector3> bb = BoundingBox;
			return new OrientedBoundingBox(bb.Position, bb.HalfSize);
		}

		protected override Geometry.IBoundingRegion<Vector3> CreateBoundingBox(Vector3 point)
		{
			return new BoundingBox(point, Vector3.Zero);
		}
	}
}
