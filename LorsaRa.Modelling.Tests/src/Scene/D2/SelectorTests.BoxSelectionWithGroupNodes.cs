/*
 * Drives the 2D scene editor through simulated mouse drags and checks which top-level group nodes
 * a box selection picks. Each test builds a scene manager, editor host and render window,
 * subscribes a snapper and a selector to the host, then sets a scene of group nodes built from
 * unit line segments. Every drag is a cursor move, left button down, another cursor move, a check
 * of the selector's box mode while the button is held, then button up and a check of the manager's
 * selected nodes. The tests expect whole groups, never their child lines, to end up selected.
 */
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
    public partial class SelectorTests : TestBase
    {
        [TestMethod]
        public void BoxSelectionWithGroupNodes()
        {
            LorsaRa.Modelling.Scene.D2.SceneManager manager = null;
            LorsaRa.Modelling.Scene.D2.SceneEditorHost viewer = null;
            RenderWindow<Vector2> renderWindow = null;

            Helper.InitSceneViewer(out manager, out viewer, out renderWindow);

            var snapper = new LorsaRa.Modelling.Scene.D2.Snapper();
            snapper.Subscribe(viewer);
            snapper.IsEnabled = true;

            var material = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
            var selector = new LorsaRa.Modelling.Scene.D2.Selector(material, material);
            // A tolerance this close to zero makes hits follow the exact line geometry rather than
            // any pick margin around it.
            selector.HitTestTolerance = 1e-12;
            selector.Subscribe(viewer);
            selector.IsEnabled = true;

            manager.Scene = new SceneNode<Vector2>();
            var group1Child0 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0, 1.0 * Vector2.Unit0));
            var group1Child1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0, 0.0 * Vector2.Unit0 + 1.0 * Vector2.Unit1));
            var group1 = new GroupNode(group1Child0, group1Child1);

            // These children repeat group1's geometry, so the two groups differ only by their
            // translation.
            group1Child0 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0, 1.0 * Vector2.Unit0));
            group1Child1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0, 0.0 * Vector2.Unit0 + 1.0 * Vector2.Unit1));
            var group2 = new GroupNode(group1Child0, group1Child1);

            // After translation group1 spans x -3..-2 and y 0..1, while group2 spans x 3..4 and y
            // 0..1.
            group1.Transformation = MatrixD2.Translation(-3.0, 0.0);
            group2.Transformation = MatrixD2.Translation(3.0, 0.0);

            manager.Scene.Children.Add(group1);
            manager.Scene.Children.Add(group2);



            // Dragging from lower-left to upper-right is expected to give Overlap mode; the box x
            // -4..-1, y -1..1 fully holds group1 and none of group2.
            Helper.MoveCursor(viewer, new Vector2(-4.0, -1.0));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(-1.0, 1.0));
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            Assert.AreEqual(1, manager.SelectedNodes.Count);
            Assert.AreEqual<ISceneNode<Vector2>>(group1, manager.SelectedNodes[0]);

            Helper.MoveCursor(viewer, new Vector2(-4.0, -1.0));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(4.0, 1.0));
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            // Selection order follows the order the groups were added to the scene's children.
            Assert.AreEqual(2, manager.SelectedNodes.Count);
            Assert.AreEqual<ISceneNode<Vector2>>(group1, manager.SelectedNodes[0]);
            Assert.AreEqual<ISceneNode<Vector2>>(group2, manager.SelectedNodes[1]);

            // The reversed drag, from upper-right to lower-left, is expected to give Intersect
            // mode; a count of one shows the previous two-node selection was replaced, not
            // extended.
            Helper.MoveCursor(viewer, new Vector2(-1.0, 1.0));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(-4.0, -1.0));
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            Assert.AreEqual(1, manager.SelectedNodes.Count);
            Assert.AreEqual<ISceneNode<Vector2>>(group1, manager.SelectedNodes[0]);

            // The box x 3.2..3.5, y -0.5..0.5 crosses group2's horizontal line at y 0 without
            // containing it, yet Intersect mode still picks group2.
            Helper.MoveCursor(viewer, new Vector2(3.5, 0.5));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(3.2, -0.5));
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            Assert.AreEqual(1, manager.SelectedNodes.Count);
            Assert.AreEqual<ISceneNode<Vector2>>(group2, manager.SelectedNodes[0]);

            // The box x -1.2..2.5 lies between group1's right end at -2 and group2's left end at
            // 3, so nothing is touched and the selection drops to zero.
            Helper.MoveCursor(viewer, new Vector2(2.5, 0.5));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(-1.2, -0.5));
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            Assert.AreEqual(0, manager.SelectedNodes.Count);
        }

        [TestMethod]
        public void BoxSelection_GroupPartsOnBoxEdge_WillSelectGroupNode()
        {
            LorsaRa.Modelling.Scene.D2.SceneManager manager = null;
            LorsaRa.Modelling.Scene.D2.SceneEditorHost viewer = null;
            RenderWindow<Vector2> renderWindow = null;

            Helper.InitSceneViewer(out manager, out viewer, out renderWindow);

            var snapper = new LorsaRa.Modelling.Scene.D2.Snapper();
            snapper.Subscribe(viewer);
            snapper.IsEnabled = true;

            var material = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
            var selector = new LorsaRa.Modelling.Scene.D2.Selector(material, material);
            selector.HitTestTolerance = 1e-12;
            selector.Subscribe(viewer);
            selector.IsEnabled = true;

            manager.Scene = new SceneNode<Vector2>();
            var groupChild0 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0, 1.0 * Vector2.Unit0));
            // The second child is a parallel line at y 1, and this group has no transformation
            // set.
            var groupChild1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(0.0 * Vector2.Unit0 + 1.0 * Vector2.Unit1, 1.0 * Vector2.Unit0 + 1.0 * Vector2.Unit1));
            var group = new GroupNode(groupChild0, groupChild1);
            // The drag below works on this scene, whose only child is the group.
            manager.Scene = new SceneNode<Vector2>(group);

            // The box spans x 0.5..1.5 and y -0.5..1.5; both lines run from x 0 to 1, so each
            // crosses the box's left edge at x 0.5 and ends inside it.
            Helper.MoveCursor(viewer, new Vector2(1.5, -0.5));
            viewer.OnSceneViewerMouseLeftButtonDown();
            Helper.MoveCursor(viewer, new Vector2(0.5, 1.5));
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
            viewer.OnSceneViewerMouseLeftButtonUp();
            // The sequence comparison requires the group to be the only selected node, with
            // neither child line listed on its own.
            CollectionAssert.AreEqual(new GroupNode[] { group }, manager.SelectedNodes as System.Collections.ICollection);

        }
    }
}
