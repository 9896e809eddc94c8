/*
 * Spherical bounding region described by a center position and a diameter.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface IBoundingSphere<V> : IBoundingRegion<V> where V : struct, IVector<V, double>
	{
		V Position { get; }

		double Diameter { get; }
	}
}
