/*
 * A planar surface and curve with area and circumference, usable as an extrusion base, that also
 * exposes its middle point.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  public interface IExtrudable : IPlanarGeometry, IModellingGeometry<Vector3>, ISurface<Vector3>, IParametricCurve<Vector3>, IArea, ICircumference {
    Vector3 Middle { get; }
  }
}
