/*
 * 3D geometry lying in a plane, given by a normal and a D value.
 */
using System;


namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  public interface IPlanarGeometry : IGeometry, IGeometry<Vector3> {
    Vector3 PlaneNormal { get; }
    Double  PlaneD      { get; }
  }
}
