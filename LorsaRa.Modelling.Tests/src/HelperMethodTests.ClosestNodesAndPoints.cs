/*
 * Tests the scene-node helpers that choose, from hit points recorded per node, which node, point
 * or index a ray from a start position reports, and the helper that gives one node's global
 * bounding box. Each test builds a small list of nodes paired with PointIntersection hits on the y
 * axis, calls one helper overload and asserts the winner. After the first test, the selection
 * tests use two hits whose distances from the start differ by 1. Each runs once with maxDifference
 * above that gap and once below it, and the expected winner flips from the farther hit to the
 * nearer one.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Helper = LorsaRa.Modelling.Scene.Nodes.Helper;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests
{
    public partial class HelperMethodTests
    {
        [TestMethod]
        public void ClosestNode()
        {
            var node1 = new SceneNode<Vector3>();
            var node2 = new SceneNode<Vector3>();
            var node3 = new SceneNode<Vector3>();

            // Each hit has a second vector: node1's is zero, node2's is all NaN and node3's is
            // (0,1,0). From (0,2,0) heading (0,-1,0), the distances are 1.5, 1 and 2.
            var collection = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>>
            {
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(node1, new PointIntersection<Vector3>(new Vector3(0, 0.5, 0), new Vector3(0, 0, 0))),
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(node2, new PointIntersection<Vector3>(new Vector3(0, 1, 0), new Vector3(double.NaN, double.NaN, double.NaN))),
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(node3, new PointIntersection<Vector3>(new Vector3(0, 0, 0), new Vector3(0, 1, 0))),
            };

            var maxDifferenceStart = new Vector3(0, 2, 0);
            var maxDifferenceDir = new Vector3(0, -1, 0);
            var maxDifference = 0.1;

            var incoming = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>();
            var result = Modelling.Scene.Nodes.Helper.ClosestNode(collection, maxDifferenceStart, maxDifferenceDir, maxDifference, ref incoming);

            // node2 holds the nearest hit, at distance 1, and is the expected result even though
            // its second vector is NaN.
            Assert.AreEqual(node2, result.Key);
            // The ref argument is expected to hold node3, the only entry whose second vector is
            // finite, non-zero and opposite the ray direction.
            Assert.AreEqual(node3, incoming.Key);
        }

        [TestMethod]
        public void ClosestNodeMinDifference()
        {
            var nodeMin = new SceneNode<Vector3>();
            var nodeMinDifference = new SceneNode<Vector3>();

            var collection = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>>
            {
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(nodeMin, new PointIntersection<Vector3>(new Vector3(0, 0, 0), new Vector3(0, 1, 0))),
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(nodeMinDifference, new PointIntersection<Vector3>(new Vector3(0, 1, 0), new Vector3(0, 1, 0))),
            };

            // From (0,100,0) the hits lie at distances 100 and 99. Their gap of 1 is within
            // maxDifference 2, so nodeMin, the farther hit, is expected both as the result and
            // through the ref argument.
            var rayStart = new Vector3(0, 100, 0);
            var rayEnd = new Vector3(0, -1, 0);
            var maxDifference = 2.0;

            var incoming = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>();
            var result = Modelling.Scene.Nodes.Helper.ClosestNode(collection, rayStart, rayEnd, maxDifference, ref incoming);

            Assert.AreEqual(nodeMin, result.Key);
            Assert.AreEqual(nodeMin, incoming.Key);

            // From (0,2,0) the distances are 2 and 1. The gap of 1 exceeds the bound of 0.5, so
            // the nearer nodeMinDifference is expected.
            rayStart = new Vector3(0, 2, 0);
            // Resetting incoming before reuse makes the next assertions reflect only the second
            // call, not the value left by the first.
            incoming = new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>();
            result = Modelling.Scene.Nodes.Helper.ClosestNode(collection, rayStart, rayEnd, 0.5, ref incoming);

            Assert.AreEqual(nodeMinDifference, result.Key);
            Assert.AreEqual(nodeMinDifference, incoming.Key);
        }

        [TestMethod]
        public void ClosestIncomingNode()
        {
            var node1 = new SceneNode<Vector3>();
            var node2 = new SceneNode<Vector3>();

            // Same data as the previous test, but each node carries an array of hits and the
            // helper returns only the node.
            var collection = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>>
            {
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>(node1, new []{  new PointIntersection<Vector3>(new Vector3(0, 0, 0), new Vector3(0, 1, 0))}),
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>(node2,new []{  new PointIntersection<Vector3>(new Vector3(0, 1, 0), new Vector3(0, 1, 0))}),
            };

            var rayStart = new Vector3(0, 100, 0);
            var rayEnd = new Vector3(0, -1, 0);
            var maxDifference = 2.0;

            var incoming = Modelling.Scene.Nodes.Helper.ClosestIncomingNode(collection, rayStart, rayEnd, maxDifference);

            Assert.AreEqual(node1, incoming);

            rayStart = new Vector3(0, 2, 0);
            incoming = Modelling.Scene.Nodes.Helper.ClosestIncomingNode(collection, rayStart, rayEnd, 0.5);

            Assert.AreEqual(node2, incoming);
        }

        [TestMethod]
        public void ClosestPoint()
        {
            var nodeMin = new SceneNode<Vector3>();
            var nodeMinDifference = new SceneNode<Vector3>();

            var collection = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>>
            {
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>(nodeMin,
                    new[] { new PointIntersection<Vector3>(new Vector3(0, 0, 0), new Vector3(0, 1, 0)) }),
                new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>(nodeMinDifference,
                    new[] { new PointIntersection<Vector3>(new Vector3(0, 1, 0), new Vector3(0, 1, 0)) }),
            };

            var rayStart = new Vector3(0, 100, 0);
            var maxDifference = 2.0;

            // No direction is passed, and the helper returns the hit position itself, compared
            // within 1e-12.
            var result = Modelling.Scene.Nodes.Helper.ClosestPoint<Vector3>(collection, rayStart, maxDifference);

            MathHelper.AssertAreEqual(new Vector3(0, 0, 0), result, 1e-12);

            // From (0,2,0) the gap between 2 and 1 exceeds 0.5, so the nearer point (0,1,0)
            // replaces the origin.
            rayStart = new Vector3(0, 2, 0);
            result = Modelling.Scene.Nodes.Helper.ClosestPoint<Vector3>(collection, rayStart, 0.5);

            MathHelper.AssertAreEqual(new Vector3(0, 1, 0), result, 1e-12);
        }

        [TestMethod]
        public void ClosestNodeMinDifferenceD2()
        {
            var nodeMin = new SceneNode<Vector2>();
            var nodeMinDifference = new SceneNode<Vector2>();

            // Two-dimensional variant whose hits are built from a position alone.
            var collection = new List<KeyValuePair<ISceneNode<Vector2>, PointIntersection<Vector2>[]>>
            {
                new KeyValuePair<ISceneNode<Vector2>, PointIntersection<Vector2>[]>(nodeMin,
                    new[] { new PointIntersection<Vector2>(new Vector2(0, 0)) }),
                new KeyValuePair<ISceneNode<Vector2>, PointIntersection<Vector2>[]>(nodeMinDifference,
                    new[] { new PointIntersection<Vector2>(new Vector2(0, 1)) }),
            };

            var rayStart = new Vector2(0, 100);
            var maxDifference = 2.0;

            var result = Modelling.Scene.Nodes.Helper.ClosestNode<Vector2>(collection, rayStart, maxDifference);

            Assert.AreEqual(nodeMin, result);

            // The start stays at (0,100). Only the bound drops from 2 to 0.5, and that alone
            // switches the expected node from the farther nodeMin to the nearer nodeMinDifference.
            result = Modelling.Scene.Nodes.Helper.ClosestNode<Vector2>(collection, rayStart, 0.5);

            Assert.AreEqual(nodeMinDifference, result);
        }

        [TestMethod]
        public void IndexOfClosestPoint()
        {
            var points = new List<PointIntersection<Vector3>>
            {
                new PointIntersection<Vector3>(new Vector3(0, 0, 0)),   //0
                new PointIntersection<Vector3>(new Vector3(0, 1, 0)),    //1
            };

            var rayStart = new Vector3(0, 2, 0);
            var maxDifference = 2.0;

            // From (0,2,0) the distances are 2 and 1. Their gap fits within 2, so index 0, the
            // farther point, is expected, and with 0.5 index 1 is expected.
            var result = Modelling.Scene.Nodes.Helper.IndexOfClosestPoint<Vector3>(points, rayStart, maxDifference);

            Assert.AreEqual(0, result);

            result = Modelling.Scene.Nodes.Helper.IndexOfClosestPoint<Vector3>(points, rayStart, 0.5);

            Assert.AreEqual(1, result);
        }

        [TestMethod]
        public void GetGlobalBoundingBoxOfThisNodeD3()
        {
            var parent = Modelling.Scene.Nodes.Helper.Node3D<Cuboid>(new Cuboid(1));
            var children = Modelling.Scene.Nodes.Helper.Node3D<Cuboid>(new Cuboid(1));
            // Each node is translated on its own before the child is attached. The expected
            // corners show that Cuboid(1) is a box of edge 1 centred on its node's origin.
            parent.Transform(MatrixD3.Translation(1, 0, 0));
            children.Transform(MatrixD3.Translation(2, 0, 0));
            parent.Children.Add(children);

            var parentBB = Modelling.Scene.Nodes.Helper.GetGlobalBoundingBoxOfThisNode(parent);
            var childrenBB = Modelling.Scene.Nodes.Helper.GetGlobalBoundingBoxOfThisNode(children);

            // The parent's box spans x 0.5 to 1.5, its own translation of 1 only, so the child's
            // geometry is not merged into it.
            MathHelper.AssertAreEqual(new Vector3(0.5, -0.5, -0.5), parentBB.MinCorner, 1e-12);
            MathHelper.AssertAreEqual(new Vector3(1.5, 0.5, 0.5), parentBB.MaxCorner, 1e-12);
            // The child's box spans x 2.5 to 3.5, its own translation of 2 rather than 1 plus 2,
            // so the parent's transform is not composed into it.
            MathHelper.AssertAreEqual(new Vector3(2.5, -0.5, -0.5), childrenBB.MinCorner, 1e-12);
            MathHelper.AssertAreEqual(new Vector3(3.5, 0.5, 0.5), childrenBB.MaxCorner, 1e-12);
        }
    }
}
