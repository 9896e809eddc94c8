/*
 * Tests that highlight and selection state held by a scene manager reaches the views of scene
 * nodes. Each test builds a 2D view mode with one geometry node viewer, gives a
 * UnitTestSceneViewer2D its own SceneManager, sets the scene and calls CreateRootView then
 * RecreateViews before any node is marked. Views are then looked up with FindViews, and each node
 * is expected to have exactly one view. The cases are: marking a group marks the views of its
 * descendants, clearing the sets unmarks them, a node marked before it joins the scene gets a
 * marked view, and a generated child follows its marked parent.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Materials;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using MaterialHelper = LorsaRa.Modelling.Materials.Helper;

namespace LorsaRa.Modelling.Tests
{
    public partial class SceneViewerTests
    {
        [TestMethod]
        public void ViewerViewIsHighlightedAndIsSelectedPropagationToGroupNodeChildren()
        {
            // The outer group gets five rectangle children at indices 0 to 4, and the inner group
            // is added after them at index 5, so the loops below over i from 0 to 4 only reach
            // rectangles.
            GroupNode outerGroup = new GroupNode();
            for (int i = 0; i < 5; ++i) 
            {
                outerGroup.Children.Add(NodeHelper.Node2D(new Rectangle(2)));
            }

            GroupNode innerGroup = new GroupNode();
            {
                for (int i = 0; i < 5; ++i)
                {
                    innerGroup.Children.Add(NodeHelper.Node2D(new Rectangle(2)));
                }
            }
            outerGroup.Children.Add(innerGroup);

            var sm = new SceneManager();

            SceneViewMode<Vector2> viewMode =
                new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            // Only a geometry viewer is registered, which is why each rectangle node is expected
            // to produce exactly one view.
            viewMode.SetViewers(new GeometryNodeViewer[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode)
            {
                SceneManager = new SceneManager(),
            };
            viewer.SceneManager.Scene = new SceneNode<Vector2>(outerGroup);
            // Views exist before either set changes, so the asserts check that later set changes
            // reach views that are already built.
            viewer.CreateRootView();
            viewer.RecreateViews();
            // Only the outer group is marked; no rectangle node is ever added to either set, so
            // every true flag below must come from the group.
            viewer.SceneManager.HighlightedNodes.Add(outerGroup);
            viewer.SceneManager.SelectedNodes.Add(outerGroup);

            for (int i = 0; i < 5; ++i)
            { 
                ISceneNodeView<Vector2>[] found0 = viewer.FindViews(outerGroup.Children[i], true);
                Assert.AreEqual(1, found0.Length);
                foreach (ISceneNodeView<Vector2> view in found0)
                {
                    Assert.IsTrue(view.IsHighlighted);
                    Assert.IsTrue(view.IsSelected);
                }
            }
            // These rectangles sit two levels below the marked group, so the marking has to pass
            // through the nested inner group as well.
            for (int i = 0; i < 5; ++i)
            { 
                ISceneNodeView<Vector2>[] found1 = viewer.FindViews(innerGroup.Children[i], true);
                Assert.AreEqual(1, found1.Length);
                foreach (ISceneNodeView<Vector2> view in found1)
                {
                    Assert.IsTrue(view.IsHighlighted);
                    Assert.IsTrue(view.IsSelected);
                }
            }

            // Clearing both sets must reset every descendant view, checked by the same two loops
            // as above.
            viewer.SceneManager.HighlightedNodes.Clear();
            viewer.SceneManager.SelectedNodes.Clear();

            for (int i = 0; i < 5; ++i)
            { 
                ISceneNodeView<Vector2>[] found0 = viewer.FindViews(outerGroup.Children[i], true);
                Assert.AreEqual(1, found0.Length);
                foreach (ISceneNodeView<Vector2> view in found0)
                {
                    Assert.IsFalse(view.IsHighlighted);
                    Assert.IsFalse(view.IsSelected);
                }
            }
            for (int i = 0; i < 5; ++i)
            { 
                ISceneNodeView<Vector2>[] found1 = viewer.FindViews(innerGroup.Children[i], true);
                Assert.AreEqual(1, found1.Length);
                foreach (ISceneNodeView<Vector2> view in found1)
                {
                    Assert.IsFalse(view.IsHighlighted);
                    Assert.IsFalse(view.IsSelected);
                }
            }
        }

        [TestMethod]
        public void ViewerViewNewNodeIsHighlightedAndSelected()
        {
            SceneViewMode<Vector2> viewMode =
                new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new GeometryNodeViewer[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode)
            {
                SceneManager = new SceneManager(),
            };
            viewer.SceneManager.Scene = new SceneNode<Vector2>();
            viewer.CreateRootView();
            viewer.RecreateViews();
            // The node is added to both sets before it belongs to the scene, so its view, created
            // when it is added to Children, must read the existing state.
            var newNode = NodeHelper.Node2D(new Rectangle(2));
            viewer.SceneManager.HighlightedNodes.Add(newNode);
            viewer.SceneManager.SelectedNodes.Add(newNode);
            viewer.SceneManager.Scene.Children.Add(newNode);
            var views = viewer.FindViews(newNode, true);
            Assert.AreEqual(1, views.Length);
            foreach (ISceneNodeView<Vector2> view in views)
            {
                Assert.IsTrue(view.IsHighlighted);
                Assert.IsTrue(view.IsSelected);
            }
        }

        [TestMethod]
        public void ViewerViewNewGeneratedChildIsHighlightedAndSelectedBecauseParentIs()
        {
            SceneViewMode<Vector2> viewMode =
                new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new GeometryNodeViewer[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode)
            {
                SceneManager = new SceneManager(),
            };
            viewer.SceneManager.Scene = new SceneNode<Vector2>();
            viewer.CreateRootView();
            viewer.RecreateViews();
            var newNode = NodeHelper.Node2D(new Rectangle(2));
            // This node is never put in either set; only the scene root is marked, so the asserts
            // rely on the generated flag making the new child follow its parent.
            NodeHelper.SetIsGenerated(newNode, true);
            viewer.SceneManager.HighlightedNodes.Add(viewer.SceneManager.Scene);
            viewer.SceneManager.SelectedNodes.Add(viewer.SceneManager.Scene);
            // The node is added after the root is marked, so its view is created with the root
            // already highlighted and selected.
            viewer.SceneManager.Scene.Children.Add(newNode);
            var views = viewer.FindViews(newNode, true);
            Assert.AreEqual(1, views.Length);
            foreach (ISceneNodeView<Vector2> view in views)
            {
                Assert.IsTrue(view.IsHighlighted);
                Assert.IsTrue(view.IsSelected);
            }
        }
    }
}
