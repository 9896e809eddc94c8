/*
 * Tests the 2D scene manager: a fresh manager has a root, a bounding volume hierarchy and empty
 * selection and highlight sets, but no scene. The hierarchy indexes the assigned Scene and
 * descendants added to it later, but not other children of Root, and a token from
 * SuppressBVHRegeneration defers rebuilding until it is disposed.
 */
#pragma warning disable CS1591
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class SceneManager2DTests
    {
        [TestMethod]
        public void SceneManagerInitialization()
        {
            var mgr = new SceneManager();
            Assert.IsNotNull(mgr.Root);
            Assert.IsNull(mgr.Scene);
            Assert.IsNotNull(mgr.BoundingVolumeHierarchy);
            Assert.AreEqual(0, mgr.SelectedNodes.Count);
            Assert.AreEqual(0, mgr.HighlightedNodes.Count);
        }

        [TestMethod]
        public void SceneManagerSceneProperty()
        {
            var mgr = new SceneManager();
            var scene = new SceneNode<LorsaRa.Math.LinearAlgebra.Vector2>();
            mgr.Scene = scene;
            Assert.IsTrue(mgr.Root.Children.Contains(scene));
            // Scene is listed under Root yet its Parent stays null, keeping the root out of the
            // scene's parent chain.
            Assert.IsNull(scene.Parent);
        }

        [TestMethod]
        public void SceneManagerBVHInitialization()
        {
            var mgr = new SceneManager();
            var scene = Helper.Node2D(new Rectangle(1), null);
            mgr.Scene = scene;
            var items = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>>();
            // The always-true predicate collects every indexed node, so only membership in the
            // hierarchy is tested.
            mgr.BoundingVolumeHierarchy.AddIntersectables(items, n => true);
            Assert.IsTrue(items.Contains(scene));

            var child = Helper.Node2D(new Rectangle(2), null);
            // The child is added after Scene was assigned, and the hierarchy must pick it up
            // without Scene being reassigned.
            scene.Children.Add(child);

            items.Clear();
            mgr.BoundingVolumeHierarchy.AddIntersectables(items, n => true);
            Assert.IsTrue(items.Contains(scene));
            Assert.IsTrue(items.Contains(child));

            var otherScene = Helper.Node2D(new Rectangle(3), null);
            // This node is not in Scene's subtree, so the hierarchy must leave it out.
            mgr.Root.Children.Add(otherScene);

            items.Clear();
            mgr.BoundingVolumeHierarchy.AddIntersectables(items, n => true);
            Assert.IsTrue(items.Contains(scene));
            Assert.IsTrue(items.Contains(child));
            Assert.IsFalse(items.Contains(otherScene));
        }

        [TestMethod]
        public void SceneManagerBVHSuppress()
        {
            var mgr = new SceneManager();
            var bvh = mgr.BoundingVolumeHierarchy;
            var scene = Helper.Node2D(new Rectangle(1), null);

            // While this token is held, assigning Scene must not rebuild the hierarchy.
            var disp = mgr.SuppressBVHRegeneration();
            mgr.Scene = scene;
            var items = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>>();
            mgr.BoundingVolumeHierarchy.AddIntersectables(items, n => true);
            Assert.IsFalse(items.Contains(scene));
            disp.Dispose();

            // items is not cleared, but it held no scene before, so finding the scene now shows
            // that disposal triggered the rebuild.
            mgr.BoundingVolumeHierarchy.AddIntersectables(items, n => true);
            Assert.IsTrue(items.Contains(scene));
        }
    }
}
