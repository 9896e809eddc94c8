using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Defines an intersection point caused by the intersection of two lines.
    /// </summary>
    /// <typeparam name="V">The coordinate vector type.</typeparam>
    public interface IPointIntersection<V> : ITransformable<V>
        where V : struct, IVector<V,double>
    {
        /// <summary>
        /// Gets the intersection point.
        /// </summary>
        V Point { get; }
        /// <summary>
        /// Gets the unit vector normal to the crossed line at the intersection point location.
        /// </summary>
        V Normal { get; }
    }
}
