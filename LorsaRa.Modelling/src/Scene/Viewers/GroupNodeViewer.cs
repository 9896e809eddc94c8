/*
 * Node viewer that accepts GroupNode<V> instances, subclasses included. For each one it creates a
 * GroupNodeView bound to this viewer and to the calling scene viewer.
 */
using LorsaRa.Common;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
  public class GroupNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
  {
    public override bool IsCompatible(ISceneNode<V> sceneNode)
    {
      return sceneNode is GroupNode<V>;
    }

    public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
    {
      return new GroupNodeView<V>(node, this, sceneViewer);
    }
  }
}
