using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// B is the geometry type of each border part; a solid, for example, uses surfaces.
    /// </summary>
    public interface IGeometryWithBorder<B, V> : IGeometry<V>
        where B : IGeometry<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Gets a value identifying whether the geometry has a border.
        /// </summary>
        bool HasBorder { get; }
        /// <summary>
        /// Gets the border of the geometry, defining the geometry inner points.
        /// </summary>
        IEnumerable<B> Border { get; }
    }
}
