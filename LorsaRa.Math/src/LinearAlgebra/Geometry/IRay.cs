using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Defines a ray.
    /// </summary>
    /// <typeparam name="V">The coordinate vector type.</typeparam>
    public interface IRay<V> : ICurve<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Gets the start point.
        /// </summary>
        V Start { get; }
        /// <summary>
        /// Gets the direction, it is not neccessarily a unit direction.
        /// </summary>
        V Direction { get; }
    }
}
