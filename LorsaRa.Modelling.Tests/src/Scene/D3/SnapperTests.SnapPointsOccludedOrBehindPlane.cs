/*
 * Checks which point the Snapper picks under an orthographic camera at (0,10,0) looking along
 * negative Y. The first test uses a small cuboid that sits in front of a rectangle. The other two
 * use a cuboid moved 2 units along negative Y. Each test builds the same viewer on an empty scene,
 * subscribes a new Snapper to the SceneViewerHost and enables it, then moves the cursor. It then
 * reads the snap result from sceneManager.HighlightedNodes and
 * sceneViewerHost.CursorPositionInWorld. The two snap settings, HitTestTolerance and
 * ProjectOnWorkingPlane, are changed before any cursor move.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using Rectangle = LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
  public partial class SnapperTests : TestBase
  {
    /// <summary>
    /// With the rectangle and cuboid manipulation points both in view, the snap should go to the
    /// cuboid point nearest the camera rather than a rectangle point hidden behind the cuboid.
    /// </summary>
    [TestMethod]
    public void SnapperWillSelectManipulationPointClosestToSurfaceUnderCursorInOrthoModeWithOccludingGeometry()
    {
      Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost, out RenderWindow<Vector3> renderWindow);
      sceneManager.Scene = new SceneNode<Vector3>();
      // The camera looks along negative Y with negative Z as the up vector, so a cursor point's X
      // and Z pick the screen position and Y is depth.
      renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1000);
      renderWindow.SceneViewer2D.Camera = new Modelling.Scene.Nodes.D2.CameraNode(10);

      var snapper = new Snapper(new SnapperSettings());
      // The Snapper is subscribed to the host and enabled before any cursor move, so each later
      // move goes through snapping.
      snapper.Subscribe(sceneViewerHost);
      snapper.IsEnabled = true;
      var solid = new LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle(new Size2(1, 2))
      {
        OriginLocation = OriginLocation.BottomCenter
      };
      var solidNode = solid.Node3D(null);
      var occludingNode = new Cuboid(0.25, 0.25, 0.25)
      {
        OriginLocation = OriginLocation3D.BottomCenter
      }.Node3D(null);
      // The asserts below expect the rotated cuboid's near face, which is the one toward the
      // camera, to lie at y = 0.25.
      occludingNode.Transform(MatrixD3.Rotation(Vector3.E2, Vector3.E3, new Vector3()));

      sceneManager.Scene.Children.Add(solidNode);
      sceneManager.Scene.Children.Add(occludingNode);

      var rectangleNodeFactory = new RectangleNodeFactory();
      // Each factory needs both templates set before AddManipulationNodes, and the assert requires
      // it to report success.
      rectangleNodeFactory.EdgeMidPointTemplate = new Point().Node3D();
      rectangleNodeFactory.ManipulationNodeTemplate = new Point().Node3D();
      rectangleNodeFactory.Subscribe(sceneViewerHost);
      Assert.IsTrue(rectangleNodeFactory.AddManipulationNodes(solidNode));

      var cuboidNodeFactory = new CuboidNodeFactory();
      cuboidNodeFactory.EdgeMidPointTemplate = new Point().Node3D();
      cuboidNodeFactory.ManipulationNodeTemplate = new Point().Node3D();
      cuboidNodeFactory.Subscribe(sceneViewerHost);
      Assert.IsTrue(cuboidNodeFactory.AddManipulationNodes(occludingNode));


      // At the origin, the rectangle lies behind the cuboid, yet exactly one manipulation node is
      // expected, on the cuboid at height 0.25.
      Helper.MoveCursor(sceneViewerHost, new LorsaRa.Math.LinearAlgebra.Vector3(0, 0, 0));
      Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
      Assert.IsTrue(sceneManager.HighlightedNodes[0].IsFactoryManipulationNode());
      Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(0, 0.25, 0),
        sceneViewerHost.CursorPositionInWorld, 0.0001);


      // The offset is 1.5 times HitTestTolerance, so it lies outside the hit-test tolerance, yet
      // the same cuboid point must still be chosen.
      Helper.MoveCursor(sceneViewerHost,
        new LorsaRa.Math.LinearAlgebra.Vector3(-snapper.SnapParameters.HitTestTolerance * 1.5, 0, 0));
      Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
      Assert.IsTrue(sceneManager.HighlightedNodes[0].IsFactoryManipulationNode());
      Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(0, 0.25, 0),
        sceneViewerHost.CursorPositionInWorld, 0.0001);

      // This diagonal offset is about 2.12 times the tolerance (1.5 × √2), and the expected point
      // is still the same.
      Helper.MoveCursor(sceneViewerHost, new LorsaRa.Math.LinearAlgebra.Vector3(
        -snapper.SnapParameters.HitTestTolerance * 1.5, 0,
        -snapper.SnapParameters.HitTestTolerance * 1.5));
      Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
      Assert.IsTrue(sceneManager.HighlightedNodes[0].IsFactoryManipulationNode());
      Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(0, 0.25, 0),
        sceneViewerHost.CursorPositionInWorld, 0.0001);

      // At z = 0.25 no manipulation point is expected. The cuboid node itself is highlighted
      // instead, and the cursor lands on its face at y = 0.25.
      Helper.MoveCursor(sceneViewerHost, new LorsaRa.Math.LinearAlgebra.Vector3(0, 0, 0.25));
      Assert.AreEqual(1, sceneManager.HighlightedNodes.Count);
      Assert.AreEqual(occludingNode, sceneManager.HighlightedNodes[0]);
      Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(0, 0.25, 0.25),
        sceneViewerHost.CursorPositionInWorld, 0.0001);
    }

    /// <summary>
    /// A cuboid 2 units down negative Y, farther from the camera, must still be snappable at its
    /// bounding-box corner.
    /// </summary>
    [TestMethod]
    public void SnappingToSnapPointsBehindWorkingPlane()
    {
      Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost, out RenderWindow<Vector3> renderWindow);
      sceneManager.Scene = new SceneNode<Vector3>();
      renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1000);
      renderWindow.SceneViewer2D.Camera = new Modelling.Scene.Nodes.D2.CameraNode(10);

      var snapper = new Snapper(new SnapperSettings());
      // A tolerance of 0.001 means only a cursor placed exactly over a snap point can hit it.
      snapper.SnapParameters.HitTestTolerance = 0.001;
      snapper.Subscribe(sceneViewerHost);
      snapper.IsEnabled = true;

      var occludingNode = new Cuboid(0.25, 0.25, 0.25)
      {
        OriginLocation = OriginLocation3D.BottomCenter
      }.Node3D(null);
      occludingNode.Transform(MatrixD3.Translation(0,-2,0));

      sceneManager.Scene.Children.Add(occludingNode);

      // MoveCursor runs first, then CursorPositionOnViewportWithoutSnap is overwritten with the
      // corner's projected X1 and X2. Depth is dropped, so the cursor sits exactly over the corner
      // on screen.
      Helper.MoveCursor(sceneViewerHost, new LorsaRa.Math.LinearAlgebra.Vector3(0, 0, 0.25));
      var positionOnViewport = sceneViewerHost.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(occludingNode
        .GlobalBoundingBox.MaxCorner);
      sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(positionOnViewport.X1, positionOnViewport.X2);

      Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
      Assert.AreEqual(occludingNode, sceneManager.HighlightedNodes[0]);

      // The snapped world position must equal the corner itself, including its Y.
      Helper.AssertAreEqual(occludingNode.GlobalBoundingBox.MaxCorner,
        sceneViewerHost.CursorPositionInWorld, 0.0001);
    }


    /// <summary>
    /// This test repeats the previous one with ProjectOnWorkingPlane set, to check that the snapped
    /// point is moved off the corner.
    /// </summary>
    [TestMethod]
    public void SnappingToSnapPointsBehindWorkingPlaneWithProjectionToWorkingPlane()
    {
      Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost, out RenderWindow<Vector3> renderWindow);
      sceneManager.Scene = new SceneNode<Vector3>();
      renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1000);
      renderWindow.SceneViewer2D.Camera = new Modelling.Scene.Nodes.D2.CameraNode(10);

      var snapper = new Snapper(new SnapperSettings());
      snapper.SnapParameters.HitTestTolerance = 0.001;
      snapper.Subscribe(sceneViewerHost);
      snapper.IsEnabled = true;
      // This is the only setup difference from SnappingToSnapPointsBehindWorkingPlane.
      snapper.ProjectOnWorkingPlane = true;

      var occludingNode = new Cuboid(0.25, 0.25, 0.25)
      {
        OriginLocation = OriginLocation3D.BottomCenter
      }.Node3D(null);
      occludingNode.Transform(MatrixD3.Translation(0, -2, 0));

      sceneManager.Scene.Children.Add(occludingNode);

      Helper.MoveCursor(sceneViewerHost, new LorsaRa.Math.LinearAlgebra.Vector3(0, 0, 0.25));
      var positionOnViewport = sceneViewerHost.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(occludingNode
        .GlobalBoundingBox.MaxCorner);
      sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(positionOnViewport.X1, positionOnViewport.X2);

      Assert.AreEqual(1, sceneViewerHost.SceneManager.HighlightedNodes.Count);
      Assert.AreEqual(occludingNode, sceneManager.HighlightedNodes[0]);

      // The same corner is hit, but the expected position is (0.25, 0, 0) with Y = 0, not the
      // corner's own coordinates.
      Helper.AssertAreEqual(new Vector3(0.25, 0, 0),
        sceneViewerHost.CursorPositionInWorld, 0.0001);
    }
  }
}
