/*
 * Shows the Value string of a TextNode and takes its initial material from that node. A change to
 * Value re-reads the text. A change to any property whose name starts with "Material" makes the
 * view take the node's material again.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using LorsaRa.Common;

namespace LorsaRa.Modelling.Sharpdx.Scene.Views
{
  #region TextNodeView<V> class

  public class TextNodeView<V> : NodeTextPropertyView<V>
    where V : struct, IVector<V, double>
  {
    #region Constructors

    public TextNodeView(TextNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer,
      ISceneViewer<V> sceneViewer)
      : base(sceneNode, sceneNodeViewer, sceneViewer, sceneNode.Material)
    {
    }

    #endregion // Constructors

    #region Properties

    public TextNode<V> SceneNode
    {
      get
      {
        // The constructor accepts only a TextNode, so this cast holds for nodes passed at
        // construction.
        return base.SceneNode as TextNode<V>;
      }
    }

    #endregion // Properties

    #region Overrides

    protected override string TextValue
    {
      get { return this.SceneNode.Value; }
    }

    protected override void OnSceneNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.OnSceneNodePropertyChanged(sender, e);

      // Any property whose name starts with "Material", nested ones included, takes the node's
      // current material and re-resolves it.
      if (e.PropertyName == "Value")
        this.InvalidateText();
      else if (e.PropertyName.StartsWith("Material"))
      {
        this.Material = this.SceneNode.Material;
        // Still needed when the node keeps the same material object, because the Material setter
        // ignores an equal value and so would not invalidate.
        this.InvalidateActualMaterial();
      }
    }

    #endregion // Overrides
  }

  #endregion // TextNodeView<V> class
}
