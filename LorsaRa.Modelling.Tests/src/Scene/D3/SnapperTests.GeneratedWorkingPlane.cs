/*
 * Tests for how a Snapper subscribed to a 3D scene viewer host handles a cursor over a flat
 * rectangle: when it should add a WorkingPlane node to the scene root, and when it should reuse
 * the host's existing one. Each test builds a fresh viewer and a camera looking down from y = 10.
 * It then sets up a Snapper, places a unit rectangle, moves the cursor onto it and checks the
 * highlighted nodes, the root child count and the host's WorkingPlane visibility.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;
using System.Windows;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    public partial class SnapperTests : TestBase
    {
        #region Methods

        [TestMethod]
        public void Snapping_PlanarGeometryIsFacingAwayFromCameraAndHitTestOnlyIncomingNormalIsFalse_WorkingPlaneWillBeGenerated()
        {
            // Each test builds its own manager, host and render window, so no scene state carries
            // over between tests.
            Helper.InitSceneViewer3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            sceneManager.Scene = new SceneNode<Vector3>();
            
            // The orthographic camera sits at (0, 10, 0) and looks along -Y, so the rectangle's
            // facing is measured against -Y.
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 1.0 / 8, 1000);
            renderWindow.SceneViewer2D.Camera = new CameraNode(10);
            
            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            // With HitTestOnlyIncomingNormal false, a surface whose normal points away from the
            // camera can still be hit, which this test depends on.
            snapper.HitTestOnlyIncomingNormal = false;
            
            var planeItem = new Rectangle(new Size2(1), OriginLocation.Center).Node3D(null);
            // The rectangle's normal starts as +Z and this rotation turns it to -Y, the camera's
            // own view direction, so the face points away from the camera.
            planeItem.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated));
            planeItem.Transform(MatrixD3.Translation(1, 2, 3));
            
            sceneManager.Scene.Children.Add(planeItem);
            
            // The baseline is read after the rectangle is added, so only nodes created by snapping
            // change the root count.
            var nodesCount = sceneViewerHost.SceneManager.Root.Children.Count;
            
            //#1
            Helper.MoveCursor(sceneViewerHost, planeItem.GlobalBoundingBox.Position);

            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            // Exactly one new root child means snapping added the generated working plane under
            // the root.
            Assert.AreEqual(nodesCount + 1, sceneViewerHost.SceneManager.Root.Children.Count);
            
            // The as cast gives null if the last root child is not a WorkingPlane, and the next
            // line then fails with a null reference.
            var workingPlane = sceneViewerHost.SceneManager.Root.Children.Last() as WorkingPlane<Vector3>;
            
            // Tag links the generated plane back to the rectangle it was built from.
            Assert.AreEqual(planeItem, workingPlane.Tag);
            
            // The matrix is row-major with the translation in the bottom row. Local X stays
            // (1,0,0), local Y maps to (0,0,1) and local Z maps to (0,-1,0), which matches the
            // rotation of E3 onto -E2 followed by the move to (1, 2, 3).
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD3(1, 0, 0, 0,
                                               0, 0, 1, 0,
                                               0, -1, 0, 0,
                                               1, 2, 3, 1), workingPlane.GlobalTransformation.ToMatrixD3(), tolerance: 1e-4);

            // The plane geometry is the local z = 0 plane, with D = 0 and normal +Z, so its world
            // placement comes only from GlobalTransformation.
            Assert.AreEqual(0, ((workingPlane.Geometry as LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane).D), 1e-4);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 1), (workingPlane.Geometry as LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane).Normal, tolerance: 1e-4);

            // Once a plane has been generated, the host's shared working plane is expected to be
            // hidden.
            Assert.IsFalse(sceneViewerHost.WorkingPlane.IsVisible);
        }

        [TestMethod]
        public void Snapping_CursorMovesOnPlanarGeometryMultipleTimes_SingleWorkingPlaneWillBeGenerated()
        {
            Helper.InitSceneViewer3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            sceneManager.Scene = new SceneNode<Vector3>();

            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 1.0 / 8, 1000);
            renderWindow.SceneViewer2D.Camera = new CameraNode(10);

            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            snapper.HitTestOnlyIncomingNormal = false;

            var planeItem = new Rectangle(new Size2(1), OriginLocation.Center).Node3D(null);
            planeItem.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated));
            planeItem.Transform(MatrixD3.Translation(1, 2, 3));

            sceneManager.Scene.Children.Add(planeItem);

            var nodesCount = sceneViewerHost.SceneManager.Root.Children.Count;

            //#1
            Helper.MoveCursor(sceneViewerHost, planeItem.GlobalBoundingBox.Position);

            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(nodesCount + 1, sceneViewerHost.SceneManager.Root.Children.Count);

            var workingPlane = sceneViewerHost.SceneManager.Root.Children.Last() as WorkingPlane<Vector3>;

            Assert.AreEqual(planeItem, workingPlane.Tag);

            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD3(1, 0, 0, 0,
                                               0, 0, 1, 0,
                                               0, -1, 0, 0,
                                               1, 2, 3, 1), workingPlane.GlobalTransformation.ToMatrixD3(), tolerance: 1e-4);

            Assert.AreEqual(0, ((workingPlane.Geometry as LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane).D), 1e-4);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 1), (workingPlane.Geometry as LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane).Normal, tolerance: 1e-4);

            //#2
            Helper.MoveCursor(sceneViewerHost, planeItem.GlobalBoundingBox.Position + new Vector3(0.1, 0.1, 0.1));
            
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(nodesCount + 1, sceneViewerHost.SceneManager.Root.Children.Count);

            Assert.IsFalse(sceneViewerHost.WorkingPlane.IsVisible);
        }

        [TestMethod]
        public void Snapping_PlanarGeometryLiesOnExistingWorkingPlane_WorkingPlaneWillNotBeGenerated()
        {
            Helper.InitSceneViewer3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            sceneManager.Scene = new SceneNode<Vector3>();

            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 1.0 / 8, 1000);
            renderWindow.SceneViewer2D.Camera = new CameraNode(10);

            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            snapper.HitTestOnlyIncomingNormal = false;

            var planeItem = new Rectangle(new Size2(1), OriginLocation.Center).Node3D(null);
            // Here the normal is turned to +Y and the translation has y = 0, so the rectangle lies
            // in the y = 0 plane, facing the camera.
            planeItem.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));
            planeItem.Transform(MatrixD3.Translation(1, 0, 3));

            sceneManager.Scene.Children.Add(planeItem);

            var nodesCount = sceneViewerHost.SceneManager.Root.Children.Count;

            Helper.MoveCursor(sceneViewerHost, planeItem.GlobalBoundingBox.Position);

            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            // The unchanged root count means no plane was generated, because the rectangle is
            // expected to lie on the host's existing working plane.
            Assert.AreEqual(nodesCount, sceneViewerHost.SceneManager.Root.Children.Count);

            // In this case the host's working plane stays visible, unlike in the tests where a new
            // plane is generated.
            Assert.IsTrue(sceneViewerHost.WorkingPlane.IsVisible);
        }
        #endregion
    }
}
