/*
 * Defines the geometry contracts used for snapping. A geometry lists its snap points and answers a
 * snap query. The query carries tolerances, the cursor, a picking ray, a plane and two
 * transformations. A geometry may also carry its own transformation with an inverse.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Geometry
{
    // ---------------------------------------------------------

    public interface IGeometry<V> : 
        Math.LinearAlgebra.Geometry.IGeometry<V>
        where V : struct, IVector<V,double>
    {
        /// <summary>
        /// Each point is paired with its SnapPointType, a flags value that can combine several
        /// categories.
        /// </summary>
        IEnumerable<Tuple<V,SnapPointType>> SnapPoints {get;}
        System.Tuple<bool,SnapPoint<V>> GetSnapPoint(ISnapParameters<V> snapParameters);
    }

    // ---------------------------------------------------------

    public interface ISnapParameters<V>
        where V : struct, IVector<V,double>
    {
        double Tolerance {get;set;}
        double HitTestTolerance {get;set;}
        double PlaneSnapStep {get;set;}

        Math.LinearAlgebra.Vector2 CursorPosition {get;set;}
        Math.LinearAlgebra.Geometry.D3.Line Ray {get;set;}
        Math.LinearAlgebra.Geometry.D3.QuadPlane QuadPlane {get;set;}

        /// <summary>
        /// World placement and viewport projection are kept as separate transformations, so a query
        /// can relate the geometry both to world space and to screen space.
        /// </summary>
        Math.LinearAlgebra.ITransformation<V,double> ToWorldTransformation {get;set;}
        Math.LinearAlgebra.ITransformation<V,double> WorldToViewport {get;set;}
    }

    // ---------------------------------------------------------

    public interface IGeometryWithTransformation<V> : IGeometry<V>
        where V : struct, IVector<V,double> 
    {
        /// <summary>
        /// InverseTransformation is read-only here, so implementers set only Transformation and
        /// must supply the matching inverse themselves.
        /// </summary>
        bool HasTransformation {get;}
        ITransformation<V,double> Transformation {get; set;}
        ITransformation<V,double> InverseTransformation {get;}
    }
}
