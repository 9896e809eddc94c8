/*
 * Tests a bounding volume hierarchy built over 2D scene nodes. Each node is passed in together
 * with a parallel list of its global bounding-box corners. The build tests place 40 small
 * rectangles along the x axis, pass 10 as a third argument, and check the exact tree shape, the
 * leaf data ranges and the node boxes. The query tests place 10 rectangles on a diagonal and check
 * that point, ray, box and predicate queries return one, none or all of them. Each query reuses
 * one result list, which is cleared before every call so a count reflects only that query.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Helper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests
{
	[TestClass]
	public class BoundindVolumeHierarchy2DTests
	{
		/// <summary>
		/// With no items and no bounds, the hierarchy must report IsEmpty.
		/// </summary>
		[TestMethod]
		public void BuildingVolumeHierarchyIsEmpty()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			Assert.IsTrue(new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2).IsEmpty);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyOrderedBuild()
		{
			var list = new List<ISceneNode<Vector2>>();
			// Holds one min/max corner pair per node, in the same order as the node list, so entry
			// i describes node i.
			var list2 = new List<PointTuple<Vector2>>();
			for (var i = 0; i < 40; i++)
			{
				// The asserted root corners show that Rectangle(0.1) spans ±0.05 about the origin.
				// Translating by i moves node i to x in [i-0.05, i+0.05], so the nodes never
				// overlap and arrive already sorted by x.
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(0.1), null);
				geometryNode.Transform(MatrixD2.Translation(new Vector2(i, 0)));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			// With third argument 10, the 40 items end up in four leaves of 10 after two halvings
			// (40 to 20 to 10), as the asserts below require. A third level would fail the IsNull
			// checks.
			BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2>.Node root = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2, 10).GetRoot();
			Assert.IsNotNull(root);
			Assert.IsNotNull(root.Left);
			Assert.IsNotNull(root.Right);
			Assert.IsNotNull(root.Left.Left);
			Assert.IsNotNull(root.Left.Right);
			Assert.IsNotNull(root.Right.Left);
			Assert.IsNotNull(root.Right.Right);
			Assert.IsNull(root.Left.Left.Left);
			Assert.IsNull(root.Left.Left.Right);
			Assert.IsNull(root.Left.Right.Left);
			Assert.IsNull(root.Left.Right.Right);
			Assert.IsNull(root.Right.Left.Left);
			Assert.IsNull(root.Right.Left.Right);
			Assert.IsNull(root.Right.Right.Left);
			Assert.IsNull(root.Right.Right.Right);
			// Inner nodes carry no data range, so both start and count are 0. Only leaves index
			// into the data array.
			AssertNoData(root);
			AssertNoData(root.Left);
			AssertNoData(root.Right);
			// Leaves cover consecutive slices of the data array, left to right: 0-9, 10-19, 20-29,
			// 30-39.
			Assert.AreEqual(0, root.Left.Left.DataStartIndex);
			Assert.AreEqual(10, root.Left.Right.DataStartIndex);
			Assert.AreEqual(20, root.Right.Left.DataStartIndex);
			Assert.AreEqual(30, root.Right.Right.DataStartIndex);
			Assert.AreEqual(10, root.Left.Left.DataCount);
			Assert.AreEqual(10, root.Left.Right.DataCount);
			Assert.AreEqual(10, root.Right.Left.DataCount);
			Assert.AreEqual(10, root.Right.Right.DataCount);
			// The root spans from node 0's min (0-0.05) to node 39's max (39+0.05).
			AssertBoundingBox(new Vector2(-0.05, -0.05), new Vector2(39.05, 0.05), root);
			AssertBoundingBox(new Vector2(-0.05, -0.05), new Vector2(19.05, 0.05), root.Left);
			// The right child starts at 19.95 = 20-0.05, one past the left child's last item 19.
			// The split therefore falls between items 19 and 20, and the two halves do not
			// overlap.
			AssertBoundingBox(new Vector2(19.95, -0.05), new Vector2(39.05, 0.05), root.Right);
			// The first leaf spans nodes 0..9, so its max is 9+0.05 = 9.05. The next leaf begins
			// at 10-0.05 = 9.95.
			AssertBoundingBox(new Vector2(-0.05, -0.05), new Vector2(9.05, 0.05), root.Left.Left);
			AssertBoundingBox(new Vector2(9.95, -0.05), new Vector2(19.05, 0.05), root.Left.Right);
			AssertBoundingBox(new Vector2(19.95, -0.05), new Vector2(29.05, 0.05), root.Right.Left);
			AssertBoundingBox(new Vector2(29.95, -0.05), new Vector2(39.05, 0.05), root.Right.Right);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyUnOrderedBuild()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			for (var i = 0; i < 40; i++)
			{
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(0.1), null);
				// Translating by -i puts the list in descending x order, which the build must
				// undo.
				geometryNode.Transform(MatrixD2.Translation(new Vector2(-i, 0)));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			BoundingVolumeHierarchy<ISceneNode<Vector2>> boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2, 10);
			// GetData returns the items in the order the hierarchy stores them. The loop requires
			// data[j] to be list[39-j]: for example, data[0] is list[39] at x=-39. So the stored
			// order is ascending x.
			ISceneNode<Vector2>[] data = boundingVolumeHierarchy2D.GetData();
			for (var j = 0; j < data.Length; j++)
			{
				Assert.AreEqual(40 - j - 1, list.IndexOf(data[j]));
			}
			BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2>.Node root = boundingVolumeHierarchy2D.GetRoot();
			Assert.IsNotNull(root);
			Assert.IsNotNull(root.Left);
			Assert.IsNotNull(root.Right);
			Assert.IsNotNull(root.Left.Left);
			Assert.IsNotNull(root.Left.Right);
			Assert.IsNotNull(root.Right.Left);
			Assert.IsNotNull(root.Right.Right);
			Assert.IsNull(root.Left.Left.Left);
			Assert.IsNull(root.Left.Left.Right);
			Assert.IsNull(root.Left.Right.Left);
			Assert.IsNull(root.Left.Right.Right);
			Assert.IsNull(root.Right.Left.Left);
			Assert.IsNull(root.Right.Left.Right);
			Assert.IsNull(root.Right.Right.Left);
			Assert.IsNull(root.Right.Right.Right);
			AssertNoData(root);
			AssertNoData(root.Left);
			AssertNoData(root.Right);
			// The data ranges match the ordered build, because they index the reordered data
			// array, not the input list.
			Assert.AreEqual(0, root.Left.Left.DataStartIndex);
			Assert.AreEqual(10, root.Left.Right.DataStartIndex);
			Assert.AreEqual(20, root.Right.Left.DataStartIndex);
			Assert.AreEqual(30, root.Right.Right.DataStartIndex);
			Assert.AreEqual(10, root.Left.Left.DataCount);
			Assert.AreEqual(10, root.Left.Right.DataCount);
			Assert.AreEqual(10, root.Right.Left.DataCount);
			Assert.AreEqual(10, root.Right.Right.DataCount);
			// These boxes mirror the ordered build. The root runs from -39.05 to 0.05, and the
			// left child holds x from -39 to -20, so its max is -20+0.05 = -19.95.
			AssertBoundingBox(new Vector2(-39.05, -0.05), new Vector2(0.05, 0.05), root);
			AssertBoundingBox(new Vector2(-39.05, -0.05), new Vector2(-19.95, 0.05), root.Left);
			AssertBoundingBox(new Vector2(-19.05, -0.05), new Vector2(0.05, 0.05), root.Right);
			AssertBoundingBox(new Vector2(-39.05, -0.05), new Vector2(-29.95, 0.05), root.Left.Left);
			AssertBoundingBox(new Vector2(-29.05, -0.05), new Vector2(-19.95, 0.05), root.Left.Right);
			AssertBoundingBox(new Vector2(-19.05, -0.05), new Vector2(-9.95, 0.05), root.Right.Left);
			AssertBoundingBox(new Vector2(-9.05, -0.05), new Vector2(0.05, 0.05), root.Right.Right);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyPointIntersection()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			var list3 = new List<ISceneNode<Vector2>>();
			for (var i = 0; i < 10; i++)
			{
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(1.0), null);
				// Node i is a Rectangle(1.0) centred at (10i, 10i), so neighbouring nodes lie 10
				// apart on each axis.
				geometryNode.Transform(MatrixD2.Translation(i * 10, i * 10));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			var boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			for (var j = 0; j < 10; j++)
			{
				list3.Clear();
				var pointIntersect = new Vector2(j * 10, j * 10);
				// A point at node j's centre must return exactly node j. The other centres are at
				// least 10 away on each axis.
				boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect, 0.0);
				Assert.AreEqual(1, list3.Count);
			}
			for (var k = 1; k < 10; k++)
			{
				list3.Clear();
				// k starts at 1 because k=0 would give (0,0), which is node 0's centre. Every
				// (-10k, 10k) with k>=1 has a negative x while every node is centred at x >= 0,
				// and the test expects no hits.
				var pointIntersect = new Vector2(-k * 10, k * 10);
				boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect, 0.0);
				Assert.AreEqual(0, list3.Count);
			}
			list = new List<ISceneNode<Vector2>>();
			list2 = new List<PointTuple<Vector2>>();
			for (var l = 0; l < 10; l++)
			{
				// No transform is applied, so all ten nodes share the same box at the origin.
				GeometryNode<Rectangle> item = Helper.Node2D(new Rectangle(1.0), null);
				list.Add(item);
				list2.Add(new PointTuple<Vector2>(item.GlobalBoundingBox.MinCorner, item.GlobalBoundingBox.MaxCorner));
			}
			boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			list3.Clear();
			Vector2 pointIntersect2 = new Vector2(0.0, 0.0);
			boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect2, 0.0);
			// All ten overlapping boxes must be returned. Items with identical bounds are not
			// merged.
			Assert.AreEqual(10, list3.Count);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyLineIntersection()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			var list3 = new List<ISceneNode<Vector2>>();
			for (var i = 0; i < 10; i++)
			{
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(1.0), null);
				geometryNode.Transform(MatrixD2.Translation(i * 10, i * 10));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			var boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			for (var j = 0; j < 10; j++)
			{
				list3.Clear();
				var pointIntersect = new Vector2(j * 10, j * 10);
				// The ray starts at node j's centre and points along +y, so its x stays at 10j.
				// Every other node is centred 10 or more away in x, so only node j is hit.
				var v = new Vector2(0.0, 0.1);
				boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect, ref v, LineTypes.Ray, 0.0);
				Assert.AreEqual(1, list3.Count);
			}
			for (var k = 1; k < 10; k++)
			{
				list3.Clear();
				// Both coordinates are negative, and the +y ray keeps x at -10k, where no node
				// lies, so the result stays empty.
				var pointIntersect = new Vector2(-k * 10, -k * 10);
				var v = new Vector2(0.0, 0.1);
				boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect, ref v, LineTypes.Ray, 0.0);
				Assert.AreEqual(0, list3.Count);
			}
			list = new List<ISceneNode<Vector2>>();
			list2 = new List<PointTuple<Vector2>>();
			for (var l = 0; l < 10; l++)
			{
				GeometryNode<Rectangle> item = Helper.Node2D(new Rectangle(1.0), null);
				list.Add(item);
				list2.Add(new PointTuple<Vector2>(item.GlobalBoundingBox.MinCorner, item.GlobalBoundingBox.MaxCorner));
			}
			boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			list3.Clear();
			Vector2 pointIntersect2 = new Vector2(0.0, 0.0);
			Vector2 v2 = new Vector2(0.0, 0.1);
			// The ray starts inside the shared box at the origin, so all ten coincident nodes must
			// be reported.
			boundingVolumeHierarchy2D.AddIntersectables(list3, ref pointIntersect2, ref v2, LineTypes.Ray, 0.0);
			Assert.AreEqual(10, list3.Count);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyPredicate()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			var list3 = new List<ISceneNode<Vector2>>();
			for (var i = 0; i < 10; i++)
			{
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(1.0), null);
				geometryNode.Transform(MatrixD2.Translation(i * 10, i * 10));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			var boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			list3.Clear();
			// The predicate receives each item's bounds tuple. Returning true for every tuple must
			// yield all 10 items.
			boundingVolumeHierarchy2D.AddIntersectables(list3, new Predicate<PointTuple<Vector2>>((tuple) =>
			{
				return true;
			}));
			Assert.AreEqual(10, list3.Count);
			list3.Clear();
			// Returning false for every tuple must yield nothing, so which items are returned
			// depends on the predicate result.
			boundingVolumeHierarchy2D.AddIntersectables(list3, new Predicate<PointTuple<Vector2>>((tuple) =>
			{
				return false;
			}));
			Assert.AreEqual(0, list3.Count);
		}

		[TestMethod]
		public void BuildingVolumeHierarchyBoundingIntersection()
		{
			var list = new List<ISceneNode<Vector2>>();
			var list2 = new List<PointTuple<Vector2>>();
			var list3 = new List<ISceneNode<Vector2>>();
			for (var i = 0; i < 10; i++)
			{
				GeometryNode<Rectangle> geometryNode = Helper.Node2D(new Rectangle(1.0), null);
				geometryNode.Transform(MatrixD2.Translation(i * 10, i * 10));
				list.Add(geometryNode);
				list2.Add(new PointTuple<Vector2>(geometryNode.GlobalBoundingBox.MinCorner, geometryNode.GlobalBoundingBox.MaxCorner));
			}
			var boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			for (var j = 0; j < 10; j++)
			{
				list3.Clear();
				// A small box built from (10j, 10j) and (0.01, 0.01) must meet exactly one node.
				BoundingBox boundingBox2 = new BoundingBox(new Vector2(j * 10, j * 10), new Vector2(0.01, 0.01));
				boundingVolumeHierarchy2D.AddIntersectables(list3, boundingBox2, 0.0);
				Assert.AreEqual(1, list3.Count);
			}
			for (var k = 1; k < 10; k++)
			{
				list3.Clear();
				// Like the point test, boxes at (-10k, 10k) are far from every node centre and
				// must return no items.
				BoundingBox boundingBox = new BoundingBox(new Vector2(-k * 10, k * 10), new Vector2(0.01, 0.01));
				boundingVolumeHierarchy2D.AddIntersectables(list3, boundingBox, 0.0);
				Assert.AreEqual(0, list3.Count);
			}
			list = new List<ISceneNode<Vector2>>();
			list2 = new List<PointTuple<Vector2>>();
			for (var l = 0; l < 10; l++)
			{
				GeometryNode<Rectangle> item = Helper.Node2D(new Rectangle(1.0), null);
				list.Add(item);
				list2.Add(new PointTuple<Vector2>(item.GlobalBoundingBox.MinCorner, item.GlobalBoundingBox.MaxCorner));
			}
			boundingVolumeHierarchy2D = new BoundingVolumeHierarchy<ISceneNode<Vector2>>(list, list2);
			Assert.IsFalse(boundingVolumeHierarchy2D.IsEmpty);
			list3.Clear();
			// A small box at the origin overlaps the shared box, so all ten coincident nodes must
			// be returned.
			boundingVolumeHierarchy2D.AddIntersectables(list3, new BoundingBox(new Vector2(0.0, 0.0), new Vector2(0.01, 0.01)), 0.0);
			Assert.AreEqual(10, list3.Count);
		}

		/// <summary>
		/// Checks that a node holds no data range, the state the build tests expect for the root
		/// and its two children.
		/// </summary>
		private static void AssertNoData(BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2>.Node node)
		{
			Assert.AreEqual(0, node.DataStartIndex);
			Assert.AreEqual(0, node.DataCount);
		}

		/// <summary>
		/// Compares a node's corners with the expected corners to within 1E-12. The tolerance
		/// absorbs floating-point rounding in sums such as 9+0.05.
		/// </summary>
		private static void AssertBoundingBox(Vector2 minCorner, Vector2 maxCorner, BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2>.Node node)
		{
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(minCorner, node.MinCorner, 1E-12);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(maxCorner, node.MaxCorner, 1E-12);
		}
	}
}
