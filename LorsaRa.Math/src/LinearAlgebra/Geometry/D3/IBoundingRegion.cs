namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// A 3D bounding region that can be tested against a plane.
    /// </summary>
    public interface IBoundingRegion : IBoundingRegion<Vector3>, IPlaneIntersectable
    {
        IBoundingRegion BoundingRegion { get; }
    }
}
