/*
 * Node viewers check ISceneNode<V> compatibility through IViewer and build an ISceneNodeView<V>
 * for a node within a given ISceneViewer<V>.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface ISceneNodeViewer<V>: IViewer<V, ISceneNode<V>>
        where V: struct, IVector<V, double>
    {
        ISceneNodeView<V>               CreateView(
                                            ISceneNode<V>       node,
                                            ISceneViewer<V>     sceneViewer);
    }
}
