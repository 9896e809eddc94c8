/*
 * Surface-bordered geometry that reports whether it forms a valid solid.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  public interface ISolid : IGeometryWithSurfaceBorder {
    Boolean IsValidSolid { get; }
  }
}
