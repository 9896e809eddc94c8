using System;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Adds a mode flag that tells callers whether the points defining the borders can be relied
    /// on.
    /// </summary>
    public interface IGeometryWithBorderMode<B, V> : IGeometryWithBorder<B,V>
        where B : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Gets a value representing the mode of the geometry implying the validity of the points defining the borders.
        /// </summary>
        GeometryWithBorderModes Mode { get; }
    }
}
