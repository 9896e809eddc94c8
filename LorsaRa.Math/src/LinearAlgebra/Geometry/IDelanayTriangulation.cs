/*
 * Triangulation over stored points, boundary indexes and constrained edges; Triangulate fills a
 * caller-supplied triangle list, with tolerance defaulting to zero.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface IDelanayTriangulation<V> where V : struct, IVector<V, double>
	{
		List<V> Points { get; }
		List<int> BoundaryIndexes { get; }

		HashSet<IndexLine> EdgeConstraints { get; }

		void Clear();
		void Triangulate(List<IndexTriangle> triangles, double tolerance = 0);
	}
}
