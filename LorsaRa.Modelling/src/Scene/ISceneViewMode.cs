/*
 * Bundles how a scene is shown. It holds default surface and text materials, the node, geometry
 * and brush viewers, and hooks that derive selected, highlighted and curve materials from a base
 * material for a given node view. SetViewers takes the node and geometry viewer arrays in one
 * call, and ViewerSetsChanged gives listeners an event for viewer changes. Because the mode is
 * ICloneable, a mode can be copied as a whole.
 */
using System;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene
{
    public interface ISceneViewMode<V>: ICloneable
        where V: struct, IVector<V, double>
    {
        IMaterial<V>                DefaultMaterial         { get; }
        TextMaterial<V>             DefaultTextMaterial     { get; }
        ISceneNodeViewer<V>[]       NodeViewers             { get; }
        IGeometryViewer<V>[]        GeometryViewers         { get; }
        System.Collections.Generic.IList<IBrushViewer<V>> BrushViewers { get; }

        event EventHandler<EventArgs> ViewerSetsChanged;

        void                        SetViewers(
                                        ISceneNodeViewer<V>[]   sceneNodeViewers, 
                                        IGeometryViewer<V>[]    geometryViewers);

        IMaterial<V>                SelectingMaterial(
                                        ISceneNodeView<V>       sceneNodeView,  
                                        IMaterial<V>            material);

        IMaterial<V>                HighlightingMaterial(
                                        ISceneNodeView<V>       sceneNodeView, 
                                        IMaterial<V>            material);

        /// <summary>
        /// The overload is chosen by the argument's static type. A variable typed
        /// TextMaterial&lt;V&gt; reaches this overload, and one typed IMaterial&lt;V&gt; reaches
        /// the IMaterial overload above.
        /// </summary>
        TextMaterial<V>             SelectingMaterial(
                                        ISceneNodeView<V>       sceneNodeView,  
                                        TextMaterial<V>         material);

        TextMaterial<V>             HighlightingMaterial(
                                        ISceneNodeView<V>       sceneNodeView, 
                                        TextMaterial<V>         material);

        /// <summary>
        /// curveMaterial is passed by ref, so the caller must pass an assigned variable, and the
        /// implementation may replace it.
        /// </summary>
        void                        CreateCurveMaterial(
                                        ISceneNodeView<V>       sceneNodeView, 
                                        SurfaceMaterial<V>      material,
                                    ref CurveMaterial<V>        curveMaterial);
    }
}
