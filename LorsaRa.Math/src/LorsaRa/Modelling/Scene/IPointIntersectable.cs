using System;
using LorsaRa.Math.LinearAlgebra;
namespace LorsaRa.Modelling.Scene
{
    /// <summary>
    /// Defines an entity that can be point intersected.
    /// </summary>
    /// <exception cref="LorsaRa.Math.LinearAlgebra.Geometry.GeometryException">Thrown when the point intersection attempt was not successful.</exception>
    public interface IPointIntersectable<V>
        where V : struct, IVector<V,Double>
    {
        /// <summary>
        /// Tests the point intersection with another point.
        /// </summary>
        /// <param name="point">A point to test the intersection with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <param name="onlyVisible">Whether only visible points should be taken into account.</param>
        /// <param name="predicate">A predicate for finding the specific intersection points.</param>
        /// <returns>Returns <b>True</b> if the point intersection attempt has been successful, otherwise <b>False</b>.</returns>
        bool Intersect(V point, double tolerance, bool onlyVisible, Predicate<IPointIntersectable<V>> predicate);
    }
}
