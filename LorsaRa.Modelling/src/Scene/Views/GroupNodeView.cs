/*
 * Scene node view for groups. While disabled it disposes its own geometry views and all child
 * views and builds no children; while enabled it behaves like SceneNodeView. Highlight and
 * selection changes on the group are pushed to each current child view after the base handling.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene.Views
{
  public class GroupNodeView<V> : SceneNodeView<V>
    where V : struct, IVector<V, double>
  {
    public GroupNodeView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer) :
      base(sceneNode, sceneNodeViewer, sceneViewer)
    {
    }

    /// <inheritdoc />
    public override void UpdateViews()
    {
      if (IsEnabled)
        base.UpdateViews();
      else
      {
        DisposeGeometryViews();
        ClearAllChildrenViews();
      }
    }

    /// <summary>
    /// Also read from the SceneNodeView constructor, so a group that is disabled on creation starts
    /// with no child views.
    /// </summary>
    protected override bool AddChildrenViews
    {
      get
      {
        return IsEnabled;
      }
    }

    protected override void OnIsHighlightedChanged()
    {
      base.OnIsHighlightedChanged();
      foreach (var child in Children)
        child.IsHighlighted = IsHighlighted;
    }

    protected override void OnIsSelectedChanged()
    {
      base.OnIsSelectedChanged();
      foreach (var child in Children)
        child.IsSelected = IsSelected;
    }
  }
}
