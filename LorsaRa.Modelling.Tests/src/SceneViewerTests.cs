/*
 * Unit tests that attach a small 2D scene to a viewer through a SceneManager and check how the
 * viewer creates, finds and discards views. Each test sets up the same pipeline: a SceneViewMode
 * with curve and text materials, one or more GeometryNodeViewer instances, a UnitTestSceneViewer2D
 * built on that mode, and a SceneManager whose Scene is set before CreateRootView is called. The
 * assertions then query FindViews or AllSceneNodeViews to pin down how views map to scene nodes,
 * how that mapping follows later edits to the node tree, and how it follows replacement or removal
 * of the scene.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public partial class SceneViewerTests
    {
        /// <summary>
        /// Two GeometryNodeViewer instances are registered for one rectangle node, and the test
        /// expects two views, so each registered viewer is expected to contribute its own view of
        /// the node.
        /// </summary>
        [TestMethod]
        public void SceneViewerFindViews()
        {
            // Create scene node
            var sceneNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2, OriginLocation.Center), null);
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer(), new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();

            // The rectangle node becomes a child of a fresh root SceneNode, so FindViews must look
            // below the root to reach it.
            viewer.SceneManager.Scene = new SceneNode<Vector2>(sceneNode);
            // Assert viewer
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Create root view
            viewer.CreateRootView();
            // Setting the scene alone leaves the view list empty; views only appear once
            // CreateRootView runs.
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Recreate views
            viewer.RecreateViews();

            // Find views
            var views = viewer.FindViews(sceneNode, true);

            // Assert result
            Assert.AreEqual(2, views.Length);
            // Both views must refer back to the exact node instance that was queried, not to a
            // copy or to the root.
            Assert.IsTrue(views.All(v => v.SceneNode == sceneNode));
        }

        [TestMethod]
        public void SceneViewerFindDeeperViews()
        {
            // Create scene node
            var rectangleNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2, OriginLocation.Center), null);
            // The tree is empty2 -> empty1 -> rectangleNode, and only the rectangle carries
            // geometry that a GeometryNodeViewer can show.
            var empty1 = new SceneNode<Vector2>();
            var empty2 = new SceneNode<Vector2>();
            empty2.Children.Add(empty1);
            empty1.Children.Add(rectangleNode);

            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();

            // Create root
            viewer.SceneManager.Scene = empty2;
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());
            viewer.CreateRootView();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Asser results
            var views = viewer.FindViews(rectangleNode, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));

            // Querying an empty ancestor with true still yields exactly the rectangle's single
            // view, so the flag extends the search to descendants, and the empty nodes add no
            // views of their own.
            views = viewer.FindViews(empty1, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));

            views = viewer.FindViews(empty2, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));
        }

        [TestMethod]
        public void SceneViewerFindDeeper2Views()
        {
            // Create scene node
            var rectangleNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2, OriginLocation.Center), null);
            var empty1 = new SceneNode<Vector2>();
            var empty2 = new SceneNode<Vector2>();            
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();

            // Create root
            viewer.SceneManager.Scene = empty2;
            // The root view is created while empty2 has no children, before the tree is filled in.
            viewer.CreateRootView();

            // Update children
            empty2.Children.Add(empty1);
            empty1.Children.Add(rectangleNode);

            // Asser results
            var views = viewer.FindViews(rectangleNode, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));

            views = viewer.FindViews(empty1, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));

            views = viewer.FindViews(empty2, true);
            Assert.AreEqual(1, views.Length);
            Assert.IsTrue(views.All(v => v.SceneNode == rectangleNode));
        }


        /// <summary>
        /// Checks that replacing the scene swaps out the old views and that setting it to null
        /// clears them.
        /// </summary>
        [TestMethod]
        public void SceneViewerSceneChangeInvalidatesViews()
        {
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();

            // Create scene node
            viewer.SceneManager.Scene = new SceneNode<Vector2>(Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2, OriginLocation.Center), null));

            // Assert viewer
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Create root view
            viewer.CreateRootView();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Recreate views
            viewer.RecreateViews();

            // Assert views are fine
            Assert.AreEqual(1, viewer.FindViews(viewer.SceneManager.Scene.Children[0], true).Length);

            // Change scene
            viewer.SceneManager.Scene = new SceneNode<Vector2>(Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2, OriginLocation.Center), null));

            // Assert views are fine
            Assert.AreEqual(1, viewer.FindViews(viewer.SceneManager.Scene.Children[0], true).Length);
            // A count of one after the swap shows the first scene's view was dropped rather than
            // kept beside the new one.
            Assert.AreEqual(1, viewer.AllSceneNodeViews.Count());

            // Remove scene
            viewer.SceneManager.Scene = null;

            // Assert viewer
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());
        }
    }
}
