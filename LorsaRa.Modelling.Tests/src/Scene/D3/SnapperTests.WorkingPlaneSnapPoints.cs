/*
 * Tests that the 3D snapper builds a working plane from flat geometry under the cursor and snaps
 * to that plane's grid. Each test sets up a 3D viewer with an orthographic camera looking down the
 * negative Y axis, subscribes an enabled snapper to the viewer host, adds a rectangle node and
 * moves the cursor. The assertions then read the highlighted nodes, the cursor's world position
 * and the root's child count.
 */
using System;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.WorkingPlane;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3 {
    public partial class SnapperTests : TestBase {
        #region Working Plane Snap Points
        /// <summary>
        /// The rectangle lies flat at height 0.5 with its left-bottom corner at x 0.123. The
        /// expected positions show that the working plane grid is anchored at that corner, not at
        /// the world origin.
        /// </summary>
        [TestMethod]
        public void SnappingToWorkingPlaneGeneratedFromPlanarGeometry() {
            SceneManager sceneManager;
            SceneViewerHost sceneViewerHost;
            RenderWindow<Vector3> renderWindow;
            Helper.InitSceneViewer3D(out sceneManager, out sceneViewerHost, out renderWindow);
            sceneManager.Scene = new SceneNode<Vector3>();
            // Camera at (0, 10, 0) looking along negative Y with negative Z as up, so world X runs
            // across the screen and a plane with a +Y normal faces the camera.
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
            renderWindow.SceneViewer2D.Camera =  new CameraNode(10.0);
            Snapper snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
			// A left-bottom origin puts the 6 by 6 rectangle's corner at the node origin, so after
			// the translation that corner sits at (0.123, 0.5, 0).
			Modelling.Scene.Nodes.D3.GeometryNode<Rectangle> rectangleNode = new Rectangle(new Size2(6)) { OriginLocation = OriginLocation.LeftBottom }
				.Node3D<Rectangle>();
			// Maps E3 onto E2, so the rectangle faces the camera above.
			rectangleNode.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));
			rectangleNode.Transform(MatrixD3.Translation(0.123, 0.5, 0));
			sceneManager.Scene.Children.Add(rectangleNode);
            // Set snap step to smaller to not conflict with Node Snapping.
            sceneViewerHost.WorkingPlane.Geometry.SnapPointsStep = 0.5;
            // The cursor at x 0.123 hits the corner, and its position is lifted onto the plane at
            // y 0.5.
            Helper.MoveCursor(sceneViewerHost, new Vector3(0.123, 0, 0));
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rectangleNode, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.123, 0.5, 0), sceneViewerHost.CursorPositionInWorld, 0.0001);

            // 0.633 is 0.01 past the grid point 0.123 + 0.5 = 0.623, so x snaps back to 0.623.
            Helper.MoveCursor(sceneViewerHost, new Vector3(0.633, 0, 0));
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rectangleNode, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.623, 0.5, 0), sceneViewerHost.CursorPositionInWorld, 0.0001);
            Assert.IsNotNull(snapper.SnapNode);

            // 0.383 lies 0.26 from 0.123 and 0.24 from 0.623, away from both grid points. Its x is
            // kept and only y moves onto the plane, while a snap node is still present.
            Helper.MoveCursor(sceneViewerHost, new Vector3(0.383, 0, 0));
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rectangleNode, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.383, 0.5, 0), sceneViewerHost.CursorPositionInWorld, 0.0001);
            Assert.IsNotNull(snapper.SnapNode);

            // Returning to 0.633 after the in-between move checks that the grid snap still
            // applies.
            Helper.MoveCursor(sceneViewerHost, new Vector3(0.633, 0, 0));
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rectangleNode, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.623, 0.5, 0), sceneViewerHost.CursorPositionInWorld, 0.0001);
            Assert.IsNotNull(snapper.SnapNode);
        }

        [TestMethod]
        public void Snapping_WorkingPlaneSnapPointsAreNotEnabled_WorkingPlaneWillNotBeGenerated() {
            SceneManager sceneManager;
            SceneViewerHost sceneViewerHost;
            RenderWindow<Vector3> renderWindow;
            Helper.InitSceneViewer3D(out sceneManager, out sceneViewerHost, out renderWindow);
            sceneManager.Scene = new SceneNode<Vector3>();
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
            renderWindow.SceneViewer2D.Camera =  new CameraNode(10.0);
            Snapper snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            // Clears only the two working plane flags and keeps every other snap type, so the
            // rectangle is still hit but no plane may be built.
            snapper.EnabledSnapTypes = ~(SnapPointType.WorkingPlane | SnapPointType.WorkingPlaneEdge);
            var rectangleNode =
				new Rectangle(new Size2(1)).Node3D<Rectangle>();
			rectangleNode.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));
			rectangleNode.Transform(MatrixD3.Translation(0, 1, 0));
			sceneManager.Scene.Children.Add(rectangleNode);
            
            // Taken before the cursor move, because any snap node left under the root would raise
            // this count.
            var rootNodeCount = sceneViewerHost.SceneManager.Root.Children.Count;

            Helper.MoveCursor(sceneViewerHost, rectangleNode.GlobalBoundingBox.Position);
            Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rootNodeCount, sceneViewerHost.SceneManager.Root.Children.Count);   // Needs to remove snap nodes
        }

        [TestMethod]
        public void Snapping_PlanarGeometryIsFacingAwayFromCameraAndHitTestOnlyIncomingNormalIsTrue_WorkingPlaneWillNotBeGenerated() {
            SceneManager sceneManager;
            SceneViewerHost sceneViewerHost;
            RenderWindow<Vector3> renderWindow;
            Helper.InitSceneViewer3D(out sceneManager, out sceneViewerHost, out renderWindow);
            sceneManager.Scene = new SceneNode<Vector3>();
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
            renderWindow.SceneViewer2D.Camera =  new CameraNode(10.0);
            Snapper snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            // With this set, geometry whose normal points away from the view is skipped during hit
            // testing.
            snapper.HitTestOnlyIncomingNormal = true;

            var rectangleNode =
				new Rectangle(new Size2(1)).Node3D<Rectangle>();
			// Mapping E3 onto negative E2 leaves the rectangle facing down, away from the camera.
			rectangleNode.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated));
			sceneManager.Scene.Children.Add(rectangleNode);

            var rootNodeCount = sceneViewerHost.SceneManager.Root.Children.Count;

            Helper.MoveCursor(sceneViewerHost, rectangleNode.GlobalBoundingBox.Position);
            // No highlight shows that the back-facing rectangle was skipped, and the unchanged
            // root count shows that no working plane node was left behind.
            Assert.AreEqual(0, sceneViewerHost.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(rootNodeCount, sceneViewerHost.SceneManager.Root.Children.Count);   // Needs to remove snap nodes
        }
        #endregion
    }
}
