/*
 * Checks that a group node takes its children from the constructor's collection and that its
 * global bounding box matches the merge of its children's global bounding boxes. GenerateNodes
 * builds new geometry on every call, so the expected box and the group are built from separate but
 * equal node sets. Three subsets are checked: the line only, the polyline only, and both.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Tests
{
  /// <summary>
  /// Test units for <see cref="GroupNode" /> in 2D
  /// </summary>
  [TestClass]
  public class D2GroupNodeTests
  {
    /// <summary>
    /// Test the initialization of the <see cref="GroupNode" /> instance
    /// </summary>
    [TestMethod]
    public void Initialization()
    {
      // create an empty node
      var target = new GroupNode();

      // asserts
      Assert.AreEqual(0, target.Children.Count);

      // create with some dummy nodes
      target = new GroupNode(new ISceneNode<Vector2>[] { new SceneNode<Vector2>(), new SceneNode<Vector2>() });

      // Both dummy nodes in the array become children, so the count is 2.
      Assert.AreEqual(2, target.Children.Count);

      // create with another collection
      target = new GroupNode(new List<ISceneNode<Vector2>>
      {
        new SceneNode<Vector2>(),
        new SceneNode<Vector2>(),
        new SceneNode<Vector2>(),
      });

      Assert.AreEqual(3, target.Children.Count);
    }

    /// <summary>
    /// Test the calculation of the <see cref="SceneNode{TV}.GlobalBoundingBox" />
    /// </summary>
    [TestMethod]
    public void BoundingBox()
    {
      // merge all bounding boxes
      var bbox = Math.LinearAlgebra.Geometry.Helper.MergeGeneric(GenerateNodes().Take(1).ToArray().Select(n => n.GlobalBoundingBox).ToArray());

      // create a group node with these
      var target = new GroupNode(GenerateNodes().Take(1).ToArray());

      // asserts
      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MinCorner, target.GlobalBoundingBox.MinCorner, 1e-12);
      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MaxCorner, target.GlobalBoundingBox.MaxCorner, 1e-12);

      // do it again
      bbox = Math.LinearAlgebra.Geometry.Helper.MergeGeneric(GenerateNodes().Skip(1).ToArray().Select(n => n.GlobalBoundingBox).ToArray());
      // Skip(1) leaves only the polyline node, so its box is checked on its own.
      target = new GroupNode(GenerateNodes().Skip(1).ToArray());

      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MinCorner, target.GlobalBoundingBox.MinCorner, 1e-12);
      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MaxCorner, target.GlobalBoundingBox.MaxCorner, 1e-12);

      // do it again with all
      bbox = Math.LinearAlgebra.Geometry.Helper.MergeGeneric(GenerateNodes().Select(n => n.GlobalBoundingBox).ToArray());
      // The whole array goes in, so the group box must merge both the line and the polyline.
      target = new GroupNode(GenerateNodes());

      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MinCorner, target.GlobalBoundingBox.MinCorner, 1e-12);
      Math.LinearAlgebra.Helper.AssertAreEqual(bbox.MaxCorner, target.GlobalBoundingBox.MaxCorner, 1e-12);
    }

    /// <summary>
    /// Generate some nodes
    /// </summary>
    static ISceneNode<Vector2>[] GenerateNodes()
    {
      // With a = 1 this gives width = 1/3, height = 2/3, radius = 1/9 and toothHeight = 1/6.
      var a = 1d;
      var width = 1d / 3;
      var height = (width + a) / 2;
      var delta = System.Math.PI;
      var angle = System.Math.PI / 10;
      var radius = width / 3;
      var toothHeight = width / 2;

      // The capacity of 14 is 1 top point, 11 arc points and 2 closing points.
      var points = new List<Vector2>(14);

      // The first point sits above the arc at y = 2/3 + 0.25 ≈ 0.917.
      points.Add(new Vector2(-radius, height + toothHeight * 1.5));

      // delta runs from π to 2π in steps of π/10, so sin(delta) ≤ 0. The arc runs from (-1/9, 2/3)
      // down to (0, 1/2) at i = 5 and back up to (1/9, 2/3).
      for (int i = 0; i < 11; i++)
      {
        points.Add(
          new Vector2(
            radius * System.Math.Cos(delta),
            height + toothHeight * System.Math.Sin(delta)));

        delta += angle;
      }

      // The two points are 0.002 apart around x = radius.
      points.Add(new Vector2(radius + .001, height));
      points.Add(new Vector2(radius - .001, height));

      // The line runs from the origin to (0, 0.5), below the polyline's lowest point at y = 0.5.
      return new ISceneNode<Vector2>[]
      {
        Modelling.Scene.Nodes.Helper.Node2D(
          new Line(Vector2.Zero, new Vector2(0, a / 2)),
          null),
        Modelling.Scene.Nodes.Helper.Node2D(
          new Polyline(new NotifyChangeList<Vector2>(points, false)),
          null),
      };
    }
  }
}
