/*
 * Unit tests for the 2D SceneViewerHost. Each test builds its own host, sometimes adds render
 * windows through Helper.AddRenderWindow, and then checks the results: the defaults, the
 * cursor-position properties that skip tiny changes, how the cursor and snap nodes follow viewport
 * positions, which render window is current, and the matrices the scene viewer derives from its
 * camera. All matrices are compared through ToMatrixD2 with a tolerance, and the translation sits
 * in the third row.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Tests.Scene.Nodes;
using LorsaRa.Modelling.WorkingPlane.D2;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Math;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
  [TestClass]
  public class SceneViewerHostTests
  {
    #region Public Methods

    [TestMethod]
    public void Initialization()
    {
      // A host with no scene and no windows still creates its working plane and its cursor node.
      // The snap node is left null until a caller assigns one.
      var host = new SceneViewerHost();

      Assert.IsTrue(host.WorkingPlane.Geometry is Plane);
      Assert.IsNotNull(host.CursorNode);
      Assert.IsNull(host.SnapNode);
      Assert.IsNull(host.Scene);

      Assert.IsNull(host.CurrentRenderWindow);
      // RenderWindows is an array that starts empty, so a fresh host has no current window to fall
      // back to.
      Assert.AreEqual(expected: 0, actual: host.RenderWindows.Length);
      Helper.AssertAreEqual(expected: default(Vector2), actual: host.CursorPositionInWorld, tolerance: 1e-12);
      Helper.AssertAreEqual(expected: default(Vector2), actual: host.CursorPositionNormal, tolerance: 1e-12);
      Helper.AssertAreEqual(expected: default(Vector2), actual: host.CursorPositionOnViewport, tolerance: 1e-12);
      Helper.AssertAreEqual(
        expected: default(Vector2),
        actual: host.CursorPositionOnViewportWithoutSnap,
        tolerance: 1e-12);
    }

    [TestMethod]
    public void CursorPositionInWorldWillNotNotifyIfChangeIsSmall()
    {
      var host = new SceneViewerHost();

      // Assigning zero first sets a known baseline, so the next assignment to (1, 1) is a real
      // change that must raise one notification.
      host.CursorPositionInWorld = new Vector2();

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionInWorld)))
      {
        host.CursorPositionInWorld = new Vector2(1, 1);
      }

      // With expectedCount set to zero, the block fails if any notification is raised inside it. A
      // change of only 9e-13 in x must therefore be absorbed without PropertyChanged.
      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionInWorld), expectedCount: 0))
      {
        host.CursorPositionInWorld = new Vector2(1.0000000000009, 1);
      }
    }

    [TestMethod]
    public void CursorPositionNormalWillNotNotifyIfChangeIsSmall()
    {
      var host = new SceneViewerHost();

      // This is the same baseline-then-tiny-change pattern as for CursorPositionInWorld, applied
      // to the normal vector property.
      host.CursorPositionNormal = new Vector2();

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionNormal)))
      {
        host.CursorPositionNormal = new Vector2(1, 1);
      }

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionNormal), expectedCount: 0))
      {
        host.CursorPositionNormal = new Vector2(1.0000000000009, 1);
      }
    }

    [TestMethod]
    public void CursorPositionOnViewportWillNotNotifyIfChangeIsSmall()
    {
      var host = new SceneViewerHost();

      // This is the same pattern for the snapped viewport position. No snap node is assigned here,
      // so the test covers the notification logic alone.
      host.CursorPositionOnViewport = new Vector2();

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionOnViewport)))
      {
        host.CursorPositionOnViewport = new Vector2(1, 1);
      }

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionOnViewport), expectedCount: 0))
      {
        host.CursorPositionOnViewport = new Vector2(1.0000000000009, 1);
      }
    }

    [TestMethod]
    public void CursorPositionOnViewportWithoutSnapWillNotNotifyIfChangeIsSmall()
    {
      var host = new SceneViewerHost();

      // This is the same pattern for the unsnapped viewport position, which the next test shows
      // also drives the cursor node.
      host.CursorPositionOnViewportWithoutSnap = new Vector2();

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionOnViewportWithoutSnap)))
      {
        host.CursorPositionOnViewportWithoutSnap = new Vector2(1, 1);
      }

      using (var assert = new PropertyChangedAssert(host, nameof(SceneViewerHost.CursorPositionOnViewportWithoutSnap), expectedCount: 0))
      {
        host.CursorPositionOnViewportWithoutSnap = new Vector2(1.0000000000009, 1);
      }
    }

    [TestMethod]
    public void CursorPositionOnViewportWithoutSnapChangeWillMoveCursorNode()
    {
      var host = new SceneViewerHost();

      host.CursorPositionOnViewportWithoutSnap = new Vector2();

      // At position (0, 0) the cursor node's global transformation must be exactly the identity.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1.0,
          0.0,
          0.0,
          0.0,
          1.0,
          0.0,
          0.0,
          0.0,
          1.0),
        actual: host.CursorNode.GlobalTransformation.ToMatrixD2(),
        tolerance: 1e-12);

      host.CursorPositionOnViewportWithoutSnap = new Vector2(1, 1);

      // After setting (1, 1), only the third row changes, to (1, 1, 1). The unsnapped position is
      // copied straight into the cursor node's translation, with no scaling and no axis flip.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1.0,
          0.0,
          0.0,
          0.0,
          1.0,
          0.0,
          1.0,
          1.0,
          1.0),
        actual: host.CursorNode.GlobalTransformation.ToMatrixD2(),
        tolerance: 1e-12);
    }

    [TestMethod]
    public void CursorPositionOnViewportChangeWillMoveCursorNode()
    {
      var host = new SceneViewerHost();

      // A snap node must be assigned first, because the snapped viewport position moves SnapNode,
      // and that is what the assertions below read.
      host.SnapNode = new SceneNode<Vector2>();

      host.CursorPositionOnViewport = new Vector2();

      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1.0,
          0.0,
          0.0,
          0.0,
          1.0,
          0.0,
          0.0,
          0.0,
          1.0),
        actual: host.SnapNode.GlobalTransformation.ToMatrixD2(),
        tolerance: 1e-12);

      host.CursorPositionOnViewport = new Vector2(1, 1);

      // As with the cursor node, the snapped position (1, 1) appears directly as the translation
      // row of the snap node's global transformation.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1.0,
          0.0,
          0.0,
          0.0,
          1.0,
          0.0,
          1.0,
          1.0,
          1.0),
        actual: host.SnapNode.GlobalTransformation.ToMatrixD2(),
        tolerance: 1e-12);
    }

    [TestMethod]
    public void FirstRenderWindowWillBeCurrentRenderWindow()
    {
      var host = new SceneViewerHost();

      // Adding a window makes it current at once. Each later window replaces the current one and
      // is appended at the next index of RenderWindows.
      var window = Helper.AddRenderWindow(host);

      Assert.AreEqual(expected: window, actual: host.CurrentRenderWindow);
      Assert.AreEqual(expected: window, actual: host.RenderWindows[0]);

      var window2 = Helper.AddRenderWindow(host);

      Assert.AreEqual(expected: window2, actual: host.CurrentRenderWindow);
      Assert.AreEqual(expected: window2, actual: host.RenderWindows[1]);
    }

    [TestMethod]
    public void RemovingRenderWindowWillClearCurrentRenderWindow()
    {
      var host = new SceneViewerHost();

      var window = Helper.AddRenderWindow(host);

      var window2 = Helper.AddRenderWindow(host);

      Assert.AreEqual(expected: window2, actual: host.CurrentRenderWindow);

      // Removing the current window makes the remaining window current again. Removing the last
      // one leaves CurrentRenderWindow null and the array empty.
      host.RemoveRenderWindow(window2);

      Assert.AreEqual(expected: window, actual: host.CurrentRenderWindow);
      Assert.AreEqual(expected: 1, actual: host.RenderWindows.Length);
      host.RemoveRenderWindow(window);
      Assert.IsNull(host.CurrentRenderWindow);
      Assert.AreEqual(expected: 0, actual: host.RenderWindows.Length);
    }

    [TestMethod]
    public void RenderWindowHostMouseEnterWillSetCurrentRenderWindow()
    {
      var host = new SceneViewerHost();

      var window1 = Helper.AddRenderWindow(host);

      var window2 = Helper.AddRenderWindow(host);

      Assert.AreEqual(expected: window2, actual: host.CurrentRenderWindow);

      (window1.Host as UnitTestSceneViewHost)!.OnMouseEnter();

      // Mouse enter overrides the order in which windows were added: the window the pointer
      // entered becomes current, even though window2 was added later.
      Assert.AreEqual(expected: window1, actual: host.CurrentRenderWindow);

      (window2.Host as UnitTestSceneViewHost)!.OnMouseEnter();

      Assert.AreEqual(expected: window2, actual: host.CurrentRenderWindow);
    }

    [TestMethod]
    public void CameraProjectionChangeWillUpdateSceneViewerMatrices()
    {
      // Only the camera width is changed, to 1.1. Every matrix below must be recomputed from that
      // single property change without any explicit refresh call.
      var window = Helper.AddRenderWindow(new SceneViewerHost());
      ((window.SceneViewer.Camera as CameraNode)!).Width = 1.1;
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          0.0005,
          0.0,
          0.0,
          0.0,
          0.0007,
          0.0,
          0.0,
          0.0,
          1.0),
        actual: window.SceneViewer.Projection.ToMatrixD2(),
        tolerance: 0.0001);
      // The view-projection scales are 2/1.1 ≈ 1.8182 in x and 3/1.1 ≈ 2.7273 in y. The camera has
      // no offset, so there is no translation.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1.8182,
          0.0,
          0.0,
          0.0,
          2.7273,
          0.0,
          0.0,
          0.0,
          1.0),
        actual: window.SceneViewer.ViewProjection.ToMatrixD2(),
        tolerance: 0.0001);
      // The scale is 1200/1.1 ≈ 1090.9091, and y is negated so that world up maps to viewport
      // down. The world origin lands at viewport (600, 400).
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          1090.9091,
          0.0,
          0.0,
          0.0,
          -1090.9091,
          0.0,
          600.0,
          400.0,
          1.0),
        actual: window.SceneViewer.WorldToViewport.ToMatrixD2(),
        tolerance: 0.0001);
      // This is the inverse of WorldToViewport. The scale is 1/1090.9091 ≈ 0.0009, and the
      // translation is -600/1090.9091 = -0.55 in x and 400/1090.9091 ≈ 0.3667 in y.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          0.0009,
          0.0,
          0.0,
          0.0,
          -0.0009,
          0.0,
          -0.55,
          0.3667,
          1.0),
        actual: window.SceneViewer.ViewportToWorld.ToMatrixD2(),
        tolerance: 0.0001);
    }

    [TestMethod]
    public void CameraViewChangeWillUpdateSceneViewerMatrices()
    {
      // Only the camera position changes here: it is translated by (1, 1), while its width keeps
      // whatever value the helper set up.
      var window = Helper.AddRenderWindow(new SceneViewerHost());
      ((window.SceneViewer.Camera as CameraNode)!).Transform(MatrixD2.Translation(1, 1));
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          0.0001,
          0.0,
          0.0,
          0.0,
          0.0001,
          0.0,
          0.0,
          0.0,
          1.0),
        actual: window.SceneViewer.Projection.ToMatrixD2(),
        tolerance: 0.0001);
      // The scales are 0.2 and 0.3, and the camera offset of (1, 1) shows up as the translation
      // (-0.2, -0.3). That is each scale times the negated offset.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          0.2000,
          0.0,
          0.0,
          0.0,
          0.3000,
          0.0,
          -0.2000,
          -0.3000,
          1.0),
        actual: window.SceneViewer.ViewProjection.ToMatrixD2(),
        tolerance: 0.0001);
      // With a scale of 120, the origin moves from (600, 400) by the camera offset: 600 - 120·1 =
      // 480, and 400 + 120·1 = 520 because y is flipped.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          120.0000,
          0.0,
          0.0,
          0.0,
          -120.0000,
          0.0,
          480.0,
          520.0,
          1.0),
        actual: window.SceneViewer.WorldToViewport.ToMatrixD2(),
        tolerance: 0.0001);
      // As the inverse, the scale is 1/120 ≈ 0.0083, and the translation is -480/120 = -4 in x and
      // 520/120 ≈ 4.3333 in y.
      Helper.AssertAreEqual(
        expected: new MatrixD2(
          0.0083,
          0.0,
          0.0,
          0.0,
          -0.0083,
          0.0,
          -4.0,
          4.3333,
          1.0),
        actual: window.SceneViewer.ViewportToWorld.ToMatrixD2(),
        tolerance: 0.0001);
    }
    #endregion Methods

    /// <summary>
    ///  Initialize the lib.
    /// </summary>
    [ClassInitialize]
    public static void InitResources(TestContext context)
    {
      // This runs once before any test in the class. It registers the common resource manager so
      // that resource-backed strings used by the host can be resolved.
      LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
    }
  }
}
