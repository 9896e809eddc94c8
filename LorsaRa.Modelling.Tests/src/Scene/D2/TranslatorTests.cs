/*
 * Unit tests for the 2D Translator that check its default settings, how it records the cursor
 * position when a drag starts, and how OnEnter applies EditorData.Offset to the translated nodes
 * depending on AutoReset. Each scene test builds a viewer with Helper.InitSceneViewer and
 * subscribes the translator to that host. It also replaces the navigation service's left-button
 * check with a fixed lambda, so results never depend on the real mouse.
 */
using System;

using LorsaRa.Common.MVVM;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using LorsaRa.Math.LinearAlgebra;


namespace LorsaRa.Modelling.Tests.Scene.D2
{
  [TestClass]
  public class TranslatorTests : TestBase
  {
    #region Test methods

    [TestMethod]
    public void Initialization()
    {
      var target = new Translator();

      // A new translator is expected to need the left button held, to have no nodes to move and to
      // reset automatically.
      Assert.IsFalse(target.TranslateWithoutLeftButtonPressed);
      Assert.IsNull(target.TranslatedNodes);
      Assert.IsTrue(target.AutoReset);
    }

    [TestMethod]
    public void TranslatorWillUpdatePropertyValuesWhenEnabledIfLeftMouseIsDown()
    {
      SceneManager sceneManager;
      SceneEditorHost viewerHost;
      RenderWindow<Vector2> renderWindow;

      Helper.InitSceneViewer(out sceneManager, out viewerHost, out renderWindow);

      var target = new Translator();

      target.Subscribe(viewerHost);

      (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => true;

      // The cursor is placed before enabling, so both recorded positions are expected to equal (1,
      // 2) once enabling starts a drag with the stubbed button reported down.
      viewerHost.CursorPositionInWorld = new Vector2(1, 2);
      target.IsEnabled = true;

      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 2), target.PreviousPosition);
      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 2), target.MouseDownPosition);

      target.IsEnabled = false;
    }

    [TestMethod]
    public void TranslatorWillUpdatePropertyValuesWhenStartTranslatingSelectedNodes()
    {
      SceneManager sceneManager;
      SceneEditorHost viewerHost;
      RenderWindow<Vector2> renderWindow;

      Helper.InitSceneViewer(out sceneManager, out viewerHost, out renderWindow);

      var target = new Translator();

      target.Subscribe(viewerHost);
      (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => true;

      // The same positions are expected when the drag is started explicitly instead of by setting
      // IsEnabled.
      viewerHost.CursorPositionInWorld = new Vector2(1, 2);
      target.StartTranslatingSelectedNodes();

      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 2), target.PreviousPosition);
      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 2), target.MouseDownPosition);

      target.IsEnabled = false;
    }

    [TestMethod]
    public void OnEnterWithAutoReset()
    {
      (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => false;

      SceneManager sceneManager;
      SceneEditorHost viewerHost;
      RenderWindow<Vector2> renderWindow;

      Helper.InitSceneViewer(out sceneManager, out viewerHost, out renderWindow);

      var target = new Translator();
      target.Subscribe(viewerHost);

      var parentNode = new SceneNode<Vector2>();
      var node = new SceneNode<Vector2>();
      parentNode.Transformation = MatrixD2.Translation(3, 6);
      parentNode.Children.Add(node);

      // With this ordering, the node's local translation row works out to (2, 4) rotated by 45
      // degrees, which is about (-1.4142, 4.2426).
      node.Transformation = MatrixD2.Translation(2, 4) * MatrixD2.Rotation(System.Math.PI / 4);
      sceneManager.Scene.Children.Add(parentNode);

      target.IsEnabled = true;

      target.TranslatedNodes = new SceneNode<Vector2>[] { node };

      target.AutoReset = true;
      target.EditorData.Offset = new Vector2(1, 2);

      target.OnEnter();

      // With AutoReset on, the translator is expected to return to BeginState after entering.
      Assert.AreEqual(Translator.BeginState, target.StateMachine.State);

      // The rotation is kept, and the translation is the node's original (-1.4142, 4.2426) plus
      // the offset (1, 2), giving (-0.4142, 6.2426). The parent's (3, 6) does not appear, so only
      // the local transformation is checked.
      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD2(0.7071, 0.7071, 0, -0.7071, 0.7071, 0, -0.4142, 6.2426, 1), node.Transformation.ToMatrixD2(), 0.001);
    }

    [TestMethod]
    public void OnEnterWithoutAutoReset()
    {
      (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => false;

      SceneManager sceneManager;
      SceneEditorHost viewerHost;
      RenderWindow<Vector2> renderWindow;

      Helper.InitSceneViewer(out sceneManager, out viewerHost, out renderWindow);

      var target = new Translator();
      target.Subscribe(viewerHost);

      var parentNode = new SceneNode<Vector2>();
      var node = new SceneNode<Vector2>();
      parentNode.Transformation = MatrixD2.Translation(3, 6);
      parentNode.Children.Add(node);

      node.Transformation = MatrixD2.Translation(2, 4) * MatrixD2.Rotation(System.Math.PI / 4);
      sceneManager.Scene.Children.Add(parentNode);

      target.IsEnabled = true;

      target.TranslatedNodes = new SceneNode<Vector2>[] { node };

      target.AutoReset = false;
      target.EditorData.Offset = new Vector2(1, 2);

      target.OnEnter();

      // With AutoReset off, the translator is expected to stop in EndState.
      Assert.AreEqual(Translator.EndState, target.StateMachine.State);

      // The rotation is kept, but the translation entries are exactly the offset (1, 2) rather
      // than the original translation plus the offset.
      LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD2(0.7071, 0.7071, 0, -0.7071, 0.7071, 0, 1, 2, 1), node.Transformation.ToMatrixD2(), 0.001);
    }
    #endregion
  }
}
