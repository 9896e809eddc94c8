/*
 * These tests drive a 2D scene editor through its host with simulated clicks and drags, then check
 * which nodes the scene manager reports as selected. Both tests build the same setup: a viewer
 * from the test helper, and a snapper and a selector both subscribed to one host and enabled. Each
 * then replaces the scene with a fresh root holding two horizontal lines. The first test checks
 * that repeated clicks on one point walk down a hierarchy whose leaf lines are marked generated.
 * The second checks that a drag box's direction sets its mode, and which lines each mode picks.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
    public partial class SelectorTests : TestBase
    {
        [TestMethod]
        public void SelectionWithGeneratedGroupNodes()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneHost, out RenderWindow<Vector2> _);
            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneHost);
            snapper.IsEnabled = true;
            // The same default material from a freshly created 2D view mode is passed as both
            // selector constructor arguments.
            var scenedefaultMat = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
            Selector selector = new Selector(scenedefaultMat,scenedefaultMat);
            // A tolerance this tight means a click only hits geometry passing through that exact
            // point, and every click below lands exactly on a line endpoint.
            selector.HitTestTolerance = 1e-12;
            selector.Subscribe(sceneHost);
            selector.IsEnabled = true;

            // A new empty root ensures the only selectable nodes are the ones added below.
            sceneManager.Scene = new SceneNode<Vector2>();

            var child1    = (LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2d, -3d), new Vector2(2d, -3d)),null));
            var child2    = (LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2d, 3d), new Vector2(2d, 3d)),null));
            // Marking both leaf lines as generated is what makes the first click resolve to the
            // group instead of a line.
            LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated<Vector2>(child1, true);
            LorsaRa.Modelling.Scene.Nodes.Helper.SetIsGenerated<Vector2>(child2, true);

            // Wrapping each line in its own scene node gives three levels under the root for the
            // click cycle to walk: group, wrapper, line.
            var nestedGroup1       = new SceneNode<Vector2>(child1);
            var nestedGroup2       = new SceneNode<Vector2>(child2);

            GroupNode nestedGroup    = new GroupNode(nestedGroup1, nestedGroup2);


            // Only the group is attached to the root; the wrappers and lines reach the scene
            // through it.
            sceneManager.Scene.Children.Add(nestedGroup);

            // First click should select the group, because it's the first node, thats not a generated node.
            sceneHost.MoveCursorAndClick(new Vector2(-2d, -3d));
            // A count of 1 shows that each click replaces the previous selection rather than
            // adding to it.
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nestedGroup));
            // Second click should select the direct parent of the line, because we want to move the whole geomtry of the node.
            sceneHost.MoveCursorAndClick(new Vector2(-2d, -3d));
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nestedGroup1));

            // Third click should select the line, to rearange the endpoints.
            sceneHost.MoveCursorAndClick(new Vector2(-2d, -3d));
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(child1));


            // First click should select the group, because it's the first node, thats not a generated node.
            sceneHost.MoveCursorAndClick(new Vector2(2d, 3d));
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nestedGroup));
            // Second click should select the direct parent of the line, because we want to move the whole geomtry of the node.
            sceneHost.MoveCursorAndClick(new Vector2(2d, 3d));
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(nestedGroup2));
            // Third click should select the line, to rearange the endpoints.
            sceneHost.MoveCursorAndClick(new Vector2(2d, 3d));
            Assert.AreEqual(expected: 1, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(child2));


        }

        [TestMethod]
        public void BoxSelection()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneHost, out RenderWindow<Vector2> renderCtrl);
            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneHost);
            snapper.IsEnabled = true;
            var scenedefaultMat = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
            Selector selector = new Selector(scenedefaultMat,scenedefaultMat);
            selector.HitTestTolerance = 1e-12;
            selector.Subscribe(sceneHost);
            selector.IsEnabled = true;

            sceneManager.Scene = new SceneNode<Vector2>();

            // The two lines span x from -2 to 2 at y = -3 and y = 3, and neither is marked
            // generated.
            var node1    = (LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2d, -3d), new Vector2(2d, -3d)),null));
            var node2    = (LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(-2d, 3d), new Vector2(2d, 3d)),null));

            sceneManager.Scene.Children.Add(node1);
            sceneManager.Scene.Children.Add(node2);


            // Cursor positions are set in viewport space, so the world corners are mapped with the
            // viewer's transform first. The outer box from (-3,-4) to (3,4) fully contains both
            // lines. The inner box from (-1,-4) to (1,4) crosses both lines without containing
            // either.
            Vector2 center = renderCtrl.SceneViewer.WorldToViewport.TransformPoint(point: new Vector2(1d, 4d));
            Vector2 outerRight = renderCtrl.SceneViewer.WorldToViewport.TransformPoint(point: new Vector2(3d, 4d));
            Vector2 outerLeft = renderCtrl.SceneViewer.WorldToViewport.TransformPoint(point: new Vector2(-3d, -4d));
            Vector2 innerLeft = renderCtrl.SceneViewer.WorldToViewport.TransformPoint(point: new Vector2(-1d, -4d));

            //Create CW selection window
            sceneHost.CursorPositionOnViewportWithoutSnap = new Vector2(outerLeft.X1, outerLeft.X2);
            sceneHost.OnSceneViewerMouseLeftButtonDown();
            // The mode is asserted after the cursor moves but before the button is released, so
            // the selector sets it while the drag is in progress.
            sceneHost.CursorPositionOnViewportWithoutSnap  = new Vector2(outerRight.X1, outerRight.X2);
            // Dragging from the lower-left to the upper-right world corner yields Overlap.
            Assert.AreEqual(expected: BoxSelectionMode.Overlap, selector.BoxSelectionState);
            sceneHost.OnSceneViewerMouseLeftButtonUp();
            // Both lines lie entirely inside the outer box, so both are selected.
            Assert.AreEqual(expected: 2, sceneManager.SelectedNodes.Count);

            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node1));
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node2));

            //Create CCW selection window
            sceneHost.CursorPositionOnViewportWithoutSnap = new Vector2(outerRight.X1, outerRight.X2);
            sceneHost.OnSceneViewerMouseLeftButtonDown();
            sceneHost.CursorPositionOnViewportWithoutSnap  = new Vector2(outerLeft.X1, outerLeft.X2);
            // Reversing the drag direction over the same box yields Intersect, which also picks
            // both fully enclosed lines.
            Assert.AreEqual(expected: BoxSelectionMode.Intersect, selector.BoxSelectionState);
            sceneHost.OnSceneViewerMouseLeftButtonUp();
            Assert.AreEqual(expected: 2, sceneManager.SelectedNodes.Count);

            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node1));
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node2));

            //Create CW Inner Selection Window
            sceneHost.CursorPositionOnViewportWithoutSnap = new Vector2(innerLeft.X1, innerLeft.X2);
            sceneHost.OnSceneViewerMouseLeftButtonDown();
            sceneHost.CursorPositionOnViewportWithoutSnap  = new Vector2(center.X1, center.X2);
            Assert.AreEqual(expected: BoxSelectionMode.Overlap, selector.BoxSelectionState);
            sceneHost.OnSceneViewerMouseLeftButtonUp();
            // In Overlap mode, lines that only cross the box are not picked. Each line runs past
            // the box's x range of -1 to 1, so nothing is selected and the earlier selection is
            // gone.
            Assert.AreEqual(expected: 0, sceneManager.SelectedNodes.Count);


            //Create CCW Inner Selection Window
            sceneHost.CursorPositionOnViewportWithoutSnap = new Vector2(center.X1, center.X2);
            sceneHost.OnSceneViewerMouseLeftButtonDown();
            sceneHost.CursorPositionOnViewportWithoutSnap  = new Vector2(innerLeft.X1, innerLeft.X2);
            Assert.AreEqual(expected: BoxSelectionMode.Intersect, selector.BoxSelectionState);
            sceneHost.OnSceneViewerMouseLeftButtonUp();
            // In Intersect mode, both lines are selected because each crosses the inner box (y =
            // -3 and 3 lie within -4 to 4), even though neither is contained.
            Assert.AreEqual(expected: 2, sceneManager.SelectedNodes.Count);
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node1));
            Assert.IsTrue(sceneManager.SelectedNodes.Contains(node2));



        }

    }
}
