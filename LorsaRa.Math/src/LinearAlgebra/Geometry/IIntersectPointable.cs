using System;
using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// G is the other geometry; each result carries both the point and the normal of the crossed
    /// line there.
    /// </summary>
    public interface IIntersectPointable<G,V>
        where G : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Finds the intersection points between this and the parameter geometry.
        /// </summary>
        /// <param name="geometry">The geometry to test the intersection with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns an enumeration of intersection points between this and the parameter geometry.</returns>
        IEnumerable<IPointIntersection<V>> IntersectionPoints(G geometry, Double tolerance);
    }
}
