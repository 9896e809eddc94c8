/*
 * Tests that changes to a scene (a node's material, or adding, removing, clearing, moving or
 * replacing children) reach the scene viewer's views and its host's redraw flag. Most tests build
 * a viewer over a root SceneNode, create the root view, then mutate the scene and inspect
 * AllSceneNodeViews or the viewer's update and recreate queues. The shared helpers build a viewer
 * with a single GeometryNodeViewer and count the views that belong to one node. A nested view type
 * enqueues its own update from inside each update, which lets a test check that an update pass
 * finishes while work is still queued.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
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
        public void MaterialChangeWillCauseViewUpdate()
        {
            // The mesher and mesh parameters are built once and reused below, so the replacement
            // material has the same settings as the first one but is a different instance.
            var curveMeshParameters = new CurveMeshParameters<Vector2>(new UniformParametricCurveMesher(1), 100);
            var curveMaterial = new CurveMaterial<Vector2>(1, new ColorBrush(Common.Colors.Colors.White), null, meshParameters: curveMeshParameters);

            var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: curveMaterial);
            var sceneViewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            sceneViewMode.SetViewers(new GeometryNodeViewer[] {new GeometryNodeViewer()}, null);

            var sceneViewer = new UnitTestSceneViewer2D(sceneViewMode)
            {
                SceneManager = new SceneManager {Scene = geometryNode}
            };

            // The root view must exist before UpdateViews can build the views for the geometry
            // node.
            sceneViewer.CreateRootView();
            sceneViewer.UpdateViews();

            Assert.IsFalse(sceneViewer.AllSceneNodeViews.IsNullOrEmpty());

            var nodeViews = sceneViewer.FindViews(geometryNode, true);
            Assert.AreEqual(1, nodeViews.Length);

            // A fresh update pass leaves nothing queued, so the assertions after the material
            // change measure only what that change caused.
            Assert.IsFalse(sceneViewer.IsViewUpdateQueued(nodeViews[0]));
            Assert.IsFalse(sceneViewer.IsViewRecreateQueued(geometryNode));

            // Change material
            curveMaterial = new CurveMaterial<Vector2>(1, new ColorBrush(Common.Colors.Colors.White), null, meshParameters: curveMeshParameters);

            // Assigning the new material instance queues the node for recreation, even though its
            // settings match the old one. The existing view is not queued for an in-place update.
            geometryNode.Material = curveMaterial;

            Assert.IsTrue(sceneViewer.IsViewRecreateQueued(geometryNode));
            Assert.IsFalse(sceneViewer.IsViewUpdateQueued(nodeViews[0]));
        }

        [TestMethod]
        public void ViewModeChangeWithViewModeWithoutGeometryViewers()
        {
            // Neither view mode gets any viewers, so switching to viewMode2 has no viewer that
            // could build a geometry view. The test passes if the object initializer below runs
            // without throwing, because it makes no assertions.
            var viewMode1 = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            var viewMode2 = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());

            var sceneViewer = new UnitTestSceneViewer2D(viewMode1)
            {
                SceneManager = new SceneManager {Scene = new SceneNode<Vector2>()},
                RenderWindowHost = new UnitTestSceneViewHost(new Size2(10,10)),
                SceneViewMode = viewMode2
            };
        }

        [TestMethod]
        public void AddingChildrenWillUpdateViews()
        {
            var sceneViewer = PrepareSceneViewer();

            var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);

            // The node is not yet part of the scene, so no view refers to it.
            AssertViewsCount(sceneViewer, geometryNode, 0);

            // The flag is reset first so that the assertion below can only pass if adding the
            // child set it again.
            sceneViewer.RenderWindowHost.NeedsRedraw = false;
            // No UpdateViews call follows, so the single view counted next must be created by the
            // collection change itself.
            sceneViewer.SceneManager.Scene.Children.Add(geometryNode);

            AssertViewsCount(sceneViewer, geometryNode, 1);
            Assert.IsTrue(sceneViewer.RenderWindowHost.NeedsRedraw);
        }

        [TestMethod]
        public void RemovingChildrenWillUpdateViews()
        {
            var sceneViewer = PrepareSceneViewer();

            var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);

            Assert.IsTrue(sceneViewer.AllSceneNodeViews.IsNullOrEmpty());

            sceneViewer.SceneManager.Scene.Children.Add(geometryNode);
            AssertViewsCount(sceneViewer, geometryNode, 1);

            sceneViewer.RenderWindowHost.NeedsRedraw = false;
            // Removing the child must drop its view right away and request a redraw.
            sceneViewer.SceneManager.Scene.Children.Remove(geometryNode);

            AssertViewsCount(sceneViewer, geometryNode, 0);
            Assert.IsTrue(sceneViewer.RenderWindowHost.NeedsRedraw);
        }

        [TestMethod]
        public void ClearingChildrenWillUpdateViews()
        {
            var sceneViewer = PrepareSceneViewer();

            var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);

            Assert.IsTrue(sceneViewer.AllSceneNodeViews.IsNullOrEmpty());


            sceneViewer.SceneManager.Scene.Children.Add(geometryNode);
            AssertViewsCount(sceneViewer, geometryNode, 1);

            sceneViewer.RenderWindowHost.NeedsRedraw = false;
            // Clear is checked separately from Remove because a clear reports the change to the
            // collection in a different way from a single removal.
            sceneViewer.SceneManager.Scene.Children.Clear();
             
            AssertViewsCount(sceneViewer, geometryNode, 0);
            Assert.IsTrue(sceneViewer.RenderWindowHost.NeedsRedraw);
        }

        [TestMethod]
        public void MovingOrReplacingGroupChildByItselfKeepsItsChildView()
        {
            var first = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);
            var second = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);
            var group = new GroupNode();
            group.Children.Add(first);
            group.Children.Add(second);
            var viewMode = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            // The group viewer is listed before the geometry viewer, so the group gets a
            // GroupNodeView whose children are views of the two rectangles.
            viewMode.SetViewers(new ISceneNodeViewer<Vector2>[] { new GroupNodeViewer<Vector2>(), new GeometryNodeViewer() }, null);
            var sceneViewer = new UnitTestSceneViewer2D(viewMode)
            {
                SceneManager = new SceneManager { Scene = new SceneNode<Vector2>(group) }
            };
            sceneViewer.CreateRootView();
            // Single fails the test unless the group has exactly one GroupNodeView.
            var groupView = sceneViewer.FindViews(group, false).OfType<GroupNodeView<Vector2>>().Single();

            // A move reports the node as both old and new item; it stays in the group, so the
            // group's view keeps one child view for it.
            group.Children.Move(0, 1);
            Assert.AreEqual(1, groupView.Children.Count(v => v.SceneNode == first));
            Assert.AreEqual(1, groupView.Children.Count(v => v.SceneNode == second));

            // A replace by the same node reports it the same way.
            group.Children[0] = group.Children[0];
            Assert.AreEqual(1, groupView.Children.Count(v => v.SceneNode == second));
            Assert.AreEqual(1, groupView.Children.Count(v => v.SceneNode == first));

            // So does a replace of the scene's own child by the same node.
            sceneViewer.SceneManager.Scene.Children[0] = group;
            // The whole viewer still holds one view of the group and one of its child, so
            // replacing a node by itself neither duplicates nor drops any views.
            AssertViewsCount(sceneViewer, group, 1);
            AssertViewsCount(sceneViewer, first, 1);
        }

        /// <summary>
        /// Counts views across the whole viewer by reference equality, because == on an interface
        /// type cannot be overloaded.
        /// </summary>
        private static void AssertViewsCount(UnitTestSceneViewer2D sceneViewer, ISceneNode<Vector2> sceneNode, int count)
        {
            Assert.AreEqual(count, sceneViewer.AllSceneNodeViews.Count(n => n.SceneNode == sceneNode));
        }

        /// <summary>
        /// Runs once before any test in the class and registers the common resource manager for
        /// ResourceValue&lt;string&gt; lookups.
        /// </summary>
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
        }

        /// <summary>
        /// Returns a viewer over an empty root node whose mode has only a geometry viewer, so nodes
        /// without a geometry get no views.
        /// </summary>
        private static UnitTestSceneViewer2D PrepareSceneViewer()
        {
            var viewMode1 = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode1.SetViewers(new GeometryNodeViewer[] { new GeometryNodeViewer() }, null);

            var sceneViewer = new UnitTestSceneViewer2D(viewMode1)
            {
                SceneManager = new SceneManager { Scene = new SceneNode<Vector2>() },
            };

            // The root view is created before a host is attached, and the host (100 by 100) is set
            // only afterwards.
            sceneViewer.CreateRootView();
             
            sceneViewer.RenderWindowHost = new UnitTestSceneViewHost(new Size2(100, 100));

            return sceneViewer;
        }

        /// <summary>
        /// Builds a root with ten rectangle children. The first five are flagged as generated and
        /// the last five are left unflagged, in that order.
        /// </summary>
        private static SceneNode<Vector2> CreateNodeWithFewGeneratedChildren()
        {
            var node = new SceneNode<Vector2>();

            for (int i = 0; i < 5; i++)
            {
                var child = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);
                child.SetIsGenerated(true);
                node.Children.Add(child);
            }

            for (int i = 0; i < 5; i++)
            {
                node.Children.Add(Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null));
            }

            return node;
        }


        /// <summary>
        /// The host's CanBeAsync is set from the parameter, so the same checks run for synchronous
        /// and asynchronous hosts.
        /// </summary>
        private static void TestRecursiveViewUpdate(bool canBeAsync)
        {
            var sceneHost = new UnitTestSceneViewHost(new Size2(1200, 800)) { CanBeAsync = canBeAsync };
            var geometry = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2), material: null);
            var viewMode1 = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(), new TextMaterial<Vector2>());
            viewMode1.SetViewers(new[] {new RecursiveGeometryNodeViewer()}, null);

            var sceneViewer = new UnitTestSceneViewer2D(viewMode1)
            {
                SceneManager = new SceneManager {Scene = new SceneNode<Vector2>(new ISceneNode<Vector2>[] {geometry})},
                RenderWindowHost = sceneHost
            };

            sceneViewer.CreateRootView();
            // Recreating after the root view exists builds the view for the geometry child, using
            // the recursive viewer.
            sceneViewer.RecreateViews();

            sceneViewer.UpdateViews();

            // The view re-enqueued itself while it was being updated, so the pass returns with
            // that entry still waiting.
            Assert.IsTrue(sceneViewer.HasViewsToUpdate());

            sceneViewer.UpdateViews();

            // A second pass behaves the same way. Each pass handles the entries that were queued
            // when it started and leaves any re-enqueued entry for the next pass, instead of
            // running without end.
            Assert.IsTrue(sceneViewer.HasViewsToUpdate());
        }

        private class RecursiveGeometryNodeView : GeometryNodeView<IGeometryView<Vector2>, Vector2>
        {
            public RecursiveGeometryNodeView(IGeometryNode<Vector2> geometryNode, ISceneNodeViewer<Vector2> sceneNodeViewer, ISceneViewer<Vector2> sceneViewer) : base(geometryNode, sceneNodeViewer, sceneViewer)
            {
            }
            
            /// <summary>
            /// The base update runs first and the view then queues itself again, so every update
            /// leaves one more update pending for the same node.
            /// </summary>
            protected override void DoUpdateViews()
            {
                base.DoUpdateViews();
                SceneViewer.EnqueViewUpdate(SceneNode);
            }
        }

        /// <summary>
        /// Adds nothing to the generic base. It only gives the base a concrete type that takes the
        /// base constructor's arguments unchanged.
        /// </summary>
        private class GeometryNodeView : GeometryNodeView<IGeometryView<Vector2>, Vector2>
        {
            public GeometryNodeView(IGeometryNode<Vector2> geometryNode, ISceneNodeViewer<Vector2> sceneNodeViewer, ISceneViewer<Vector2> sceneViewer) : base(geometryNode, sceneNodeViewer, sceneViewer)
            {
            }
        }
    }
}
