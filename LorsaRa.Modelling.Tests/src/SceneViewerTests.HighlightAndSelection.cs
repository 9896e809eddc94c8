/*
 * Tests that a 2D scene viewer keeps each view's IsHighlighted and IsSelected flags in step with
 * the scene manager's HighlightedNodes and SelectedNodes collections. Each test builds a view mode
 * with one GeometryNodeViewer and gives it to a UnitTestSceneViewer2D. It then attaches a
 * SceneManager with an empty scene, builds the views, and adds a rectangle node. After each change
 * to a collection, it fetches the views again with FindViews and checks the flags. The cases are
 * add, clear, add-then-remove, and a batch of silent changes followed by an explicit reset; the
 * last test also selects a parent and its child.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Events;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    public partial class SceneViewerTests
    {
        [TestMethod]
        public void ViewerViewIsHighlighted()
        {
            // The view mode gets a 2D curve material and a text material, and SetViewers registers
            // one GeometryNodeViewer with a null second argument.
            var viewMode = new SceneViewMode<Math.LinearAlgebra.Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Math.LinearAlgebra.Vector2>());
            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            // The scene manager and its scene are assigned before CreateRootView and
            // RecreateViews, so the views are built against this scene.
            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Math.LinearAlgebra.Vector2>();
            viewer.CreateRootView();
            viewer.RecreateViews();

            // The node is added after the views exist, so its view must come from the viewer
            // reacting to the change in Children, not from the initial build.
            var node = Modelling.Scene.Nodes.Helper.Node2D(new Math.LinearAlgebra.Geometry.D2.Rectangle(2), null);
            Modelling.Scene.Nodes.Helper.SetIsGenerated(node, true);
            viewer.SceneManager.Scene.Children.Add(node);
            viewer.SceneManager.HighlightedNodes.Add(node);

            // Each check expects exactly one view for the node, so the flag assertions read that
            // single view.
            var views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views[0].IsHighlighted);

            viewer.SceneManager.HighlightedNodes.Clear();
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsFalse(views[0].IsHighlighted);

            // Adding and then removing the node must leave the flag false, so a removal has to
            // undo an earlier highlight.
            viewer.SceneManager.HighlightedNodes.Add(node);
            viewer.SceneManager.HighlightedNodes.Remove(node);
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsFalse(views[0].IsHighlighted);

            // While notifications are suppressed, the Clear and Add happen without the viewer
            // being told; the view only becomes highlighted once OnItemsReset announces a reset
            // after the block ends.
            using (viewer.SceneManager.HighlightedNodes.SuppressChangeNotifications())
            {
                viewer.SceneManager.HighlightedNodes.Clear();
                viewer.SceneManager.HighlightedNodes.Add(node);
            }
            viewer.SceneManager.HighlightedNodes.OnItemsReset();
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views[0].IsHighlighted);
        }

        /// <summary>
        /// Same sequence as the highlight test, run against SelectedNodes and IsSelected.
        /// </summary>
        [TestMethod]
        public void ViewerViewIsSelected()
        {
            var viewMode = new SceneViewMode<Math.LinearAlgebra.Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Math.LinearAlgebra.Vector2>());
            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Math.LinearAlgebra.Vector2>();
            viewer.CreateRootView();
            viewer.RecreateViews();

            var node = Modelling.Scene.Nodes.Helper.Node2D(new Math.LinearAlgebra.Geometry.D2.Rectangle(2), null);
            Modelling.Scene.Nodes.Helper.SetIsGenerated(node, true);
            viewer.SceneManager.Scene.Children.Add(node);
            viewer.SceneManager.SelectedNodes.Add(node);

            var views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views[0].IsSelected);

            viewer.SceneManager.SelectedNodes.Clear();
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsFalse(views[0].IsSelected);

            viewer.SceneManager.SelectedNodes.Add(node);
            viewer.SceneManager.SelectedNodes.Remove(node);
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsFalse(views[0].IsSelected);

            // Silent Clear and Add, then an explicit reset; the view must end up selected.
            using (viewer.SceneManager.SelectedNodes.SuppressChangeNotifications())
            {
                viewer.SceneManager.SelectedNodes.Clear();
                viewer.SceneManager.SelectedNodes.Add(node);
            }
            viewer.SceneManager.SelectedNodes.OnItemsReset();
            views = viewer.FindViews(node, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views[0].IsSelected);
        }

        /// <summary>
        /// Selection with a parent and child: selecting the parent also marks the child's view, and
        /// a child that is selected in its own right stays selected after the parent is removed.
        /// </summary>
        [TestMethod]
        public void ViewerViewIsSelectedWithHierarchy()
        {
            var viewMode = new SceneViewMode<Math.LinearAlgebra.Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Math.LinearAlgebra.Vector2>());
            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Math.LinearAlgebra.Vector2>();
            viewer.CreateRootView();
            viewer.RecreateViews();

            // The child is attached to the parent before the parent joins the scene, and only the
            // child is marked as generated.
            var parentNode = Modelling.Scene.Nodes.Helper.Node2D(new Math.LinearAlgebra.Geometry.D2.Rectangle(2), null);
            var node = Modelling.Scene.Nodes.Helper.Node2D(new Math.LinearAlgebra.Geometry.D2.Rectangle(2), null);
            Modelling.Scene.Nodes.Helper.SetIsGenerated(node, true);
            parentNode.Children.Add(node);
            viewer.SceneManager.Scene.Children.Add(parentNode);

            // FindViews on the parent with true returns two views here, the parent's and the
            // child's, and neither starts selected.
            var views = viewer.FindViews(parentNode, true);
            Assert.AreEqual(2, views.Length);
            Assert.IsFalse(views[0].IsSelected);
            Assert.IsFalse(views[1].IsSelected);

            // Only the parent is in SelectedNodes, yet both views report selected.
            viewer.SceneManager.SelectedNodes.Add(parentNode);
            views = viewer.FindViews(parentNode, true);
            Assert.AreEqual(2, views.Length);
            Assert.IsTrue(views[0].IsSelected);
            Assert.IsTrue(views[1].IsSelected);

            // Adding the child as well changes neither flag, since both are already selected.
            viewer.SceneManager.SelectedNodes.Add(node);
            views = viewer.FindViews(parentNode, true);
            Assert.AreEqual(2, views.Length);
            Assert.IsTrue(views[0].IsSelected);
            Assert.IsTrue(views[1].IsSelected);

            // After the parent is removed, its view is deselected, but the second view stays
            // selected because the child is still in SelectedNodes.
            viewer.SceneManager.SelectedNodes.Remove(parentNode);
            views = viewer.FindViews(parentNode, true);
            Assert.AreEqual(2, views.Length);
            Assert.IsFalse(views[0].IsSelected);
            Assert.IsTrue(views[1].IsSelected);
        }
    }
}
