/*
 * Draws the background box of a text node. Only text nodes whose material's Box has a Background
 * are accepted. The view pairs geometry supplied by the subclass with that background material.
 */
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public abstract class TextNodeBoxViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
{
    /// <summary>
    /// Subclasses decide the shape of the box for the given node.
    /// </summary>
    protected abstract IGeometry<V> CreateGeometry(TextNode<V> node);

    public override bool IsCompatible(ISceneNode<V> sceneNode)
    {
        if (!base.IsCompatible(sceneNode))
        {
            return false;
        }

        return (sceneNode as TextNode<V>)?.Material?.Box?.Background != null;
    }

    public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
    {
        // The direct cast throws InvalidCastException for non-text nodes, so IsCompatible must
        // have accepted the node first.
        var textNode = (TextNode<V>)node;
        var geometry = CreateGeometry(textNode);
        var material = CreateMaterial(textNode);
        return new GeometryNodeView<V>(node, geometry, material, this, sceneViewer);
    }

    private static IMaterial<V> CreateMaterial(TextNode<V> node)
    {
        return node.Material.Box.Background;
    }
}
