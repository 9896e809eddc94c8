/*
 * Box bounding region exposing position, sizes, corners and settable min and max corners, with
 * scalar or per-axis Grow.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface IBoundingBox<V> : IBoundingRegion<V> where V : struct, IVector<V, double>
	{
		V Position { get; }
		V Size { get; }
		V HalfSize { get; }

		V[] Corners { get; }

		V MinCorner { get; set; }

		V MaxCorner { get; set; }

		void Grow(double halfGrow);
		void Grow(V halfGrow);
	}
}
