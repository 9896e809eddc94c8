/*
 * Defines viewers that create and update brush views for a geometry view with a given material.
 * The generic form ties these operations to a concrete brush-view type BV. It also adds deleting a
 * brush view and listing the brush views for a given scene viewer.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
    // ---------------------------------------------------------

    public interface IBrushViewer<V> : IViewer<V, IGeometryView<V>>
        where V : struct, IVector<V,double>
    {
        IBrushView<V> Create(IGeometryView<V> view, IMaterial<V> material);
        bool Update(IGeometryView<V> view, IMaterial<V> material, IBrushView<V> brushView);
    }

    // ---------------------------------------------------------

    public interface IBrushViewer<V,BV> : IBrushViewer<V>
        where V : struct, IVector<V,double>
        where BV : IBrushView<V>
    {
        IEnumerable<BV> Effects(ISceneViewer<V> viewer);
        /// <summary>
        /// This member hides the base Create with one that returns BV directly, so callers holding
        /// the typed interface need no cast.
        /// </summary>
        new BV Create(IGeometryView<V> view, IMaterial<V> material);
        /// <summary>
        /// This overload takes BV, while the base Update, which accepts any IBrushView&lt;V&gt;,
        /// also stays part of the contract.
        /// </summary>
        bool Update(IGeometryView<V> view, IMaterial<V> material, BV brushView);
        void Delete(BV view);
    }
}
