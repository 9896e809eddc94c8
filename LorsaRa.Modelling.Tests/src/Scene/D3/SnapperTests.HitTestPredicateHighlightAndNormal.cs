/*
 * Tests for the 3D Snapper. Each test builds a scene viewer whose orthographic camera sits above
 * the origin and looks down the negative Y axis, subscribes and enables a Snapper, then moves the
 * cursor and checks the highlighted nodes, snapped world position, surface normal and SnapNode.
 * Cursor moves go through Helper.MoveCursor with a world point or set
 * CursorPositionOnViewportWithoutSnap directly, and each assert right after a move expects the
 * highlight and position already updated. The settings passed to the Snapper stay reachable
 * through snapper.Settings, so HitTestPredicate can be swapped between moves.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    public partial class SnapperTests : TestBase
    {
        /// <summary>
        /// Checks that HitTestPredicate decides which nodes can be hit: a rejected node is skipped
        /// so the next node along the view ray is hit, and when every node is rejected nothing is
        /// highlighted.
        /// </summary>
        [TestMethod]
        public void HitTestPredicate()
        {
            // Create the scene viewer
            Helper.InitSceneViewer3D(out LorsaRa.Modelling.Scene.D3.SceneManager sceneManager, out LorsaRa.Modelling.Scene.D3.SceneViewerHost sceneViewerHost, out LorsaRa.Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // Setup scene
            sceneManager.Scene = new SceneNode<Vector3>();
            // The camera sits at y 10 and looks along negative Y, so of two nodes stacked in Y the
            // one with the larger y is in front.
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, .125, 1000);
            renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10);

            // Create snapper and set-up double dispatch
            LorsaRa.Modelling.Scene.D3.Snapper snapper = new LorsaRa.Modelling.Scene.D3.Snapper(new LorsaRa.Modelling.Scene.D3.SnapperSettings());
            // Subscribing is what lets cursor moves on sceneViewerHost reach the snapper; together
            // with IsEnabled, every assert below depends on it.
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;

            // Setup scene
            var cuboidNode1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(0.25, 0.25, 0.25), null);
            var cuboidNode2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(0.25, 0.25, 0.25), null);
            // Lifts the second cuboid by 1 in Y, directly in front of the first as seen by the
            // camera, so a cursor placed over the first hits the second.
            cuboidNode2.Transform(MatrixD3.Translation(0, 1, 0));
            sceneManager.Scene.Children.Add(cuboidNode1);
            sceneManager.Scene.Children.Add(cuboidNode2);

            // Fit scene
            renderWindow.SceneViewer.Camera.Zoom(sceneManager.Scene.BoundingBox, new Vector3(1), SizeModes3D.Contain, renderWindow.Host.AspectRatio);

            // Apply hint to top left node
            Helper.MoveCursor(sceneViewerHost, cuboidNode1.GlobalBoundingBox.Position);
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(cuboidNode2, sceneManager.HighlightedNodes[0]);
            // The cursor lands on the top face of cuboidNode2, where the translation of 1 plus
            // half the 0.25 height gives y 1.125.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 1.125, 0), sceneViewerHost.CursorPositionInWorld, 1e-4);

            // Change predicate and retest
            snapper.Settings.HitTestPredicate = (n) => n != cuboidNode2;
            // With cuboidNode2 rejected, the ray reaches cuboidNode1, whose top face is at y
            // 0.125; the 1e-3 x offset shows up unchanged in the expected world x.
            Helper.MoveCursor(sceneViewerHost, cuboidNode1.GlobalBoundingBox.Position + new Vector3(1e-3, 0, 0));
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(cuboidNode1, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1e-3, .125, 0), sceneViewerHost.CursorPositionInWorld, 1e-4);

            // Change predicate and retest
            snapper.Settings.HitTestPredicate = (n) => false;
            // A predicate that rejects everything leaves no hit, so no node is highlighted.
            Helper.MoveCursor(sceneViewerHost, cuboidNode1.GlobalBoundingBox.Position);
            Assert.AreEqual(0, sceneManager.HighlightedNodes.Count);
            // With no hit, the world position falls on y 0, as the empty-space case in
            // SnappingWillSetNormal also expects.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld, 1e-4);
        }

        /// <summary>
        /// Snapping will set the 'highlightedNode'.
        /// </summary>
        [TestMethod]
        public void SnappingWillSetHighlightedNode()
        {
            // Create the scene viewer
            Helper.InitSceneViewer3D(out LorsaRa.Modelling.Scene.D3.SceneManager sceneManager, out LorsaRa.Modelling.Scene.D3.SceneViewerHost sceneViewerHost, out LorsaRa.Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // Setup scene
            sceneManager.Scene = new SceneNode<Vector3>();
            // Unlike HitTestPredicate, this test never zooms to the scene, so the viewport mapping
            // comes from the camera constructor alone.
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, .125, 1000);
            renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10);

            // Create snapper and set-up double dispatch
            LorsaRa.Modelling.Scene.D3.Snapper snapper = new LorsaRa.Modelling.Scene.D3.Snapper(new LorsaRa.Modelling.Scene.D3.SnapperSettings());
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;

            // Setup scene
            var cuboid = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(10, .25, 10), null);
            // The flat cuboid has its top at y .125 and lies under the small node, which is lifted
            // to y 1 below.
            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(.25, .25, .25), null);
            node.Transform(MatrixD3.Translation(0, 1, 0));
            sceneManager.Scene.Children.Add(cuboid);
            sceneManager.Scene.Children.Add(node);

            // Projects the small node's max corner (.125, 1.125, .125) into viewport coordinates,
            // so the cursor can be offset from it by multiples of the snap tolerance, which is
            // added in viewport units.
            Vector3 p = sceneViewerHost.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(node.GlobalBoundingBox.MaxCorner);
            // Two tolerances to the right is outside snap range, so the cursor only hits the flat
            // cuboid: y .125 on its top face and x .2917, about .1667 past the corner's .125.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p[0] + snapper.SnapParameters.Tolerance * 2, p[1]);
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(cuboid, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(.2917, .125, .125), sceneViewerHost.CursorPositionInWorld, 1e-4);
            // A plain surface hit highlights a node without setting SnapNode.
            Assert.IsNull(snapper.SnapNode);

            // Half a tolerance from the projected corner is within range, so the cursor snaps
            // exactly to the corner and SnapNode is set.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p[0] + snapper.SnapParameters.Tolerance / 2, p[1]);
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(node, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(.125, 1.125, .125), sceneViewerHost.CursorPositionInWorld, 1e-4);
            Assert.IsNotNull(snapper.SnapNode);
        }

        /// <summary>
        /// Snapping will set the 'snapNormal'.
        /// </summary>
        [TestMethod]
        public void SnappingWillSetNormal()
        {
            // Create the scene viewer
            Helper.InitSceneViewer3D(out LorsaRa.Modelling.Scene.D3.SceneManager sceneManager, out LorsaRa.Modelling.Scene.D3.SceneViewerHost sceneViewerHost, out LorsaRa.Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // Setup scene
            sceneManager.Scene = new SceneNode<Vector3>();
            renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, .125, 1000);
            renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10);

            // Create snapper and set-up double dispatch
            LorsaRa.Modelling.Scene.D3.Snapper snapper = new LorsaRa.Modelling.Scene.D3.Snapper(new LorsaRa.Modelling.Scene.D3.SnapperSettings());
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;

            // Setup scene
            var cuboid = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(10, .25, 10), null);
            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(.25, .25, .25), null);
            node.Transform(MatrixD3.Translation(0, 1, 0));
            // Translating and then rotating by 45 degrees about Z moves the node's center from (0,
            // 1, 0) to (-.7071, .7071, 0), so an edge, not a face, points toward the camera.
            node.Transform(MatrixD3.Rotation(Vector3.E3, System.Math.PI / 4));
            // The line runs from (3, 1, 3) to (4, 2, 4), well away from the other nodes in X and
            // Z.
            var line = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(3, 1, 3), new Vector3(4, 2, 4)), null);
            sceneManager.Scene.Children.Add(cuboid);
            sceneManager.Scene.Children.Add(node);
            sceneManager.Scene.Children.Add(line);

            // Snap node bottom
            Helper.MoveCursor(sceneViewerHost, node.BoundingBox.Position);
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(node, sceneManager.HighlightedNodes[0]);
            // The hit is on that top edge: the center's y of .7071 plus the half-diagonal .125·√2
            // ≈ .1768 gives about .8838.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-.7071, .8838, 0), sceneViewerHost.CursorPositionInWorld, 1e-4);
            // The normal is that of one of the two faces meeting at the edge, tilted 45 degrees.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(System.Math.Sqrt(2) / 2, System.Math.Sqrt(2) / 2, 0), sceneViewerHost.CursorPositionNormal, 1e-4);
            Assert.IsNull(snapper.SnapNode);

            // Snap curve origo
            Helper.MoveCursor(sceneViewerHost, new Vector3(3, 1, 3));
            // A cursor on the line's start point snaps to it exactly, highlights the line and sets
            // SnapNode, with normal (0, 1, 0).
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.AreEqual(line, sceneManager.HighlightedNodes[0]);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(3, 1, 3), sceneViewerHost.CursorPositionInWorld, 1e-4);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 1, 0), sceneViewerHost.CursorPositionNormal, 1e-4);
            Assert.IsNotNull(snapper.SnapNode);

            // Move away from everything
            Helper.MoveCursor(sceneViewerHost, new Vector3(20, 1, 20));
            // Far from all nodes nothing is highlighted, and the position drops to y 0 with normal
            // (0, 1, 0).
            Assert.AreEqual(0, sceneManager.HighlightedNodes.Count);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(20, 0, 20), sceneViewerHost.CursorPositionInWorld, 1e-4);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 1, 0), sceneViewerHost.CursorPositionNormal, 1e-4);
            // SnapNode is expected to keep its value from the line snap even though nothing is
            // highlighted now.
            Assert.IsNotNull(snapper.SnapNode);
        }
    }
}
