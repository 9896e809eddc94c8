/*
 * Contracts for a viewer that renders a scene. The non-generic part holds the render window host,
 * a meter-to-pixel ratio, rendering callbacks and redraw queries. The generic part adds the scene
 * manager, view mode and camera. It also adds a set of transformations between world, homogeneous,
 * viewport and pixel spaces, plus requests to recreate or update views by node or node view.
 */
using System;
using System.ComponentModel;

using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface ISceneViewer: INotifyPropertyChanged
    {
        IRenderWindowHost               RenderWindowHost        { get; set; }
        double                          MeterToPixelRatio       { get; }

        /// <summary>
        /// OnRendering and OnBeforeRendering have the (object, EventArgs) shape of EventHandler, so
        /// they can be attached directly to an event.
        /// </summary>
        void                            OnRendering(
                                            object              sender,
                                            EventArgs           e);
        void                            OnBeforeRendering(
                                            object              sender,
                                            EventArgs           e);
        void                            ForceRedraw();
        Size2                           GetSizeOfCurrentView();
        bool                            HasViewsToUpdate();
    }

    public interface ISceneViewer<V>: ISceneViewer, INotifyPropertyChanged
        where V : struct, IVector<V, double>
    {
        ISceneManager<V>                SceneManager            { get; set; }
        ISceneViewMode<V>               SceneViewMode           { get; set; }
        ICameraNode<V>                  Camera                  { get; set; }
        ITransformation<V, double>      View                    { get; }
        ITransformation<V, double>      Projection              { get; }
        ITransformation<V, double>      ViewProjection          { get; }
        ITransformation<V, double>      HomogeneousToViewport   { get; }
        ITransformation<V, double>      WorldToViewport         { get; }
        /// <summary>
        /// Transformations come in directional pairs, such as WorldToViewport with ViewportToWorld
        /// and MeterToPixel with PixelToMeter. All of them are get-only.
        /// </summary>
        ITransformation<V, double>      ViewportToWorld         { get; }
        ITransformation<V, double>      MeterToPixel            { get; }
        ITransformation<V, double>      PixelToMeter            { get; }
        V                               Padding                 { get; set; }
        V                               RenderingOffset         { get; }
        IBoundingBox<V>                 SceneBoundingBox        { get; }
        System.Predicate<ISceneNode<V>> VisibleNodePredicate    { get; set; }

        void                            SetRenderingOffset(V renderingOffset);
        void                            Zoom(IBoundingBox<V> boundingBox,
                                             SizeModes3D     sizeMode, 
                                             double          aspectRatio);
        /// <summary>
        /// Recreation and update are separate requests. EnqueViewRecreation takes only a node,
        /// EnqueViewUpdate takes either a node or a view, and DequeViewUpdate takes a view.
        /// </summary>
        void                            EnqueViewRecreation(
                                            ISceneNode<V>    sceneNode);
        void                            ForceCompleteViewRecreation();
        void                            EnqueViewUpdate(
                                            ISceneNode<V>    sceneNode);
        void                            EnqueViewUpdate(
                                            ISceneNodeView<V>  sceneNodeViewBase);
        void                            DequeViewUpdate(
                                            ISceneNodeView<V>  sceneNodeViewBase);
    }
}
