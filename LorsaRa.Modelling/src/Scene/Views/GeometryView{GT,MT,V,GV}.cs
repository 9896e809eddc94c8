/*
 * Base view that binds one geometry to a material and keeps one brush view for each suitable brush
 * viewer of the scene viewer's current mode. Setting the material, or a PropertyChanged event from
 * the material, marks the brush views stale and asks the scene viewer to redraw. UpdateViews then
 * asks each existing brush view's viewer to update it, disposes views that are no longer suitable
 * or fail to update, and creates the missing ones. EnsureViews reconciles the set with the
 * suitable viewers without updating anything. Dispose drops the material subscription and disposes
 * every brush view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene.Views
{
  public abstract class GeometryView<GT, MT, V, GV> :
    IGeometryView<V>
    where MT : IBrushView<V> where V : struct, IVector<V, double>
    where GV : IGeometryViewer<GT, V>
  {
    public GeometryView(
      IMaterial<V> material,
      ISceneNodeView<V> sceneNodeView, GV viewer, ISceneViewer<V> sceneViewer,
      VertexDeclaration vertexDeclaration)
    {
      _sceneNodeView = sceneNodeView;
      _viewer = viewer;
      _sceneViewer = sceneViewer;
      _bradazaVertexDeclaration = vertexDeclaration;
      _brushViews = new List<MT>();
      // Material is assigned after the scene viewer is stored, because the setter calls
      // InvalidateBrushViews, which calls SceneViewer.ForceRedraw.
      Material = material;
      // Needed because a null material equals the unset field, so the setter returns early without
      // marking the views stale.
      NeedsRecreateBrushViews = true;
    }

    /// <inheritdoc />
    public GV GeometryViewer
    {
      get
      {
        return _viewer;
      }
    }

    /// <inheritdoc />
    IGeometryViewer<V> IGeometryView<V>.GeometryViewer
    {
      get
      {
        return _viewer;
      }
    }

    /// <inheritdoc />
    public IMaterial<V> Material
    {
      get
      {
        return _material;
      }
      set
      {
        // Assigning the same material again keeps a single subscription and causes no
        // invalidation.
        if (_material == value)
          return;
        // The handler moves from the old material to the new one, so only the current material can
        // invalidate this view.
        if (_material is INotifyPropertyChanged)
          (_material as INotifyPropertyChanged).PropertyChanged -= OnMaterialPropertyChanged;
        _material = value;
        if (_material is INotifyPropertyChanged)
          (_material as INotifyPropertyChanged).PropertyChanged += OnMaterialPropertyChanged;
        InvalidateBrushViews();
      }
    }

    public void SetMaterial(IMaterial<V> value) => Material = value;

    /// <inheritdoc />
    public ISceneViewer<V> SceneViewer
    {
      get
      {
        return _sceneViewer;
      }
    }

    /// <inheritdoc />
    public ISceneNodeView<V> SceneNodeView
    {
      get
      {
        return _sceneNodeView;
      }
    }

    /// <inheritdoc />
    public abstract void UpdateTransformation(ISceneNodeView<V> sceneNodeView);

    /// <inheritdoc />
    public VertexDeclaration VertexDeclaration
    {
      get
      {
        return _bradazaVertexDeclaration;
      }
    }

    public IEnumerable<MT> BrushViews
    {
      get
      {
        return _brushViews;
      }
    }

    public bool HasBrushViews
    {
      get
      {
        return _brushViews.Count > 0;
      }
    }

    /// <inheritdoc />
    public void EnsureViews()
    {
      EnsureBrushViews();
    }

    /// <inheritdoc />
    public virtual void UpdateViews()
    {
      // When nothing is stale this does nothing, and the existing brush views are left untouched.
      if (NeedsRecreateBrushViews)
        UpdateBrushViews();
    }

    public virtual void Dispose()
    {
      // Setting null unsubscribes from the old material; unless the material was already null,
      // this also invalidates and redraws.
      Material = null;
      DisposeBrushViews();
    }

    protected bool NeedsRecreateBrushViews
    {
      get;
      private set;
    }

    protected void InvalidateBrushViews()
    {
      NeedsRecreateBrushViews = true;
      SceneViewer.ForceRedraw();
    }

    void EnsureBrushViews()
    {
      // The suitable viewers are materialized once, so Contains and Except below see a fixed set.
      var viewers = SceneViewer.SceneViewMode.BrushViewers
          .GetSuitableInstances<IBrushViewer<V>, IGeometryView<V>>(this).ToList();
      // Runs backwards so RemoveAt does not shift indexes that are still to be visited.
      for (int i = _brushViews.Count - 1; i >= 0; i--)
      {
        var view = _brushViews[i];
        if (!viewers.Contains(view.Viewer))
        {
          view.Dispose();
          _brushViews.RemoveAt(i);
        }
      }
      // Except also removes duplicates, so each viewer without a view gets at most one new view.
      AddViews(viewers.Except(_brushViews.Select(v => v.Viewer)));
    }

    void UpdateBrushViews()
    {
      var viewers = SceneViewer.SceneViewMode.BrushViewers
          .GetSuitableInstances<IBrushViewer<V>, IGeometryView<V>>(this).ToList();
      for (int i = _brushViews.Count - 1; i >= 0; i--)
      {
        MT mt = _brushViews[i];
        // The || short-circuits, so a viewer that is no longer suitable is never asked to update.
        // A false result means the view could not be updated in place; it is disposed, and because
        // its viewer now has no view, AddViews below creates a fresh one.
        if (!viewers.Contains(mt.Viewer) || !mt.Viewer.Update(this, Material, mt))
        {
          mt.Dispose();
          _brushViews.RemoveAt(i);
        }
      }
      AddViews(viewers.Except(_brushViews.Select(v => v.Viewer)));
      NeedsRecreateBrushViews = false;
    }

    void AddViews(IEnumerable<IBrushViewer<V>> viewers)
    {
      IBrushView<V> view;
      foreach (var createViewer in viewers)
      {
        // A viewer may return null to decline. It then gets no view here and is offered again on
        // the next ensure or update.
        view = createViewer.Create(this, Material);
        if (view != null)
          _brushViews.Add((MT)view);
      }
    }

    void OnMaterialPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      InvalidateBrushViews();
    }

    void DisposeBrushViews()
    {
      foreach (MT view in _brushViews)
        view.Dispose();
      _brushViews.Clear();
    }

    IList<MT> _brushViews;
    IMaterial<V> _material;
    ISceneViewer<V> _sceneViewer;
    ISceneNodeView<V> _sceneNodeView;
    GV _viewer;
    VertexDeclaration _bradazaVertexDeclaration;
  }
}
