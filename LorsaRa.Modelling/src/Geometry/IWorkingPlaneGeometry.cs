/*
 * Declares geometry that acts as a working plane, with a settable snap step and a read-only
 * normal, plus the flags that classify snap points.
 */
using System;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry
{
    // ---------------------------------------------------------
 
    public interface IWorkingPlaneGeometry<V> : 
        Geometry.IGeometry<V>
        where V : struct, IVector<V,double>
    {
        double SnapPointsStep {get;set;}
        V Normal {get;}
    }

    // ---------------------------------------------------------
    
    [Flags]
    public enum SnapPointType
    {
        /// <summary>
        /// Each value is a distinct power of two, so one point can carry several categories at
        /// once; for example Corner | Edge is 8 + 32 = 40.
        /// </summary>
        AlwaysSnap = 1,
        
        WorkingPlaneSnap = 2,
        
        Center = 4,
        Corner = 8,
        EdgeCenter = 16,
        Edge = 32,
    }
}
