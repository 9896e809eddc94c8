/*
 * A scene node that carries a settable geometry and material, and exposes a read-only
 * IIntersectable<V> as an IIntersectableSource<V>.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    public interface IGeometryNode<V>: ISceneNode<V>, IIntersectableSource<V>
        where V: struct, IVector<V, double>
    {
        IGeometry<V>                    Geometry                { get; set; }
        IMaterial<V>                    Material                { get; set; }
        IIntersectable<V>               Intersectable           { get; }
    }
}
