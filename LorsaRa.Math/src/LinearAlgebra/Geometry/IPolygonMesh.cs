namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A mesh whose children are polygons (or triangles).
    /// </summary>
    public interface IPolygonMesh<V> : IMesh<V> where V : struct, IVector<V, double>
    {
    }
}
