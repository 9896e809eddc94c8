/*
 * A solid 3D surface geometry that exposes its extrudable base.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  public interface IExtrudedGeometry : IGeometry, ISolid, ISurface<Vector3> {
    IExtrudable Base { get; }
  }
}
