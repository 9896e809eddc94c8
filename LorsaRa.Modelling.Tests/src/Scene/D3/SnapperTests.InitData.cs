/*
 * Builds the shared fixture for the snapper tests. It creates a Snapper with default settings, a
 * 3D and a 2D Direct3D9 scene viewer, and a 3D scene manager, then joins them through a viewer
 * host and one render window.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    public partial class SnapperTests : TestBase
    {
        /// <summary>
        /// All four out values come from one freshly built set of objects. A test gets a snapper
        /// that is already subscribed to the returned host and enabled, and the camera is the same
        /// one the 3D viewer uses.
        /// </summary>
        private static void InitData(out Modelling.Scene.D3.Snapper snapper, out OrthographicCameraNode camera,
            out SceneViewerHost sceneViewerControl, out SceneManager<Vector3> sceneManager)
        {
            snapper = new Modelling.Scene.D3.Snapper(new SnapperSettings());

            // The 3D and 2D viewers each need their own mesh parameters and view mode, because
            // each is generic over its own vector type. Both use a black surface brush and the
            // same mesher arguments.
            var surfaceMeshParameters = new SurfaceMeshParameters<Vector3>(
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher(1),
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher(1, false),
                100);

            var sceneViewMode3D = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(new ColorBrush(Common.Colors.Colors.Black), surfaceMeshParameters),
                new TextMaterial<Vector3>());

            var surfaceMeshParameters2 = new SurfaceMeshParameters<Vector2>(
                new LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricCurveMesher(1),
                new LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricSurfaceMesher(1, false),
                100);

            var sceneViewMode2D = new SceneViewMode<Vector2>(
                new SurfaceMaterial<Vector2>(new ColorBrush(Common.Colors.Colors.Black), surfaceMeshParameters2),
                new TextMaterial<Vector2>());

            var sceneViewer = new Modelling.Sharpdx.Direct3D9.Viewers.D3.SceneViewer(sceneViewMode3D);
            var sceneViewer2 = new Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer(sceneViewMode2D);

            // The orthographic camera is handed back as an out value so tests can read or move the
            // camera the 3D viewer renders with.
            camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1000);

            sceneViewer.Camera = camera;
            sceneViewer2.Camera = new Modelling.Scene.Nodes.D2.CameraNode(10);

            sceneManager = new Modelling.Scene.D3.SceneManager();
            sceneViewerControl = new SceneViewerHost(sceneManager);

            sceneViewerControl.WorkingPlane.IsEnabled = true;
            sceneViewerControl.WorkingPlane.IsVisible = true;

            // Wraps both viewers in a unit-test view host sized 1200 by 800.
            var renderWindow = new RenderWindow<Vector3>(
                new UnitTestSceneViewHost(new Size2(1200, 800)),
                sceneViewer, sceneViewer2);

            sceneViewerControl.AddRenderWindow(renderWindow);

            // Subscribing comes after the render window is added and the working plane is switched
            // on. The snapper is therefore attached to a fully configured host before it is
            // enabled.
            snapper.Subscribe(sceneViewerControl);
            snapper.IsEnabled = true;
        }
    }
}
