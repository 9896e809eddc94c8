/*
 * Fixes the working-plane geometry contract to three-dimensional double vectors, and redeclares
 * Normal with a setter so it can be written as well as read.
 */
using System;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3.WorkingPlane
{
    // ---------------------------------------------------------
 
    public interface IWorkingPlaneGeometry : IWorkingPlaneGeometry<Math.LinearAlgebra.Vector3>
    {
        new Math.LinearAlgebra.Vector3 Normal {get;set;}
    }
}
