/*
 * A disposable view of one scene node inside a scene viewer. IsSelected and IsHighlighted are
 * states of the view, the object that ISceneViewMode's SelectingMaterial and HighlightingMaterial
 * receive. UpdateViews, EnsureViews and InvalidateGeometryViews act on the view's geometry views.
 */
using System;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene.Views
{
    public interface ISceneNodeView<V>: IDisposable
        where V: struct, IVector<V, double>
    {
        bool                            IsSelected { get; set; }
        bool                            IsHighlighted { get; set; }
        bool                            IsEnabled { get; }
        bool                            HasGeometryViews { get; }
        ISceneNode<V>                   SceneNode { get; }
        ISceneNodeViewer<V>             SceneNodeViewer { get; }
        ISceneViewer<V>                 SceneViewer { get; }

        void                            UpdateViews();
        void                            EnsureViews();
        void                            InvalidateGeometryViews();
        void                            EnqueGeometryViewsParametersBlockUpdate();
        ITransformation<V, double>      GetNodeTransformation();
    }
}
