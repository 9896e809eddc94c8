/*
 * Contract for D2 geometry that can produce an untransformed 3D equivalent.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D2 {
  using D3;


  public interface I3DExpandable {
    IGeometry CreateNonTransformed3DEquivalent();
  }
}
