/*
 * Scene node view that mirrors its node's children as child views, one for each suitable node
 * viewer of the scene viewer's current mode. It subscribes to the node's Children collection and
 * adds or removes child views as nodes are added or removed, rebuilding all of them on Reset.
 * EnsureViews reconciles the geometry views and child views with the currently suitable viewers
 * and recurses into the children it keeps. UpdateViews passes updates down the tree. Subclasses
 * can switch child views off through AddChildrenViews, and Dispose unsubscribes and disposes every
 * child view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene.Views
{
  public class SceneNodeView<V> : SceneNodeViewBase<V>, IChildren<ISceneNodeView<V>>
    where V : struct, IVector<V, double>
  {
    public SceneNodeView(
      ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer,
      ISceneViewer<V> sceneViewer)
      : base(sceneNode, sceneNodeViewer, sceneViewer)
    {
      sceneNode.Children.CollectionChanged += OnChildrenChanged;
      // The list must exist before AddAllChildrenViews, which adds to it.
      _children = new List<ISceneNodeView<V>>();
      // Reads the virtual AddChildrenViews from the constructor, so an override runs before the
      // derived constructor body.
      AddAllChildrenViews();
    }

    public IEnumerable<ISceneNodeView<V>> Children
    {
      get
      {
        return _children;
      }
    }

    public override void Dispose()
    {
      // The handler is removed first, so no change event reaches the list while it is being
      // cleared.
      SceneNode.Children.CollectionChanged -= OnChildrenChanged;
      ClearAllChildrenViews();
      _children = null;
      base.Dispose();
    }

    /// <inheritdoc />
    public override void EnsureViews()
    {
      if (IsEnabled)
        EnsureGeometryViews();
      else
        DisposeGeometryViews();
      if (AddChildrenViews)
      {
        foreach (ISceneNode<V> node in SceneNode.Children)
        {
          var viewers = SceneViewer.SceneViewMode.NodeViewers
              .GetSuitableInstances<ISceneNodeViewer<V>, ISceneNode<V>>(node).ToList();
          // A node can have several views, one for each node viewer. The indexes are visited from
          // highest to lowest, so RemoveAt leaves the lower indexes that are still to be visited
          // valid.
          var indexes = _children.IndexesOf(ch => ch.SceneNode == node).OrderBy(i => -i);
          var ensured = new List<ISceneNodeViewer<V>>();
          foreach (int i in indexes)
          {
            var chView = _children[i];
            // A view whose viewer is no longer suitable for the node is disposed and dropped; a
            // view that is kept recurses through EnsureViews.
            if (!viewers.Contains(chView.SceneNodeViewer))
            {
              chView.Dispose();
              _children.RemoveAt(i);
              continue;
            }
            ensured.Add(chView.SceneNodeViewer);
            chView.EnsureViews();
          }
          // Viewers that still lack a view for this node get one. For example, with suitable
          // viewers A and B and a kept view from A, only a view from B is created.
          foreach (var createViewer in viewers.Except(ensured))
          {
            var view = createViewer.CreateView(node, SceneViewer);
            if (view != null)
              _children.Add(view);
          }
        }
      }
      else
        ClearAllChildrenViews();
    }

    /// <inheritdoc />
    public override void UpdateViews()
    {
      // The node's own geometry views are handled by the base before the children are updated.
      base.UpdateViews();
      if (AddChildrenViews)
      {
        foreach (ISceneNodeView<V> child in _children)
          child.UpdateViews();
      }
      else
      {
        DisposeGeometryViews();
        ClearAllChildrenViews();
      }
    }

    protected virtual bool AddChildrenViews
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// A null view means that viewer declines the node. Each call redraws once, so
    /// AddAllChildrenViews redraws once for each child.
    /// </summary>
    protected void AddChild(ISceneNode<V> node)
    {
      ValidationHelper.ValidateNonNullArgument(node, "node");
      var createViewers = SceneViewer.SceneViewMode.NodeViewers
          .GetSuitableInstances<ISceneNodeViewer<V>, ISceneNode<V>>(node);
      foreach (var createViewer in createViewers)
      {
        var view = createViewer.CreateView(node, SceneViewer);
        if (view != null)
          _children.Add(view);
      }
      SceneViewer.ForceRedraw();
    }

    protected void RemoveChild(ISceneNode<V> node)
    {
      ValidationHelper.ValidateNonNullArgument(node, "node");
      bool removed = false;
      // Removes every view of the node, one for each viewer, going backwards so RemoveAt skips
      // none. If the node had no views, no redraw happens.
      for (int i = _children.Count - 1; i >= 0; --i)
      {
        var view = _children[i];
        if (view.SceneNode == node)
        {
          view.Dispose();
          _children.RemoveAt(i);
          removed = true;
        }
      }
      if (removed)
        SceneViewer.ForceRedraw();
    }

    protected void ClearAllChildrenViews()
    {
      foreach (ISceneNodeView<V> child in Children)
        child.Dispose();
      _children.Clear();
    }

    void AddAllChildrenViews()
    {
      if (!AddChildrenViews)
        return;
      foreach (ISceneNode<V> node in SceneNode.Children)
        AddChild(node);
    }

    void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // While child views are off, events are ignored; once they are on, EnsureViews builds the
      // views from the node's current children.
      if (!AddChildrenViews)
        return;
      // Reset carries no item lists, so every child view is dropped and rebuilt from the node's
      // current children.
      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        ClearAllChildrenViews();
        AddAllChildrenViews();
      }
      else
      {
        // Old items are removed before new items are added, so a Move or a Replace of the same
        // node ends with that node's views built again.
        if (e.OldItems != null)
        {
          foreach (ISceneNode<V> node in e.OldItems)
            RemoveChild(node);
        }
        if (e.NewItems != null)
        {
          foreach (ISceneNode<V> node in e.NewItems)
            AddChild(node);
        }
      }
    }

    IList<ISceneNodeView<V>> _children;
  }
}
