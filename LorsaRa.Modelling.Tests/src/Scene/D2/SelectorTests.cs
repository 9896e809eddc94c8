/*
 * Tests for click selection in the 2D scene editor. Each test builds a scene viewer, attaches a
 * snapper and a selector to the same editor, and adds two horizontal lines at y = -3 and y = 3. It
 * then simulates left clicks and checks the manager's selected nodes, plus, in the first test,
 * that box selection stays at None. The first test covers plain clicks that replace the selection,
 * Ctrl clicks that toggle nodes in and out, and a plain click that clears everything. The second
 * covers how repeated clicks move between a group node and its children.
 */
using System;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
    [TestClass]
    public partial class SelectorTests : TestBase
    {
        /// <summary>
        /// Testing scenario:
        /// Select two lines, select both.
        /// </summary>
        [TestMethod]
        public void Selection()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneEditor, out var renderWindow);

            // The snapper is subscribed and enabled like the selector, but none of the assertions
            // read its state.
            var mainSnapper = new Snapper();
            mainSnapper.Subscribe(sceneEditor);
            mainSnapper.IsEnabled = true;

            // The same default material from a freshly created 2D view mode is passed for both
            // selector arguments; the null-forgiving operator assumes the mode has a default
            // material.
            IMaterial<Vector2> defaultMaterial = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial!;

            // The very small hit-test tolerance means only clicks that land essentially on a line
            // count as hits, so every click is aimed exactly at a line endpoint.
            var selector = new Selector(defaultMaterial, defaultMaterial)
            {
                HitTestTolerance = 0.000000000001,
            };
            selector.Subscribe(sceneEditor);
            selector.IsEnabled = true;

            sceneManager.Scene = new SceneNode<Vector2>();
            var nodeGeometry1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line(new Vector2(-2, -3), new Vector2(2, -3)), null);
            var nodeGeometry2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line(new Vector2(-2, 3), new Vector2(2, 3)), null);
            sceneManager.Scene.Children.Add(nodeGeometry1);
            sceneManager.Scene.Children.Add(nodeGeometry2);

            // The cursor is set in viewport coordinates, so each world-space endpoint is mapped
            // through the viewer's current world-to-viewport transform first.
            Vector2 p = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(-2, -3));
            Vector2 p1 = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(2, -3));
            Vector2 p2 = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(-2, 3));
            Vector2 p3 = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(2, 3));

            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2);

            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry1));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
            
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(p2.X1, p2.X2);
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            // Without Ctrl held, clicking an already selected node again leaves it as the only
            // selection rather than deselecting it.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            var navigationService = NavigationService.Current as NavigationService;
            // This replaces the key-state check so the selector sees LeftCtrl as held for every
            // click until the replacement is reset.
            navigationService.IsKeyDownImplementation = key => { return key == MVVMKey.LeftCtrl; };
            // With Ctrl held, clicking the selected second line removes it, leaving nothing
            // selected.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(0, sceneManager.SelectedNodes.Count);
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            // A second Ctrl click at the same point adds the second line back.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(p.X1, p.X2);
            // A Ctrl click on the first line's endpoint adds it to the existing selection instead
            // of replacing it, giving two selected nodes.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(2, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry1));
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            // With Ctrl still held, a click at viewport (0, 0) leaves both lines selected.
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(2, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry1));
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);

            // Once Ctrl reads as released, a plain click at the same viewport point clears the
            // whole selection.
            navigationService.IsKeyDownImplementation = key => { return false; };
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(0, sceneManager.SelectedNodes.Count);
            Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
        }

        [TestMethod]
        public void SelectionWithGroupNode()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneEditor, out var renderWindow);

            var mainSnapper = new Snapper();
            mainSnapper.Subscribe(sceneEditor);
            mainSnapper.IsEnabled = true;

            IMaterial<Vector2> defaultMaterial = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial!;

            var selector = new Selector(defaultMaterial, defaultMaterial)
            {
                HitTestTolerance = 0.000000000001,
            };
            selector.Subscribe(sceneEditor);
            selector.IsEnabled = true;

            // Only the group node is a direct child of the scene root; both lines are reached
            // through the group.
            sceneManager.Scene = new SceneNode<Vector2>();
            var nodeGeometry1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line(new Vector2(-2, -3), new Vector2(2, -3)), null);
            var nodeGeometry2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line(new Vector2(-2, 3), new Vector2(2, 3)), null);
            var groupNode = new GroupNode(nodeGeometry1, nodeGeometry2);
            sceneManager.Scene.Children.Add(groupNode);


            // The helper receives world-space endpoints here, in contrast to the explicit viewport
            // conversion in the first test. The first hit on a grouped line selects the group as a
            // whole.
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(-2, -3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(groupNode));
            // Clicking the same point while the group is selected selects the line under the
            // cursor instead.
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(-2, -3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry1));
            // A third click at that point goes back to the group.
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(-2, -3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(groupNode));

            // With the group selected, a click on the other line selects that line directly.
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(2, 3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
            // From a selected child, the next click returns to the group. The cycle then continues
            // alternating between group and child.
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(2, 3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(groupNode));
            Helper.MoveCursorAndClick(sceneEditor, new Vector2(2, 3));
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nodeGeometry2));
        }
    }
}
