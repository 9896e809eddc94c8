using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Defines a testable instersection relation.
    /// This is the most basic form of an intersection relation like checking for containments.
    /// </summary>
    /// <typeparam name="T">The type of the geometry.</typeparam>
    /// <typeparam name="V">The coordinate vector type.</typeparam>
    public interface IIntersectTestable<T,V>
        where T : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Tests intersection with the parameter geometry.
        /// </summary>
        /// <param name="geometry">The geometry to test the intersection with.</param>
        /// <param name="tolerance">A spatial tolerance (for complex geometry calculations).</param>
        /// <returns>Returns <b>True</b> if the intersection with the parameter geometry has been successfully tested.</returns>
        bool Intersects(T geometry, Double tolerance);
    }
}
