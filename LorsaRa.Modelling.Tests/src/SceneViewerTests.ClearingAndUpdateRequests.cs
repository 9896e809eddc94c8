/*
 * Unit tests check how a 2D scene viewer keeps its node views in step with a changing scene tree.
 * Each test builds its own view mode with a curve material and a text material, registers a
 * geometry node viewer, wraps it in a test viewer and gives that viewer a fresh scene manager, so
 * no state is shared between tests. The tests then change the tree by adding, clearing or
 * re-attaching children, or by editing node names and geometry. They assert on the views found,
 * the total view count, the update request event and the view update queue.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    public partial class SceneViewerTests
    {
        /// <summary>
        /// The generated child is placed in the highlighted and selected sets before it joins the
        /// scene, so the view made for it must read both states from the manager when it is
        /// created.
        /// </summary>
        [TestMethod]
        public void ViewerViewNewGeneratedChildIsHighlightedAndSelected()
        {
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new Modelling.Scene.Materials.TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new Modelling.Scene.UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new Modelling.Scene.D2.SceneManager();
            viewer.SceneManager.Scene = new Modelling.Scene.Nodes.SceneNode<Vector2>();
            viewer.CreateRootView();
            // Views are rebuilt before the child exists, so the child's view can only come from
            // the viewer reacting to the later Children.Add.
            viewer.RecreateViews();
            // add a new node
            var child = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);
            Modelling.Scene.Nodes.Helper.SetIsGenerated(child, true);

            viewer.SceneManager.HighlightedNodes.Add(child);

            viewer.SceneManager.SelectedNodes.Add(child);

            viewer.SceneManager.Scene.Children.Add(child);

            // Exactly one view is expected, so attaching a node that is already highlighted and
            // selected must not produce a second view.
            var views = viewer.FindViews(child, true);
            Assert.AreEqual(1, views.Length);
            foreach (var view in views)
            {
                Assert.IsTrue(view.IsHighlighted);
                Assert.IsTrue(view.IsSelected);
            }
        }

        /// <summary>
        /// The child sits two levels below the scene, inside two wrapper nodes, so clearing the
        /// scene's direct children has to remove views for the whole nested subtree.
        /// </summary>
        [TestMethod]
        public void SceneChildrenCleared()
        {
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new Modelling.Scene.Materials.TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new Modelling.Scene.UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new Modelling.Scene.D2.SceneManager();
            var child = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);
            viewer.SceneManager.Scene = new Modelling.Scene.Nodes.SceneNode<Vector2>(new ISceneNode<Vector2>[] { new Modelling.Scene.Nodes.SceneNode<Vector2>(new ISceneNode<Vector2>[] { child }) });
            // A scene is assigned but no views exist yet, so views appear only once CreateRootView
            // is called.
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());
            viewer.CreateRootView();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());
            // update/create views
            viewer.RecreateViews();

            Assert.AreEqual(1, viewer.FindViews(child, true).Length);
            viewer.SceneManager.Scene.Children.Clear();
            // check
            Assert.AreEqual(0, viewer.FindViews(child, true).Length);
            // A total of zero shows that the wrapper levels lost their views too, not only the
            // child.
            Assert.AreEqual(0, viewer.AllSceneNodeViews.Count());
        }

        /// <summary>
        /// Nodes are added under the manager's Root rather than assigned as Scene, and the views
        /// are then dropped through ClearOneByOne instead of Clear.
        /// </summary>
        [TestMethod]
        public void RootChildrenCleared()
        {
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new Modelling.Scene.Materials.TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new Modelling.Scene.UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new Modelling.Scene.D2.SceneManager();
            var child = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);
            viewer.SceneManager.Root.Children.Add(new Modelling.Scene.Nodes.SceneNode<Vector2>(new ISceneNode<Vector2>[] { new Modelling.Scene.Nodes.SceneNode<Vector2>(new ISceneNode<Vector2>[] { child }) }));
            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());
            viewer.CreateRootView();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());
            
            // No RecreateViews call comes first, so the single view here was built by
            // CreateRootView for the nested subtree.
            AssertViewsCount(viewer, child, 1);

            viewer.SceneManager.Root.Children.ClearOneByOne();
            AssertViewsCount(viewer, child, 0);
            // check
            Assert.AreEqual(0, viewer.AllSceneNodeViews.Count());
        }

        /// <summary>
        /// The tree is child2, then child, then two rectangle nodes. The test detaches and
        /// re-attaches parts of it to check that only nodes inside the viewed tree raise update
        /// requests.
        /// </summary>
        [TestMethod]
        public void SceneViewerUpdateRequestEvent()
        {
            var sphere1 = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);
            var sphere2 = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);
            var child = new SceneNode<Vector2>();
            var child2 = new SceneNode<Vector2>();
            child2.Children.Add(child);
            child.Children.Add(sphere1);
            child.Children.Add(sphere2);

            var manager = new Modelling.Scene.D2.SceneManager();
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new Modelling.Scene.Materials.TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new Modelling.Scene.UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new Modelling.Scene.D2.SceneManager();
            viewer.SceneManager.Scene = child2;

            // The handler only sets this captured flag, and each assertion reads it right after
            // the change, so the event must fire synchronously.
            bool requestCalled = false;
            viewer.UpdateRequestEvent += (s, e) =>
            {
                requestCalled = true;
            };


            Assert.IsTrue(viewer.AllSceneNodeViews.IsNullOrEmpty());
            viewer.CreateRootView();
            viewer.UpdateViews();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());

            // Building and updating views must not by itself ask for an update.
            Assert.IsFalse(requestCalled);

            sphere1.Name = "1";
            Assert.IsTrue(requestCalled);

            // The flag is reset after Clear, because removing children may raise a request of its
            // own, and that would hide the result of the rename that follows.
            child2.Children.Clear();
            requestCalled = false;

            // With child detached, sphere1 is outside the viewed tree, so renaming it must not
            // raise the event.
            sphere1.Name = "2";
            Assert.IsFalse(requestCalled);

            // Re-attaching the same subtree has to bring back change notifications from sphere1.
            child2.Children.Add(child);
            requestCalled = false;

            sphere1.Name = "3";
            Assert.IsTrue(requestCalled);

            // This time sphere1 is cut off one level deeper, directly from its parent child, and
            // it must go silent in the same way.
            child.Children.Clear();
            requestCalled = false;

            sphere1.Name = "2";
            Assert.IsFalse(requestCalled);

        }

        [TestMethod]
        public void GeometryChangeWillCauseViewUpdate()
        {
            var sphere1 = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2.0, OriginLocation.Center, GeometryWithBorderModes.All), null);

            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new Modelling.Scene.Materials.TextMaterial<Vector2>());
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);
            var viewer = new Modelling.Scene.UnitTestSceneViewer2D(viewMode);
            viewer.SceneManager = new Modelling.Scene.D2.SceneManager();
            viewer.SceneManager.Scene = sphere1;

            viewer.CreateRootView();
            viewer.UpdateViews();
            Assert.IsFalse(viewer.AllSceneNodeViews.IsNullOrEmpty());
            var nodeViews = viewer.FindViews(sphere1, true);
            Assert.AreEqual(1, nodeViews.Length);
            // Right after UpdateViews nothing is pending for the node's view.
            Assert.IsFalse(viewer.IsViewUpdateQueued(nodeViews[0]));

            var geometry = sphere1.Geometry;
            // The geometry object is changed in place through its HalfSize property, not replaced
            // on the node, and that alone has to queue an update for the node's view.
            geometry.HalfSize *= 2.0;
            Assert.IsTrue(viewer.IsViewUpdateQueued(nodeViews[0]));
        }
    }
}
