/*
 * Tests how clicks pick between generated line nodes and the parent node that groups them, first
 * with no modifier key held and then with Ctrl reported as held. Each test builds the same scene
 * viewer with a snapper and an enabled selector, adds a parent with two generated lines to a fresh
 * scene, then clicks on line endpoints. After each click it asserts the full contents of
 * SelectedNodes, so the assertions fix the expected selection after every step.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Common.MVVM;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
  public partial class SelectorTests : TestBase
  {
    /// <summary>
    /// Without Ctrl, repeated clicks on one generated line switch between the parent and that line,
    /// and a click on the other line changes the selection to a single node.
    /// </summary>
    [Microsoft.VisualStudio.TestTools.UnitTesting.TestMethod]
    public void SelectionWithGeneratedNodes()
    {
      // The scene manager and the viewer host drive the test, and the third output is discarded.
      Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out _);

      var snapper = new Snapper();
      snapper.Subscribe(sceneViewerHost);
      snapper.IsEnabled = true;

      var material = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;

      // Every click lands exactly on a line endpoint, so this tiny tolerance still registers a
      // hit.
      var selector = new Selector(material, material)
      {
        HitTestTolerance = 1E-12
      };
      selector.Subscribe(sceneViewerHost);
      selector.IsEnabled = true;

      // A fresh empty root is set so the scene starts with no nodes before the parent is added.
      sceneManager.Scene = new SceneNode<Vector2>();

      // Both lines run from x = -2 to x = 2, at y = -3 and y = 3. The click points (-2, -3) and
      // (2, 3) are endpoints 6 units apart, so each click hits only one line.
      var geometryNode1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2.0, -3.0), new Vector2(2.0, -3.0)));
      var geometryNode2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2.0, 3.0), new Vector2(2.0, 3.0)));
      // Both lines are flagged as generated, which is the case these tests cover.
      LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated(geometryNode1, true);
      LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated(geometryNode2, true);

      var parentNode = new SceneNode<Vector2>(new ISceneNode<Vector2>[] { geometryNode1, geometryNode2 });
      sceneManager.Scene.Children.Add(parentNode);

      // left site
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      // With nothing selected, the first hit on a generated line selects its parent, not the line.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(parentNode));
      // A second click on the same spot narrows the selection from the parent to the line under
      // the cursor.
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
      // A third click goes back to the parent, so repeated clicks switch between the two.
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(parentNode));

      // right site
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      // With the parent selected, a click on the other line selects that line directly.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(parentNode));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));

      // left site
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      // With geometryNode2 selected, a click on geometryNode1 selects it directly instead of the
      // parent.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
    }

    /// <summary>
    /// With Ctrl held, clicks select lines directly, switch each line in or out of the selection,
    /// and add to it.
    /// </summary>
    [Microsoft.VisualStudio.TestTools.UnitTesting.TestMethod]
    public void SelectionWithGeneratedNodesAndPressedCtrl()
    {
      Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out _);

      var snapper = new Snapper();
      snapper.Subscribe(sceneViewerHost);
      snapper.IsEnabled = true;

      var material = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;

      var selector = new Selector(material, material)
      {
        HitTestTolerance = 1E-12
      };
      selector.Subscribe(sceneViewerHost);
      selector.IsEnabled = true;

      sceneManager.Scene = new SceneNode<Vector2>();

      var geometryNode1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2.0, -3.0), new Vector2(2.0, -3.0)));
      var geometryNode2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2.0, 3.0), new Vector2(2.0, 3.0)));
      LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated(geometryNode1, true);
      LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated(geometryNode2, true);

      var parentNode = new SceneNode<Vector2>(new ISceneNode<Vector2>[] { geometryNode1, geometryNode2 });
      sceneManager.Scene.Children.Add(parentNode);

      // NavigationService.Current must be a NavigationService, because the cast result is used
      // without a null check.
      var navigationService = NavigationService.Current as NavigationService;
      // From here on, every key-down query reports true for Ctrl only.
      navigationService.IsKeyDownImplementation = key => key == MVVMKey.VK_CONTROL;

      // left site
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      // With Ctrl, the first click selects the line itself rather than its parent.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      // Clicking the selected line again with Ctrl removes it, leaving an empty selection.
      Assert.AreEqual(0, sceneManager.SelectedNodes.Count);
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));

      // right site
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      // The Ctrl click on the second line adds it, so both lines are now selected.
      Assert.AreEqual(2, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      // Clicking the second line again removes only it.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(2.0, 3.0));
      Assert.AreEqual(2, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode1));
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-2.0, -3.0));
      // Removing geometryNode1 with Ctrl leaves geometryNode2 as the only selection.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));

      // no selection
      Helper.MoveCursorAndClick(sceneViewerHost, new Vector2(-20.0, 30.0));
      // A Ctrl click at (-20, 30), far from both lines, hits nothing and leaves the selection
      // unchanged.
      Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
      Assert.IsTrue(sceneManager.SelectedNodes.Contains(geometryNode2));
    }
  }
}
