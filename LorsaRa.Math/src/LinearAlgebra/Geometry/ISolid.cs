using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// The border of a solid is its set of surfaces, as given by the ISurface type argument.
    /// </summary>
    public interface ISolid<V> : IGeometryWithBorder<ISurface<V>, V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Gets whether the solid is valid, meaning that its mesh that is defining its surface is closed and without holes.
        /// </summary>
        bool IsValid { get; }
        /// <summary>
        /// Gets the closest point of the solid's mesh surface to the parameter point.
        /// </summary>
        /// <param name="point">A reference point.</param>
        /// <returns>Returns the closest point of the solid's mesh surface to the parameter point.</returns>
        V ClosestPointTo(V point);
        /// <summary>
        /// Tests whether the point is inside the solid's mesh surface.
        /// </summary>
        /// <param name="point">The point to test whether it is contained in the soild's mesh surface.</param>
        /// <returns>Returns whether the point is inside the solid's mesh surface.</returns>
        bool Contains(V point, double tolerance);
    }
}
