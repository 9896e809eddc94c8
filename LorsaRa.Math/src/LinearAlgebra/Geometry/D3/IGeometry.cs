namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// A 3D geometry.
    /// </summary>
    public interface IGeometry : IGeometry<Vector3>, IPlaneIntersectable
    {
    }
}
