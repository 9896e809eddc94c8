/*
 * A WPF 2D scene viewer that builds its SharpDX render window on first load and can dispose itself
 * when unloaded. The constructor hooks the Loaded and Unloaded events. OnLoaded reaches
 * CreateRenderWindow through AddRenderWindow, which skips the work when a window already exists.
 * The static InitDefaultViewers is separate from that path: it resets a view mode's geometry,
 * brush and node viewer lists to a fixed default set.
 */
using System.Windows;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.WPF.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Common.Colors;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class DefaultSceneViewer : LorsaRa.Modelling.WPF.Scene.D2.SceneViewer
    {
        private bool _disposeOnUnload;

        /// <summary>
        /// The base class gets two separate new SceneManager instances. Passing true makes the
        /// viewer call Dispose when its Unloaded event fires.
        /// </summary>
        public DefaultSceneViewer(bool disposeOnUnload)
            : base(new SceneManager(), new SceneManager())
        {
            _disposeOnUnload = disposeOnUnload;
            Loaded += OnLoaded;
            Unloaded += OnUnLoaded;
        }

        /// <summary>
        /// Read by OnUnLoaded when the event fires, so changing it after construction still takes
        /// effect.
        /// </summary>
        public bool DisposeOnUnload { get { return _disposeOnUnload; } set { _disposeOnUnload = value; } }

        /// <summary>
        /// Each list is cleared before filling, so calling this twice on one view mode leaves no
        /// duplicates.
        /// </summary>
        public static void InitDefaultViewers(ISceneViewMode<Vector2> viewMode)
        {
            viewMode.GeometryViewers.Clear();
            viewMode.GeometryViewers.Add(new FilledGeometryViewer());
            // The two wire viewers have opposite IsSuitable predicates using the same 1.0
            // threshold, so any object matches exactly one of them.
            viewMode.GeometryViewers.Add(
                new WireGeometryViewer {IsSuitable = obj => Helper.IsThickWire(obj, 1.0)});
            viewMode.GeometryViewers.Add(
                new SimpleWireGeometryViewer {IsSuitable = obj => !Helper.IsThickWire(obj, 1.0)});

            viewMode.BrushViewers.Clear();
            viewMode.BrushViewers.Add(new TextureBrushViewer<Vector2>());
            viewMode.BrushViewers.Add(new ColorBrushViewer());
            viewMode.BrushViewers.Add(new ResourceBrushViewer<Vector2>());

            GeometryNodeViewer<Vector2> geometryNodeViewer2D = new GeometryNodeViewer<Vector2>();
            TextNodeViewer<Vector2> textNodeViewer2D = new TextNodeViewer<Vector2>();

            viewMode.NodeViewers.Clear();
            viewMode.NodeViewers.Add(geometryNodeViewer2D);
            viewMode.NodeViewers.Add(textNodeViewer2D);
            viewMode.NodeViewers.Add(new GroupNodeViewer<Vector2>());
            // The generic scene node viewer acts as a fallback: it is suitable only for objects
            // that neither the geometry nor the text node viewer added above accepts.
            viewMode.NodeViewers.Add(
                new SceneNodeViewer<Vector2>
                {IsSuitable = obj => !geometryNodeViewer2D.IsCompatible(obj) && !textNodeViewer2D.IsCompatible(obj)});
        }

        protected void AddRenderWindow()
        {
            // Guards against creating a second render window when called more than once.
            if (CurrentRenderWindow != null)
            {
                return;
            }

            RenderWindow<Vector2> renderWindow = CreateRenderWindow();
            AddRenderWindow(renderWindow);
        }

        protected virtual RenderWindow<Vector2> CreateRenderWindow()
        {
            // One host control is shared by two scene viewers built on the same SceneViewMode2D,
            // each with its own CameraNode(0.5).
            SharpDXControl sceneViewerHost = new SharpDXControl {BackgroundColor = Colors.White};
            SceneViewer sceneViewer = new SceneViewer(SceneViewMode2D);
            SceneViewer sceneViewer2 = new SceneViewer(SceneViewMode2D);

            sceneViewer.Camera = new CameraNode(0.5);
            sceneViewer2.Camera = new CameraNode(0.5);

            return new RenderWindow<Vector2>(sceneViewerHost, sceneViewer, sceneViewer2);
        }

        protected virtual void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            // With the flag cleared, unloading leaves the viewer and its render window alive, so
            // it can be reloaded.
            if (_disposeOnUnload)
            {
                Dispose();
            }
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // AddRenderWindow repeats this check, so this test only saves a call.
            if (CurrentRenderWindow == null)
            {
                AddRenderWindow();
            }
        }
    }
}
