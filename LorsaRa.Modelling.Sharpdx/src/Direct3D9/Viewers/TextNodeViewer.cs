/*
 * Accepts any text node that passes the base check and wraps it in a TextNodeView. Unlike the mesh
 * and box viewers, it needs no material or box.
 */
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public class TextNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
{
    public override bool IsCompatible(ISceneNode<V> sceneNode)
    {
        if (!base.IsCompatible(sceneNode))
        {
            return false;
        }

        return sceneNode is TextNode<V>;
    }

    public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
    {
        // The as-cast passes null to the view for a node that is not a text node.
        return new TextNodeView<V>(node as TextNode<V>, this, sceneViewer);
    }
}
