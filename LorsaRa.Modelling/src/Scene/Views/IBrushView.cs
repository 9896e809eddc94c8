/*
 * A brush view is a disposable handle that links back to its scene viewer and to the brush viewer
 * it belongs to.
 */
using System;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Views
{
    // ---------------------------------------------------------

    public interface IBrushView<V> : IDisposable
        where V : struct, IVector<V,double>
    {
        ISceneViewer<V> SceneViewer {get;}
        IBrushViewer<V> Viewer {get;}
    }
}
