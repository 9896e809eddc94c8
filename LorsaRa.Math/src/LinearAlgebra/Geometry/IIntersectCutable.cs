using System;
using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Yields lines rather than points: the curves that the cut leaves on this geometry's surface.
    /// </summary>
    public interface IIntersectCutable<T,V>
        where T : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Finds the line on this geometry's surface when cutting the geometry with the parameter geometry and forming intersection points.
        /// </summary>
        /// <param name="geometry">The geometry to test the intersection with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns an enumeration of lines on this geometry's surface when cutting the geometry with the parameter geometry.</returns>
        IEnumerable<ILine<V>> IntersectionCuts(T geometry, Double tolerance);
    }
}
