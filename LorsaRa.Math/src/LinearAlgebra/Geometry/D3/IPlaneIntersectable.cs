/*
 * Classifies geometry against a plane, given by a normal and d with a tolerance, as in front of
 * it, behind it or intersecting it.
 */
using System;

using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  public interface IPlaneIntersectable {
    PlaneIntersection Intersection(Vector3 normal, Double d, Double tolerance);
  }

  [Serializable]
  public enum PlaneIntersection {
    FrontSide,
    BackSide,
    Intersects
  }
}
