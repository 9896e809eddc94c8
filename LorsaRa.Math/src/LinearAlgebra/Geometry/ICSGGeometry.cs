using System;
using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Defines a solid geometry which can be used for csg operations.
    /// </summary>
    /// <typeparam name="T">The type of the geometry used for 
    /// csg operations on this geometry.</typeparam>
    /// <typeparam name="V">The coordinate vector type.</typeparam>
    public interface ICSGGeometry<T, V>
        where T : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Gets the union of this geometry with the parameter geometry.
        /// </summary>
        /// <param name="geometry">A geometry to get the union with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns the union of this geometry with the parameter geometry.</returns>
        IEnumerable<IGeometry<V>> Add(T geometry, Double tolerance);

        /// <summary>
        /// Gets the subtraction of this geometry and the parameter geometry.
        /// </summary>
        /// <param name="geometry">A geometry which serves as subtrahend.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns the subtraction of this geometry and the parameter geometry.</returns>
        IEnumerable<IGeometry<V>> Subtract(T geometry, Double tolerance);
        /// <summary>
        /// Gets the section of this geometry with the parameter geometry.
        /// </summary>
        /// <param name="geometry">A geometry to get the section with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns the section of this geometry with the parameter geometry.</returns>
        IEnumerable<IGeometry<V>> Intersect(T geometry, Double tolerance);
    }
}
