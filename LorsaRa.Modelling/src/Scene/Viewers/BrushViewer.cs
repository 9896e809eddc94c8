/*
 * Base for objects that create and update brush views for geometry views, and that keep a list of
 * the views created through the interface. The explicit IBrushViewer<V>.Create records each new
 * view before returning it. Delete removes one view, and Effects filters the list by scene viewer.
 * Subclasses supply Create, Update, VertexDeclaration, the compatibility test and cache disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Reports;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
  public abstract class BrushViewer<V, BV> : IBrushViewer<V, BV>
    where V : struct, IVector<V, double>
    where BV : IBrushView<V>
  {
    /// <summary>
    /// Kept in creation order by default, or with a comparer as an AlwaysSortedList kept sorted by
    /// that comparer.
    /// </summary>
    IList<BV> _effects;
    VertexDeclaration _vertexDeclaration;

    public Predicate<IGeometryView<V>> IsSuitable
    {
      get;
      set;
    }

    public abstract VertexDeclaration VertexDeclaration
    {
      get;
    }

    public IEnumerable<BV> Effects(ISceneViewer<V> viewer)
    {
      // Filtered lazily, so the list is read when the result is enumerated, not when Effects is
      // called.
      return _effects.Where(e => e.SceneViewer == viewer);
    }

    public abstract bool IsCompatible(IGeometryView<V> geometryView);

    IBrushView<V> IBrushViewer<V>.Create(IGeometryView<V> view, Materials.IMaterial<V> material)
    {
      // Only calls through the interface record the view; calling the public Create directly
      // leaves the list unchanged.
      BV effect = Create(view, material);
      _effects.Add(effect);
      return effect;
    }

    /// <inheritdoc />
    public bool Update(
      IGeometryView<V> view,
      Materials.IMaterial<V> material,
      IBrushView<V> brushView)
    {
      // The cast throws InvalidCastException when the given view is not a BV.
      return Update(view, material, (BV)brushView);
    }

    /// <inheritdoc />
    public void Delete(BV view)
    {
      _effects.Remove(view);
    }

    protected IEnumerable<BV> AllEffects
    {
      get
      {
        return _effects;
      }
    }

    public abstract BV Create(IGeometryView<V> view, Materials.IMaterial<V> material);

    /// <inheritdoc />
    public abstract bool Update(
      IGeometryView<V> view,
      Materials.IMaterial<V> material,
      BV brushView);

    public abstract void DisposeCache(ISceneViewer<V> viewer);

    protected BrushViewer()
    {
      _effects = new List<BV>();
    }

    protected BrushViewer(IComparer<BV> brushViewComparer)
    {
      _effects = new AlwaysSortedList<BV>(brushViewComparer, true);
    }
  }
}
