/*
 * Contract for D3 geometry that can produce an untransformed 2D equivalent.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  using D2;


  public interface I2DCollapsible {
    IGeometry<Vector2> CreateNonTransformed2DEquivalent();
  }
}
