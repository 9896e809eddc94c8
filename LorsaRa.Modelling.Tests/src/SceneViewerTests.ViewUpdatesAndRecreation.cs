/*
 * Tests how a 2D scene viewer builds, filters, refreshes and rebuilds the views for scene nodes.
 * Each test sets up the same way: it makes rectangle nodes and a view mode with one
 * GeometryNodeViewer, then gives a UnitTestSceneViewer2D a SceneManager and a scene. It calls
 * CreateRootView, and most tests then call RecreateViews followed by UpdateViews so that nothing
 * is left pending. Each test then queues an update, a recreation or a scene change, and checks
 * HasViewsToUpdate and the views that exist.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Views;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using MaterialHelper = LorsaRa.Modelling.Materials.Helper;

namespace LorsaRa.Modelling.Tests
{
    public partial class SceneViewerTests
    {
        #region Public methods

        /// <summary>
        /// Checks that VisibleNodePredicate decides which nodes get views, both for nodes present
        /// when the root view is built and for a node added afterwards.
        /// </summary>
        [TestMethod]
        public void SceneViewerVisibleNodePredicateViews()
        {
            var node = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);
            var node2 = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);
            var node3 = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);
            node.Name = "SceneNode";
            node2.Name = "SceneNode2";
            node3.Name = "SceneNode3";

            var sceneManager = new SceneManager();

            var viewMode = new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);

            var viewer = new UnitTestSceneViewer2D(viewMode);

            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Vector2>(node, node2);

            // The null check lets unnamed nodes through. By name, only "SceneNode" passes, so
            // node2 and node3 are filtered out.
            viewer.VisibleNodePredicate = n => n.Name == null || n.Name == "SceneNode";

            viewer.CreateRootView();

            // node3 is added after CreateRootView, so this covers children that join a live scene.
            // Its name fails the predicate, so it should get no view.
            viewer.SceneManager.Scene.Children.Add(node3);

            // Of the three nodes, only node gets a view, and it gets exactly one.
            Assert.AreEqual(1, viewer.FindViews(node, true).Length);
            Assert.IsTrue(viewer.FindViews(node2, true).IsNullOrEmpty());
            Assert.IsTrue(viewer.FindViews(node3, true).IsNullOrEmpty());
        }

        /// <summary>
        /// Checks that EnqueViewUpdate marks a node as pending and that UpdateViews clears the
        /// queue again.
        /// </summary>
        [TestMethod]
        public void SceneViewerEnqueViewUpdate()
        {
            var node = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);

            var viewMode = new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);

            var viewer = new UnitTestSceneViewer2D(viewMode);

            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Vector2>(node);

            viewer.CreateRootView();

            // Prepare views for testing
            viewer.RecreateViews();
            // After RecreateViews and UpdateViews, nothing is pending, so the next assertion
            // isolates the effect of the enqueue call.
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());

            // Test basic views update

            viewer.EnqueViewUpdate(node);
            Assert.IsTrue(viewer.HasViewsToUpdate());

            viewer.UpdateViews();
            Assert.IsFalse(viewer.HasViewsToUpdate());
        }

        /// <summary>
        /// Runs the shared recursive-update helper with the flag set to false. The flag is the only
        /// difference from the next test.
        /// </summary>
        [TestMethod]
        public void SceneViewerRecursiveViewWithSyncViewHostUpdate()
        {
            TestRecursiveViewUpdate(false);
        }

        [TestMethod]
        public void SceneViewerRecursiveViewWithAsyncViewHostUpdate()
        {
            TestRecursiveViewUpdate(true);
        }

        /// <summary>
        /// Checks that forcing recreation of a child of the scene root drops its views at once and
        /// rebuilds them later.
        /// </summary>
        [TestMethod]
        public void SceneViewerForceRecreateViews()
        {
            var node = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);

            var viewMode = new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);

            var viewer = new UnitTestSceneViewer2D(viewMode);

            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Vector2>(node);

            viewer.CreateRootView();

            // Prepare views for testing
            viewer.RecreateViews();
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());

            // Test force recreate root view's children
            viewer.EnqueViewRecreation(node);
            Assert.IsTrue(viewer.HasViewsToUpdate());
            // EnqueViewRecreation removes the existing views at the moment it is called, not when
            // RecreateViews runs, so no scene-node views exist while the work is pending.
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Both calls are needed to empty the queue: RecreateViews rebuilds the dropped views,
            // and UpdateViews then processes them.
            viewer.RecreateViews();
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());
        }

        /// <summary>
        /// Same as the previous test, except the node is itself the scene root rather than a child
        /// of a wrapping SceneNode.
        /// </summary>
        [TestMethod]
        public void SceneViewerForceRecreateViewsFromRootChild()
        {
            var node = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);

            var viewMode = new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);

            var viewer = new UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new SceneManager();
            // The node is assigned directly as the scene, so the recreated views belong to the
            // root.
            viewer.SceneManager.Scene = node;

            viewer.CreateRootView();

            // Prepare views for testing
            viewer.RecreateViews();
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());

            // Test force recreate root view's children
            viewer.EnqueViewRecreation(node);
            Assert.IsTrue(viewer.HasViewsToUpdate());
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());

            viewer.RecreateViews();
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());
        }

        /// <summary>
        /// Checks that queued recreation and update work for a node is dropped when the node leaves
        /// the scene, and is not carried out.
        /// </summary>
        [TestMethod]
        public void SceneViewerForceRemovedNodesWillNotHaveTheirViesRecreated()
        {
            var node = NodeHelper.Node2D(new Rectangle(2, OriginLocation.LeftBottom, GeometryWithBorderModes.All), null);

            var viewMode = new SceneViewMode<Vector2>(MaterialHelper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            viewMode.SetViewers(new[] { new GeometryNodeViewer() }, null);

            var viewer = new UnitTestSceneViewer2D(viewMode);

            viewer.SceneManager = new SceneManager();
            viewer.SceneManager.Scene = new SceneNode<Vector2>(node);

            viewer.CreateRootView();

            // Prepare views for testing
            viewer.RecreateViews();
            viewer.UpdateViews();

            Assert.IsFalse(viewer.HasViewsToUpdate());

            // Test removed scene nodes have their views cleared instead of recreated

            viewer.EnqueViewRecreation(node);
            // Both a recreation and an update are queued for the same node before the scene is
            // removed.
            viewer.EnqueViewUpdate(node);

            Assert.IsTrue(viewer.HasViewsToUpdate());
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Replacing the scene with null clears the pending work. HasViewsToUpdate becomes
            // false without any call to RecreateViews or UpdateViews.
            viewer.SceneManager.Scene = null;
            Assert.IsFalse(viewer.HasViewsToUpdate());
        }
        #endregion
    }
}
