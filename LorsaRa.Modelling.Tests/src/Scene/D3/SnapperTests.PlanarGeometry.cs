/*
 * Three tests check how the 3D snapper treats flat geometry, each on a freshly built scene. Each
 * test seeds a scene manager, viewer host and render window, then sets a camera, enables a snapper
 * subscribed to the host, adds one 6×6 rectangle node and sets a snap step. It then moves the
 * cursor and asserts which nodes are highlighted, where the cursor lands in world space, and
 * whether the snapper reports a snap node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
using D3 = LorsaRa.Modelling.Scene.D3;
using D2 = LorsaRa.Modelling.Scene.Nodes.D2;

public partial class SnapperTests
    : TestBase
{
    #region Tests

    [TestMethod]
    public void SnappingToCornerOfPlanarGeometry()
    {
        D3.SceneManager sceneManager;
        D3.SceneViewerHost viewerHost;
        RenderWindow<Vector3> renderWindow;

        Helper.InitSceneViewer3D(out sceneManager, out viewerHost, out renderWindow);

        sceneManager.Scene = new SceneNode<Vector3>();

        // Looking straight down the negative Y axis from a height of 10, with negative Z as up,
        // the XZ working plane fills the view.
        renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
            new Vector3(0, 10, 0),
            Vector3.E2Negated,
            Vector3.E3Negated,
            45,
            0.125,
            1000);

        renderWindow.SceneViewer2D.Camera = new D2.CameraNode(10);

        var snapper = new D3.Snapper(new D3.SnapperSettings());
        snapper.SnapParameters.HitTestTolerance = 0.001;

        snapper.Subscribe(viewerHost);
        snapper.IsEnabled = true;

        // The 0.05 step is why the unsnapped cursor in the first check lands on the grid value
        // (3.1, 0, 3.05).
        viewerHost.WorkingPlane.Geometry.SnapPointsStep = 0.05;

        var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(
            new Math.LinearAlgebra.Geometry.D3.Rectangle(
                new Size2(6, 6)),
            null);
        // Rotating Z onto Y lays the rectangle flat in the XZ plane, and the translation lifts it
        // 0.1 above the working plane.
        node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));
        node.Transform(MatrixD3.Translation(0.0, 0.1, 0.0));

        sceneManager.Scene.Children.Add(node);

        // This holds the viewport position of the node's bounding-box maximum corner, which the
        // later assertion puts at (3.0, 0.1, 3.0). The cursor is then offset horizontally from it
        // by multiples of the snap tolerance.
        var centerOnWorkingPlane = viewerHost.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(node.GlobalBoundingBox.MaxCorner);

        //Move cursor around corner of rectangle
        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(
            centerOnWorkingPlane[0] + snapper.SnapParameters.Tolerance * 1.1,
            centerOnWorkingPlane[1]);

        //Ensures that no object is currently highlighted
        Assert.AreEqual(0, viewerHost.SceneManager.HighlightedNodes.Count);
        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(3.1, 0, 3.05),
            viewerHost.CursorPositionInWorld,
            0.0001);

        //Check snapping
        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(
            centerOnWorkingPlane[0] + snapper.SnapParameters.Tolerance * 0.9,
            centerOnWorkingPlane[1]);

        // At 0.9 of the tolerance the corner is in reach, so the node is highlighted. The cursor
        // takes the corner's height of 0.1 instead of staying on the working plane.
        Assert.AreEqual(1, viewerHost.SceneManager.HighlightedNodes.Count);
        Assert.AreEqual(node, viewerHost.SceneManager.HighlightedNodes[0]);

        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(3.0, 0.1, 3.0),
            viewerHost.CursorPositionInWorld,
            0.0001);
    }

    [TestMethod]
    public void SnappingToWorkingPlaneGeneratedFromPlanarGeometryIfGeometryIsBehindWorkingPlane()
    {
        D3.SceneManager sceneManager;
        D3.SceneViewerHost viewerHost;
        RenderWindow<Vector3> renderWindow;

        Helper.InitSceneViewer3D(out sceneManager, out viewerHost, out renderWindow);

        sceneManager.Scene = new SceneNode<Vector3>();

        // An orthographic view straight down keeps the cursor's x and z unchanged between the
        // working plane and any plane parallel to it.
        renderWindow.SceneViewer.Camera = new OrthographicCameraNode(
            new Vector3(0, 10, 0),
            Vector3.E2Negated, Vector3.E3Negated,
            10, 0, 1000);

        renderWindow.SceneViewer2D.Camera = new D2.CameraNode(10);

        var snapper = new D3.Snapper(new D3.SnapperSettings());
        snapper.SnapParameters.HitTestTolerance = 0.001;

        snapper.Subscribe(viewerHost);
        snapper.IsEnabled = true;

        var rectangle = new Math.LinearAlgebra.Geometry.D3.Rectangle(new Size2(6, 6))
        {
            OriginLocation = Math.LinearAlgebra.Geometry.OriginLocation.Center
        };

        rectangle.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));

        var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(rectangle, null);
        // The node ends up 0.5 below the working plane, so from a camera at y = 10 it sits behind
        // that plane.
        node.Transform(MatrixD3.Translation(0.123, -0.5, 0.123));

        sceneManager.Scene.Children.Add(node);

        viewerHost.WorkingPlane.Geometry.SnapPointsStep = 0.5;

        Helper.MoveCursor(viewerHost, new Vector3(0.123, 0, 0.000));

        Assert.AreEqual(1, viewerHost.SceneManager.HighlightedNodes.Count);
        Assert.AreEqual(node, viewerHost.SceneManager.HighlightedNodes[0]);
        // The cursor keeps x 0.123 and z 0 but drops to the rectangle's level of y = -0.5.
        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(0.123, -0.5, 0),
            viewerHost.CursorPositionInWorld,
            0.0001);
        Assert.IsNotNull(snapper.SnapNode);

        // Each coordinate is a half-step of 0.5 plus 0.000001 away from the node origin: 0.623001
        // = 0.123 + 0.5 + 0.000001 and -0.377001 = 0.123 - 0.5 - 0.000001.
        Helper.MoveCursor(viewerHost, new Vector3(0.623001, 0, -0.377001));

        Assert.AreEqual(1, viewerHost.SceneManager.HighlightedNodes.Count);
        Assert.AreEqual(node, viewerHost.SceneManager.HighlightedNodes[0]);

        // The 1E-9 tolerance requires the cursor to stay exactly where it was placed, still on y =
        // 0. The node stays highlighted but no snap node is reported.
        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(0.623001, 0, -0.377001),
            viewerHost.CursorPositionInWorld,
            1E-9);
        Assert.IsNull(snapper.SnapNode);
    }

    [TestMethod]
    public void IfWorkingPlaneIsLinePlanesFromPlanarGeometriesWillNotBeGenerated()
    {
        D3.SceneManager sceneManager;
        D3.SceneViewerHost viewerHost;
        RenderWindow<Vector3> renderWindow;

        Helper.InitSceneViewer3D(out sceneManager, out viewerHost, out renderWindow);

        sceneManager.Scene = new SceneNode<Vector3>();

        // The view direction (0, -1, -1) crossed with E1 gives the up vector (0, -1, 1)/√2, which
        // is perpendicular to it, so the camera looks down at 45 degrees from above and behind.
        renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
            new Vector3(0, 10, 10),
            new Vector3(0, -1, -1).Normalized,
            new Vector3(0, -1, -1).Normalized.CrossProduct(Vector3.E1),
            45,
            0.125,
            1000);

        renderWindow.SceneViewer2D.Camera = new D2.CameraNode(10);


        var snapper = new D3.Snapper(new D3.SnapperSettings());
        snapper.SnapParameters.HitTestTolerance = 0.001;

        snapper.Subscribe(viewerHost);
        snapper.IsEnabled = true;

        var rectangle = new Math.LinearAlgebra.Geometry.D3.Rectangle(new Size2(6, 6))
        {
            OriginLocation = Math.LinearAlgebra.Geometry.OriginLocation.Center
        };


        var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(rectangle, null);
        node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2));

        sceneManager.Scene.Children.Add(node);

        // Replacing the plane with a vertical line through (3, 0, -3) puts the working geometry on
        // one corner of the centred rectangle.
        viewerHost.WorkingPlane.Geometry =
            new Modelling.WorkingPlane.D3.Line(new Vector3(3, 0, -3), new Vector3(0, 1, 0))
            {
                SnapPointsStep = 0.5
            };

        // A point already on the line at a 0.5 step is kept exactly.
        Helper.MoveCursor(viewerHost, new Vector3(3, 0.5, -3));

        Assert.IsNotNull(snapper.SnapNode);
        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(3, 0.5, -3),
            viewerHost.CursorPositionInWorld,
            0.0001);

        Helper.MoveCursor(viewerHost, new Vector3(3.5, 1, -3.5));

        Assert.IsNotNull(snapper.SnapNode);
        // The result keeps the line's x and z and sits at y = 1.5, a multiple of the 0.5 step. It
        // lands on the line, not on the rectangle's plane at y = 0.
        LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
            new Vector3(3.0, 1.5, -3.0),
            viewerHost.CursorPositionInWorld,
            0.0001);
    }

    #endregion
}
}
