/*
 * Tests how the 3D snapper moves a simulated mouse cursor to scene geometry. Each test first
 * builds a snapper, an orthographic camera, a viewer host and a scene manager. It then assigns
 * SceneViewerHost.CursorPositionOnViewportWithoutSnap as if the mouse moved. After each move it
 * reads the snapped world position, the snapped viewport position and the highlighted nodes.
 * Snapper settings and node registration must be in place before that assignment, because the
 * results are read right after it.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LinearAlgebraHelper = LorsaRa.Math.LinearAlgebra.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    public partial class SnapperTests : TestBase
    {
        /// <summary>
        /// Checks that a node in the snapper's ignored list is never highlighted and never pulls
        /// the cursor, even when the cursor sits exactly on its end point.
        /// </summary>
        [TestMethod()]
        public void IgnoredRootNodes()
        {

            // Arrange
            Snapper snapper;
            OrthographicCameraNode cameraNode;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            InitData(out snapper, out cameraNode, out sceneViewerHost, out sceneManager);
            var renderWindow = sceneViewerHost.CurrentRenderWindow;
            sceneManager.Scene = new SceneNode<Vector3>();
            // The line runs from (-2, 0, -3) to (3, 0, 2), so it lies in the y = 0 plane.
            var line = new Line(-Vector3.E1 * 2 - Vector3.E3 * 3, Vector3.E1 * 3 + Vector3.E3 * 2).Node3D();
            sceneManager.Root.Children.Add(line);
            // Registering the line as a root snap node is what creates its SnapData entry, which
            // the next assert relies on.
            sceneManager.AddRootSnapNode(line);
            Assert.IsTrue(sceneManager.SnapData.ContainsKey(line));

            // Act
            snapper.Settings.SnapToWorkingPlane = false;
            // Working-plane snapping is turned off on the line before this one, so with the line
            // also ignored nothing can snap the cursor. The expected world points then come
            // straight from the unsnapped viewport position.
            snapper.Settings.IgnoredNodes.Add(line);
            // Projects the line's start point to the viewport, so the first move puts the cursor
            // right on a point the line would otherwise snap to.
            var viewport = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-2, 0, -3));
            // Only X1 and X2 of the projected point are used; its depth component is dropped.
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(viewport.X1, viewport.X2);
            

            // Assert
            LinearAlgebraHelper.AssertAreEqual(new Vector3(-2, 0, -3), sceneViewerHost.CursorPositionInWorld, 1e-12);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewport, 1e-12);
            // Snapped and unsnapped viewport positions are equal, which shows the snap left the
            // cursor where it was.
            LinearAlgebraHelper.AssertAreEqual(new Vector2(360, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap, 1e-12);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            // Act + Assert 2nd try
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(viewport.X1 + 5, viewport.X2);
            // A 5 pixel move to the right changes X by 0.0416666…, i.e. 5/120, so this view maps
            // 120 pixels to one world unit: -2 + 5/120 = -1.958333…
            LinearAlgebraHelper.AssertAreEqual(new Vector3(-1.95833333333333, 0, -3), sceneViewerHost.CursorPositionInWorld, 1e-12);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(365, 40), sceneViewerHost.CursorPositionOnViewport, 1e-12);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(365, 40), sceneViewerHost.CursorPositionOnViewportWithoutSnap, 1e-12);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            // Act + Assert 3rd try
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(viewport.X1, viewport.X2 - 2);
            // Moving 2 pixels up in viewport Y changes world Z by -2/120: -3 - 0.016666… =
            // -3.016666…
            LinearAlgebraHelper.AssertAreEqual(new Vector3(-2, 0, -3.0166666666666666), sceneViewerHost.CursorPositionInWorld, 1e-12);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(360, 38), sceneViewerHost.CursorPositionOnViewport, 1e-12);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(360, 38), sceneViewerHost.CursorPositionOnViewportWithoutSnap, 1e-12);
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));

            // Act + Assert 4th try
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(0, 0);
            // Moves the cursor to the viewport origin, far from the line, to check that it stays
            // unhighlighted there too.
            Assert.IsFalse(sceneManager.HighlightedNodes.Contains(line));
        }

        [TestMethod()]
        public void WithRotatedWorkingPlane()
        {
            // Arrange
            //
            Snapper snapper;
            OrthographicCameraNode cameraNode;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            InitData(out snapper, out cameraNode, out sceneViewerHost, out sceneManager);

            // The working plane is rotated before the camera is placed, so the camera below looks
            // straight at the rotated plane.
            sceneViewerHost.WorkingPlane.Transformation = MatrixD3.RotationFromE2(Vector3.E3); // Assign working plane transformation
            cameraNode.SetView(Vector3.E3Negated, Vector3.E2); // Set the camera so that the working plane is seen in 'bottom' view.
            cameraNode.Transform(MatrixD3.Translation(0, 0, 10)); // Move the camera away so that the working plane is visible.

            // simulate mouse move events on viewport (SceneViewerHost.CursorPositionOnViewportWithoutSnap)
            //
            // Hit test on Working Plane

            // Act at Assert: OnMouseMove
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(600, 400);
            // With this camera, viewport point (600, 400) lands on the world origin on the working
            // plane.
            LinearAlgebraHelper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            // A non-null SnapNode shows that the cursor snapped to something rather than just
            // being projected.
            Assert.IsNotNull(sceneViewerHost.SnapNode);
            // Act and Assert: OnMouseMove
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(602, 402);
            // A 2 pixel move in both directions is pulled back to the origin. The snapped viewport
            // position returns to (600, 400) while the unsnapped one keeps (602, 402).
            LinearAlgebraHelper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(602, 402), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsNotNull(sceneViewerHost.SnapNode);
            // After HitTestOnlyIncomingNormal is enabled, the same position is assigned again. The
            // expected values match the previous step, so in this view the snap to the origin is
            // kept.
            snapper.HitTestOnlyIncomingNormal = true;
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(602, 402);
            LinearAlgebraHelper.AssertAreEqual(new Vector3(0, 0, 0), sceneViewerHost.CursorPositionInWorld);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(600, 400), sceneViewerHost.CursorPositionOnViewport);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(602, 402), sceneViewerHost.CursorPositionOnViewportWithoutSnap);
            Assert.IsNotNull(sceneViewerHost.SnapNode);
        }

        /// <summary>
        /// Two identical lines from the origin to E1 lie under the cursor together. Which one gets
        /// highlighted must therefore depend on the SceneNodeIndexGetter assigned to the snapper.
        /// </summary>
        [TestMethod()]
        public void SortIndex()
        {

            // Arrange
            //
            var sortIndexContext = new SortIndexContext();
            Snapper snapper;
            OrthographicCameraNode cameraNode;
            SceneViewerHost sceneViewerHost;
            SceneManager<Vector3> sceneManager;
            InitData(out snapper, out cameraNode, out sceneViewerHost, out sceneManager);
            var renderWindow = sceneViewerHost.CurrentRenderWindow;

            sceneManager.Scene = new SceneNode<Vector3>();
            sortIndexContext.firstNode = new Line(Vector3.E1 * 0, Vector3.E1 * 1).Node3D();
            var graphicsNode2 = new Line(Vector3.E1 * 0, Vector3.E1 * 1).Node3D();
            sceneManager.Scene.Children.Add(sortIndexContext.firstNode);
            sceneManager.Scene.Children.Add(graphicsNode2);

            // Act
            snapper.SceneNodeIndexGetter = sortIndexContext.FirstNodeFirst;
            var viewport = renderWindow.SceneViewer.WorldToViewport.TransformPoint(Vector3.E1 * 0);
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(viewport.X1, viewport.X2);

            // Assert
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.IsTrue(sceneManager.HighlightedNodes.Contains(sortIndexContext.firstNode));

            // Act
            snapper.SceneNodeIndexGetter = sortIndexContext.FirstNodeLast;
            // Moves to the lines' shared end point under FirstNodeLast; the second line is
            // expected to win here.
            viewport = renderWindow.SceneViewer.WorldToViewport.TransformPoint(Vector3.E1 * 1);
            sceneViewerHost.CursorPositionOnViewportWithoutSnap =
                new Vector2(viewport.X1, viewport.X2);

            // Assert
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
            Assert.IsTrue(sceneManager.HighlightedNodes.Contains(graphicsNode2));
        }

        /// <summary>
        /// Checks that a manipulation point of a box takes priority over the working plane when the
        /// cursor is on it.
        /// </summary>
        [TestMethod()]
        public void SnappingToManipulationPointsBeforeWorkingPlane()
        {

            // Arrange
            Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost, out RenderWindow<Vector3> rw);
            sceneManager.Scene = new SceneNode<Vector3>();

            // Add camera positioned at 0, 10, 0
            rw.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0) /*from Y axis*/,
                -Vector3.E2, -Vector3.E3, 10 /* magnifying */, 0.125, 1000);
            // The 2D scene viewer gets its own camera, separate from the 3D orthographic camera on
            // the line above.
            rw.SceneViewer2D.Camera = new CameraNode(10); // Magnifying 10x


            // Register snapper.
            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001; // Small hit test tolerance. Cannot go lower as nanflat.
            // Subscribing connects the snapper to the viewer host's cursor changes; IsEnabled is
            // set right after.
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;

            // Test box on the upper working plane.
            var box = new Cuboid(.25, .25, .25)
            {
                OriginLocation = OriginLocation3D.LeftFrontBottom // Start point is on the working plane.
            }.Node3D();
            // Lifts the box by one unit along Y, toward the camera at y = 10 that looks along -E2.
            box.Transform(MatrixD3.Translation(new Vector3(0, 1, 0)));
            sceneManager.Scene = new SceneNode<Vector3>();
            sceneManager.Scene.Children.Add(box);

            // Register factory to be able to snap on manipulation points
            var factory = new CuboidNodeFactory();
            factory.EdgeMidPointTemplate = new Point().Node3D();
            // The factory needs both templates set before it can add manipulation nodes to the
            // box.
            factory.ManipulationNodeTemplate = new Point().Node3D();
            factory.Subscribe(sceneViewerHost);

            // AddManipulationNodes must succeed; without these nodes there is nothing besides the
            // box and the working plane to snap to.
            Assert.IsTrue(factory.AddManipulationNodes(box));


            // Act
            Helper.MoveCursor(sceneViewerHost, box.GlobalBoundingBox.MinCorner);

            // Assert
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count); // Manipulation point at min corner should be hover.
            // The single highlighted node must be a factory manipulation node, not the box itself.
            Assert.IsTrue(SceneHelper.IsFactoryManipulationNode(sceneManager.HighlightedNodes[0])); // Check manipulation node detection. Was failing before v.3.0.x



            // The snapped world cursor lands on the box's minimum corner within 1e-4.
            LinearAlgebraHelper.AssertAreEqual(box.GlobalBoundingBox.MinCorner, sceneViewerHost.CursorPositionInWorld, 1e-4);



            // Act - cursor has been moved little bit on the surface, but still inside the manipulation node catch radius in screen coords
            Helper.MoveCursor(sceneViewerHost, box.GlobalBoundingBox.MinCorner + new Vector3(0.001, 0, 0.001));

            // Assert
            Assert.AreEqual(1, sceneManager.HighlightedNodes.Count); // Manipulation point at min corner should be hover.
            // After the 0.001 offset in X and Z, the same manipulation node stays highlighted.
            Assert.IsTrue(SceneHelper.IsFactoryManipulationNode(sceneManager.HighlightedNodes[0])); // Check manipulation node detection. Was failing before v.3.0.x

            // The cursor is still pulled back to the minimum corner, so the offset stays inside
            // the manipulation node's catch radius.
            LinearAlgebraHelper.AssertAreEqual(box.GlobalBoundingBox.MinCorner, sceneViewerHost.CursorPositionInWorld, 1e-4);

        }


    }
}
