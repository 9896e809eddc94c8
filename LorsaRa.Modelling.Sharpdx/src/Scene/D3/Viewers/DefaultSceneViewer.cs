/*
 * A WPF 3D scene viewer that creates its own 3D and 2D scene managers and, once loaded, attaches a
 * single render window. That window pairs a SharpDX control with a perspective-camera 3D viewer
 * and a 2D overlay viewer. A static helper fills both view modes with the geometry, brush and node
 * viewers that turn scene content into drawable parts, replacing whatever the lists held. The
 * Loaded handler adds the window only when none is current, and the Unloaded handler disposes the
 * viewer only if the constructor flag requests it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using SharpDX.Direct3D9;
using System.Windows;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers;
using LorsaRa.Modelling.WPF.Scene;
using System.Drawing;
using LorsaRa.Math;
using LorsaRa.Modelling.Utility;




namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Default SceneViewer.
    /// Adds a SharpDXControl render window with a perspective camera
    /// </summary>
    public class DefaultSceneViewer : WPF.Scene.D3.SceneViewer
    {
        /// <summary>
        /// Set once by the constructor and read only in OnUnLoaded.
        /// </summary>
        private bool _disposeOnUnload;

        public DefaultSceneViewer(bool disposeOnUnload): 
            base(new LorsaRa.Modelling.Scene.D3.SceneManager(), new LorsaRa.Modelling.Scene.D2.SceneManager())
        {
            _disposeOnUnload = disposeOnUnload;
            // Hooking both events here means window creation waits until the control is loaded,
            // and disposal is decided when it is unloaded.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnLoaded;

        }

        /// <summary>
        /// Every viewer list of both modes is cleared before it is refilled, so calling this again
        /// rebuilds the same set instead of appending duplicates. Viewers appear in each list in
        /// the order of the Add calls below.
        /// </summary>
        public static void InitDefaultViewers(
            ISceneViewMode<Vector3> viewMode,
            ISceneViewMode<Vector2> viewMode2D)
        {
            #region Geometry Viewers
            viewMode.GeometryViewers.Clear();
            viewMode.GeometryViewers.Add(
                new FilledGeometryViewer());
            // This viewer and the simple wire viewer below use opposite results of
            // Helper.IsThickWire with the same threshold of 1. A wire view that one accepts is
            // therefore rejected by the other.
            viewMode.GeometryViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers.WireGeometryViewer()
                {
                    IsSuitable = (ISceneNodeView<Vector3> obj) =>
                    {
                        return
                            Helper.IsThickWire(obj, 1d);
                    }
                });
            viewMode.GeometryViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers.SimpleWireGeometryViewer()
                {
                    IsSuitable = (ISceneNodeView<Vector3> obj) =>
                    {
                        return
                            !Helper.IsThickWire(obj, 1d);
                    }
                });
            viewMode.GeometryViewers.Add(
                new TextSpriteViewer<Vector3>());
            // The 2D mode mirrors the 3D setup, using the D2 viewer types where they differ.
            viewMode2D.GeometryViewers.Clear();
            viewMode2D.GeometryViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.FilledGeometryViewer());
            viewMode2D.GeometryViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.WireGeometryViewer()
                {
                    IsSuitable = (ISceneNodeView<Vector2> obj) =>
                    {
                        return
                            Helper.IsThickWire(obj, 1d);
                    }
                });
            viewMode2D.GeometryViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.SimpleWireGeometryViewer()
                {
                    IsSuitable = (ISceneNodeView<Vector2> obj) =>
                    {
                        return
                            !Helper.IsThickWire(obj, 1d);
                    }
                });
            viewMode2D.GeometryViewers.Add(
                new TextSpriteViewer<Vector2>());
            #endregion
            #region Brush Viewers
            viewMode.BrushViewers.Clear();
            viewMode.BrushViewers.Add(
                new TextureBrushViewer<Vector3>());
            viewMode.BrushViewers.Add(
                new ResourceBrushViewer<Vector3>());
            viewMode.BrushViewers.Add(new ColorBrushViewer());
            viewMode.BrushViewers.Add(new ColorStrokeViewer());
            viewMode.BrushViewers.Add(new ColorSimpleStrokeViewer());
            viewMode.BrushViewers.Add(new TextSpriteBrushViewer<Vector3>());

            viewMode2D.BrushViewers.Clear();
            viewMode2D.BrushViewers.Add(new TextureBrushViewer<Vector2>());
            viewMode2D.BrushViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.ColorBrushViewer());
            viewMode2D.BrushViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.ColorStrokeViewer());
            viewMode2D.BrushViewers.Add(
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.ColorSimpleStrokeViewer());
            viewMode2D.BrushViewers.Add(
                new ResourceBrushViewer<Vector2>());
            #endregion
            #region Node Viewers
            // These viewers are kept in locals so that the fallback predicate below can ask them
            // about compatibility.
            GeometryNodeViewer<Vector3> geometryNodesViewer =
                new GeometryNodeViewer<Vector3>();
            TextNodeViewer<Vector3> textNodeViewer =
                new TextNodeViewer<Vector3>();
            GroupNodeViewer<Vector3> groupNodeViewer =
                new GroupNodeViewer<Vector3>();
            viewMode.NodeViewers.Clear();
            viewMode.NodeViewers.Add(geometryNodesViewer);
            viewMode.NodeViewers.Add(textNodeViewer);
            viewMode.NodeViewers.Add(groupNodeViewer);
            // The generic viewer is suitable only for a node that none of the three specific
            // viewers is compatible with. An unrecognised node still gets a viewer, without
            // overlapping the specific ones.
            viewMode.NodeViewers.Add(new LorsaRa.Modelling.Scene.Viewers.SceneNodeViewer<Vector3>()
            {
                IsSuitable = (ISceneNode<Vector3> obj) =>
                {
                    return
                        !geometryNodesViewer.IsCompatible(obj)
                        && !textNodeViewer.IsCompatible(obj)
                        && !groupNodeViewer.IsCompatible(obj);
                }
            });
            GeometryNodeViewer<Vector2> geometryNodesViewer2D =
                new GeometryNodeViewer<Vector2>();
            TextNodeViewer<Vector2> textNodeViewer2D =
                new TextNodeViewer<Vector2>();
            GroupNodeViewer<Vector2> groupNodeViewer2D =
                new GroupNodeViewer<Vector2>();
            viewMode2D.NodeViewers.Clear();
            viewMode2D.NodeViewers.Add(geometryNodesViewer2D);
            viewMode2D.NodeViewers.Add(textNodeViewer2D);
            viewMode2D.NodeViewers.Add(groupNodeViewer2D);
            viewMode2D.NodeViewers.Add(new LorsaRa.Modelling.Scene.Viewers.SceneNodeViewer<Vector2>()
            {
                IsSuitable = (ISceneNode<Vector2> obj) =>
                {
                    return
                        !geometryNodesViewer2D.IsCompatible(obj)
                        && !textNodeViewer2D.IsCompatible(obj)
                        && !groupNodeViewer2D.IsCompatible(obj);
                }
            });
            #endregion
        }

        /// <summary>
        /// The early return keeps a second window from being added, even if this is reached while a
        /// window already exists.
        /// </summary>
        protected void AddRenderWindow()
        {
            if (this.CurrentRenderWindow != null)
                return;
            RenderWindow<Vector3> renderWindow = CreateRenderWindow();
            base.AddRenderWindow(renderWindow);
        }

        /// <summary>
        /// Virtual so that a subclass can supply a different control, cameras or viewers. The new
        /// viewers take the current SceneViewMode and SceneViewMode2D, so InitDefaultViewers should
        /// fill those before this runs if defaults are wanted.
        /// </summary>
        protected virtual RenderWindow<Vector3> CreateRenderWindow()
        {
            SharpDXControl d3DControl =
                new SharpDXControl() { BackgroundColor = Colors.White};

            SceneViewer sceneViewer =
                new SceneViewer(SceneViewMode);
            Sharpdx.Scene.D2.Viewers.SceneViewer sceneViewer2D =
                new LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer(SceneViewMode2D);
            // The camera sits at (0,0,38), looks along -Z and has +Y as up. A model centred at the
            // origin therefore starts 38 units straight ahead.
            sceneViewer.Camera =
                new PerspectiveCameraNode(
                    new Vector3(0, 0, 38),
                    new Vector3(0, 0, -1),
                    new Vector3(0, 1, 0),
                    45, .125, 1000);
            sceneViewer2D.Camera =
                new CameraNode(0.5);

            RenderWindow<Vector3> renderWindow =
                new RenderWindow<Vector3>(d3DControl, sceneViewer, sceneViewer2D);
            return renderWindow;
        }

        /// <summary>
        /// Without the flag the viewer survives unloading, and on the next Loaded event OnLoaded
        /// finds the current window and adds none.
        /// </summary>
        protected virtual void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            if (_disposeOnUnload)
                Dispose();
        }
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (CurrentRenderWindow == null)
                AddRenderWindow();
        }
    }
}
