/*
 * Tests the 3D Snapper by moving the cursor through CursorPositionOnViewportWithoutSnap and
 * reading back the world position and the snapped viewport position the host derives from it.
 * Every scene test starts from InitData, which fills the snapper, camera, host and scene manager.
 * From the expected numbers, 120 viewport pixels make one world unit, viewport (600, 400) is the
 * world origin, viewport X follows world X and viewport Y follows world Z. The tests turn
 * different snap sources on and off (working-plane grid, scene geometry, an ignored node) and
 * check that the hovered line is highlighted alongside.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    [TestClass]
    public partial class SnapperTests : TestBase
    {
        [TestMethod]
        public void Initialization()
        {
            // A freshly constructed Snapper needs no scene, so this only pins its default
            // settings.
            Snapper snapper = new Snapper();
            Assert.IsFalse(snapper.ProjectOnWorkingPlane);
            Assert.IsFalse(snapper.HitTestOnlyIncomingNormal);
            Assert.IsFalse(snapper.OneAxisConstraint);
            Assert.AreEqual(0, snapper.MinDepthDifference);
            // Only the value -1 is pinned here; the test draws nothing from it.
            Assert.AreEqual(-1, snapper.MaxDistanceFromWorkingPlane);
            Assert.AreEqual(10, snapper.MaxCursorPositionInWorldDistance);
            Assert.IsTrue(snapper.TestSnapPointVisibility);
        }

        [TestMethod]
        public void SnapperD3()
        {
            Snapper snapper;
            OrthographicCameraNode camera;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            // renderWindow comes from the host so later steps can map world points to viewport
            // pixels with its WorldToViewport transform.
            InitData(out snapper, out camera, out sceneViewerHost, out sceneManager);
            RenderWindow<Vector3> renderWindow = sceneViewerHost.CurrentRenderWindow;

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(600, 400);
            Helper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // A 2 px move is about 2 / 120 ≈ 0.0167 world units, which rounds back to the grid
            // line z = 0, so the snapped viewport Y stays 400.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(600, 402);
            Helper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(600, 402), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // 6 px is exactly 0.05, half of a 0.1 grid step, and the expected result still stays
            // on z = 0, so the tie does not round upward.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(600, 406);
            Helper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(600, 406), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // At 7 px (≈ 0.058) the snap moves to z = 0.1, and the snapped viewport Y becomes 400
            // + 0.1 * 120 = 412 while the raw position keeps 407.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(600, 407);
            Helper.AssertAreEqual(new Vector3(0, 0, 0.1), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(600, 412), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(600, 407), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // 600 px right of the centre is 600 / 120 = 5 world units, already on the grid, so
            // snapping changes nothing.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(1200, 400);
            Helper.AssertAreEqual(new Vector3(5, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(1200, 400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(1200, 400), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
            // Top-left corner: x = -600 / 120 = -5 exactly, while z = -400 / 120 ≈ -3.333 snaps to
            // -3.3, which maps back to viewport Y = 400 - 3.3 * 120 = 4.
            Helper.AssertAreEqual(new Vector3(-5, 0, -3.3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(0, 4), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(0, 0), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // Adding the line to the new scene should register it in SnapData at once, before any
            // cursor move.
            sceneManager.Scene = new SceneNode<Vector3>();
            var line = NodeHelper.Node3D(new Line(new Vector3(-2, 0, -3), new Vector3(3, 0, 2)));
            sceneManager.Scene.Children.Add(line);
            Assert.IsTrue(sceneManager.SnapData.ContainsKey(line));

            // Point on line
            Vector3 p = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-2, 0, -3));
            // p is the endpoint (-2, 0, -3) in pixels: x = 600 - 2 * 120 = 360 and y = 400 - 3 *
            // 120 = 40.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2);
            Helper.AssertAreEqual(new Vector3(-2, 0, -3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // Orthogonal projection
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1 + 5, p.X2);
            // Even 5 px to the side, the cursor is pulled onto the endpoint in both world and
            // snapped viewport coordinates, while the raw position keeps 365.
            Helper.AssertAreEqual(new Vector3(-2, 0, -3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(365, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2 - 2);
            // A 2 px move upward snaps back to the same endpoint.
            Helper.AssertAreEqual(new Vector3(-2, 0, -3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(360, 38), sceneViewerHost.CursorPositionOnViewportWithoutSnap);

            // The line stays highlighted while the cursor is snapped to it, and moving to the far
            // corner clears the highlight.
            Assert.IsTrue(sceneManager.HighlightedNodes.Contains(line));
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));
        }

        [TestMethod]
        public void IgnoredNodes()
        {
            Snapper snapper;
            OrthographicCameraNode camera;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            InitData(out snapper, out camera, out sceneViewerHost, out sceneManager);
            RenderWindow<Vector3> renderWindow = sceneViewerHost.CurrentRenderWindow;

            // Same line as in SnapperD3, but with grid snapping off and the line on the ignore
            // list, nothing should pull the cursor, so world positions follow the plain pixel
            // mapping.
            sceneManager.Scene = new SceneNode<Vector3>();
            var line = NodeHelper.Node3D(new Line(new Vector3(-2, 0, -3), new Vector3(3, 0, 2)));
            sceneManager.Scene.Children.Add(line);
            Assert.IsTrue(sceneManager.SnapData.ContainsKey(line));
            snapper.Settings.SnapToWorkingPlane = false;
            snapper.Settings.IgnoredNodes.Add(line);

            // Point on line
            Vector3 p = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-2, 0, -3));
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2);
            // The cursor sits exactly on the endpoint, so the world point matches even without
            // snapping, and the ignored line is still not highlighted.
            Helper.AssertAreEqual(new Vector3(-2, 0, -3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            // Orthogonal projection
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1 + 5, p.X2);
            // -2 + 5 / 120 = -1.958333…, with z unchanged, and the snapped viewport position
            // equals the raw one.
            Helper.AssertAreEqual(new Vector3(-1.95833333333333, 0, -3), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(365, 40), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(365, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2 - 2);
            // -3 - 2 / 120 = -3.016666…, again with no pull toward the endpoint.
            Helper.AssertAreEqual(new Vector3(-2, 0, -3.0166666666666666), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(360, 38), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(360, 38), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            // The ignored line is not highlighted at any of the positions tried.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));
        }

        [TestMethod]
        public void DontSnapToSceneNodes()
        {
            Snapper snapper;
            OrthographicCameraNode camera;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            InitData(out snapper, out camera, out sceneViewerHost, out sceneManager);
            RenderWindow<Vector3> renderWindow = sceneViewerHost.CurrentRenderWindow;

            // Grid and scene-node snapping are both off, yet the line is still hit tested: it gets
            // highlighted even though the cursor is not pulled onto it.
            sceneManager.Scene = new SceneNode<Vector3>();
            var line = NodeHelper.Node3D(new Line(new Vector3(-1, 0, 0), new Vector3(1, 0, 0)));
            sceneManager.Scene.Children.Add(line);
            Assert.IsTrue(sceneManager.SnapData.ContainsKey(line));
            snapper.Settings.SnapToWorkingPlane = false;
            snapper.Settings.SnapToSceneNodes = false;

            // Point on line
            Vector3 p = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-1, 0, 0));
            // (-1, 0, 0) maps to x = 600 - 120 = 480 and y = 400.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2);
            Helper.AssertAreEqual(new Vector3(-1, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(480, 400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(480, 400), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsTrue(sceneManager.HighlightedNodes.Contains(line));

            // Orthogonal projection
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1 + 5, p.X2);
            // -1 + 5 / 120 = -0.958333…, so the cursor stays at 485 because scene snapping is off,
            // while the line remains highlighted.
            Helper.AssertAreEqual(new Vector3(-0.958333333333333, 0, 0), sceneViewerHost.CursorPositionInWorld);
            Helper.AssertAreEqual(new Vector2(485,400), sceneViewerHost.CursorPositionOnViewport);
            Helper.AssertAreEqual(new Vector2(485, 400), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsTrue(sceneManager.HighlightedNodes.Contains(line));

            // At the far corner the line is no longer under the cursor, so its highlight is
            // cleared.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));
        }
    }
}
