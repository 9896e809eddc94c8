using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

/// <summary>
/// Renders <see cref="TextNode"/>.
/// </summary>
public class TextNodeView<V>
    : NodeTextPropertyView<V>
    where V : struct, IVector<V, double>
{
    public TextNodeView(
        TextNode<V> sceneNode,
        ISceneNodeViewer<V> sceneNodeViewer,
        ISceneViewer<V> sceneViewer)
        : base(sceneNode, sceneNodeViewer, sceneViewer, sceneNode.Material)
    {
    }

    public TextNode<V> SceneNode
    {
        get => base.SceneNode as TextNode<V>;
    }

    protected override string TextValue
    {
        get => SceneNode.Value;
    }

    protected override bool DoOnSceneNodePropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e,
        string singlePropertyName)
    {
        if (base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName))
        {
            return true;
        }

        // The exact Value property is matched, while any property whose name starts with Material
        // counts as a material change, nested ones included, and takes the node's current material.
        if (singlePropertyName == nameof(TextNode<V>.Value))
        {
            // Value has changed
            InvalidateText();
            return true;
        }
        else if (e.PropertyName.StartsWith(nameof(TextNode<V>.Material)))
        {
            // Material has changed
            Material = SceneNode.Material;
            InvalidateActualMaterial();
            return true;
        }
        else
        {   // unknown property
            return false;
        }
    }
}
