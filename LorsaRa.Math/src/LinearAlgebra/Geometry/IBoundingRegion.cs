/*
 * Bounding region that can be transformed, cloned, hit by lines or points, tested for overlap with
 * a tolerance, and extended by Include.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface IBoundingRegion<V> : ITransformable<V>, IHaveBoundingRegion<V>, System.ICloneable, ILineIntersectable<V>, IPointIntersectable<V> where V : struct, IVector<V, double>
	{
		void Include(IBoundingRegion<V> bounding);

		bool Intersects(IBoundingRegion<V> boundingRegion, double tolerance);

		void Include(V point);
	}
}
