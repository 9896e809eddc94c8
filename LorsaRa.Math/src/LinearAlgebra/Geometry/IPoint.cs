/*
 * Empty marker interface tagging IGeometry<V> objects as points over V.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public interface IPoint<V> : IGeometry<V> where V : struct, IVector<V, double>
    {
    }
}
