/*
 * Answers 2D spatial queries over a tree whose items sit in contiguous runs of the shared _data
 * and _boxes arrays, each node owning DataCount entries from DataStartIndex. Every public query
 * starts at Root and recurses through a private overload. A child is entered only if its
 * MinCorner/MaxCorner box passes the test, and then the node's own item boxes are tested one by
 * one. Matches are only appended to the caller's buffer, in left-subtree, right-subtree, own-items
 * order. UpdateBoundingFromBoxes recomputes a node's box from its own items' boxes.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  /// <summary>
  /// Vector2 specialisation of the generic hierarchy. The code below reads _boxes and _data with
  /// the same offsets, so the two arrays must stay parallel, one box per item.
  /// </summary>
  public class BoundingVolumeHierarchy<G> : LinearAlgebra.Geometry.BoundingVolumeHierarchy<G,Vector2>
  {
    #region Constructors

    public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<Vector2>> boundings) : base(data, boundings)
    {
    }
    public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<Vector2>> boundings, int maxInBounding) : base(data, boundings, maxInBounding)
    {
    }

    #endregion

    #region Overrides

    /// <summary>
    /// The ref corners are passed by value into the recursive overload, so the query never changes
    /// the caller's vectors.
    /// </summary>
    public override void AddIntersectables(IList<G> buffer, ref Vector2 minCorner, ref Vector2 maxCorner, double tolerance)
    {
      AddIntersectables(Root, buffer, minCorner, maxCorner, tolerance);
    }

    public override void AddIntersectables(IList<G> buffer, IBoundingBox<Vector2> bounding, double tolerance)
    {
      AddIntersectables(Root, buffer, bounding.MinCorner, bounding.MaxCorner, tolerance);
    }

    public override void AddIntersectables(IList<G> buffer, ref Vector2 lineStart, ref Vector2 lineDirection, LineTypes lineType, double tolerance)
    {
      AddIntersectables(Root, buffer, ref lineStart, ref lineDirection, lineType, tolerance);
    }

    public override void AddIntersectables(IList<G> buffer, ref Vector2 point, double tolerance)
    {
      AddIntersectables(Root, buffer, ref point, tolerance);
    }

    /// <summary>
    /// The predicate is needed to decide if a node must be navigated, if the predicate returns true on an object it must be added to the intersectables list (result)
    /// </summary>
    /// <param name="buffer">The entervals that may intersect the query interval. Guarantied not to be null. <typeparamref name="G"/></param>
    /// <param name="predicate">Metehod to descide if the node shuld be navigated or the object must be added. <see cref="Predicate{T}"/></param>
    public override void AddIntersectables(IList<G> buffer, Predicate<PointTuple<Vector2>> predicate)
    {
      AddIntersectables(Root, buffer, predicate);
    }

    /// <summary>
    /// Returns true as soon as any item whose box the line hits is accepted by predicate. The
    /// predicate is not called for items whose box, or whose subtree's box, the line misses.
    /// </summary>
    public override Boolean Intersects(Predicate<G> predicate, ref Vector2 lineStart, ref Vector2 lineDirection, LineTypes lineType, double tolerance)
    {
      return AddIntersectables(Root, predicate, ref lineStart, ref lineDirection, lineType, tolerance);
    }

    #endregion

    #region AddIntersectables

    /// <summary>
    /// Point query: a child subtree is visited only when BoundingBox.Intersects finds the point
    /// within tolerance of its box, so items in rejected subtrees are never tested.
    /// </summary>
    private void AddIntersectables(Node node, IList<G> buffer, ref Vector2 point, double tolerance)
    {
      if (node.Left != null && BoundingBox.Intersects(node.Left.MinCorner, node.Left.MaxCorner, point, tolerance))
        AddIntersectables(node.Left, buffer, ref point, tolerance);

      if (node.Right != null && BoundingBox.Intersects(node.Right.MinCorner, node.Right.MaxCorner, point, tolerance))
        AddIntersectables(node.Right, buffer, ref point, tolerance);

      for (Int32 i = 0; i < node.DataCount; i++)
      {
        // Item i of this node lives at DataStartIndex + i in both _boxes and _data, and the box is
        // read in place by reference.
        ref PointTuple<Vector2> box = ref _boxes[i + node.DataStartIndex];
        if (BoundingBox.Intersects(box.Point1, box.Point2, point, tolerance))
          buffer.Add(_data[node.DataStartIndex + i]);
      }
    }
    private void AddIntersectables(Node node, IList<G> buffer, ref Vector2 lineStart, ref Vector2 lineDirection, LineTypes lineType, double tolerance)
    {
      if (node.Left != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, node.Left.MinCorner, node.Left.MaxCorner, tolerance))
        AddIntersectables(node.Left, buffer, ref lineStart, ref lineDirection, lineType, tolerance);

      if (node.Right != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, node.Right.MinCorner, node.Right.MaxCorner, tolerance))
        AddIntersectables(node.Right, buffer, ref lineStart, ref lineDirection, lineType, tolerance);

      for (Int32 i = 0; i < node.DataCount; i++)
      {
        ref PointTuple<Vector2> box = ref _boxes[i + node.DataStartIndex];
        if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, box.Point1, box.Point2, tolerance))
          buffer.Add(_data[node.DataStartIndex + i]);
      }
    }
    /// <summary>
    /// Box query: a child is entered when its box and the query rectangle overlap within tolerance,
    /// and the corners travel down the recursion by value.
    /// </summary>
    private void AddIntersectables(Node node, IList<G> buffer, Vector2 minCorner, Vector2 maxCorner, double tolerance)
    {
      if (node.Left != null && BoundingBox.Intersects(minCorner, maxCorner, node.Left.MinCorner, node.Left.MaxCorner, tolerance))
        AddIntersectables(node.Left, buffer, minCorner, maxCorner, tolerance);

      if (node.Right != null && BoundingBox.Intersects(minCorner, maxCorner, node.Right.MinCorner, node.Right.MaxCorner, tolerance))
        AddIntersectables(node.Right, buffer, minCorner, maxCorner, tolerance);

      for (Int32 i = 0; i < node.DataCount; i++)
      {
        PointTuple<Vector2> box = _boxes[i + node.DataStartIndex];
        if (BoundingBox.Intersects(box.Point1, box.Point2, minCorner, maxCorner, tolerance))
          buffer.Add(_data[node.DataStartIndex + i]);
      }
    }
    /// <summary>
    /// The same predicate judges node boxes and item boxes, so it must accept every node box that
    /// could hold an accepted item; otherwise that whole subtree's items are skipped. Each child
    /// box is handed over as a new PointTuple made from MinCorner and MaxCorner.
    /// </summary>
    private void AddIntersectables(Node node, IList<G> buffer, Predicate<PointTuple<Vector2>> predicate)
    {
      if (node.Left != null && predicate(new PointTuple<Vector2>(node.Left.MinCorner, node.Left.MaxCorner)))
        AddIntersectables(node.Left, buffer, predicate);

      if (node.Right != null && predicate(new PointTuple<Vector2>(node.Right.MinCorner, node.Right.MaxCorner)))
        AddIntersectables(node.Right, buffer, predicate);

      for (Int32 i = 0; i < node.DataCount; i++)
      {
        if (predicate(_boxes[i + node.DataStartIndex]))
          buffer.Add(_data[node.DataStartIndex + i]);
      }
    }
    /// <summary>
    /// Search-only form of the line query: nothing is collected, and the first true result, from
    /// the left subtree, then the right, then this node's items, ends the whole search.
    /// </summary>
    private Boolean AddIntersectables(Node node, Predicate<G> predicate, ref Vector2 lineStart, ref Vector2 lineDirection, LineTypes lineType, double tolerance)
    {
      if (node.Left != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, node.Left.MinCorner, node.Left.MaxCorner, tolerance))
        if (AddIntersectables(node.Left, predicate, ref lineStart, ref lineDirection, lineType, tolerance))
          return true;

      if (node.Right != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, node.Right.MinCorner, node.Right.MaxCorner, tolerance))
        if (AddIntersectables(node.Right, predicate, ref lineStart, ref lineDirection, lineType, tolerance))
          return true;

      for (Int32 i = 0; i < node.DataCount; i++)
      {
        PointTuple<Vector2> box = _boxes[node.DataStartIndex + i];
        if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, box.Point1, box.Point2, tolerance) &&
          predicate(_data[node.DataStartIndex + i]))
          return true;
      }

      return false;
    }

    #endregion

    #region UpdateBounding...

    /// <summary>
    /// Takes the component-wise minimum of every Point1 and maximum of every Point2 among the
    /// node's own items; child nodes are not consulted.
    /// </summary>
    protected override void UpdateBoundingFromBoxes(Node node)
    {
      // A node without items keeps whatever corners it already had.
      if (node.DataCount == 0)
        return;

      // Seeding with the first box lets the loop start at 1. Example: boxes (0,0)-(1,1) and
      // (-2,0.5)-(0.5,3) give MinCorner (-2,0) and MaxCorner (1,3).
      node.MinCorner = _boxes[node.DataStartIndex].Point1;
      node.MaxCorner = _boxes[node.DataStartIndex].Point2;

      for (Int32 i = 1; i < node.DataCount; i++)
      {
        ref PointTuple<Vector2> box = ref _boxes[i + node.DataStartIndex];
        if (box.Point1.X1 < node.MinCorner.X1)
          node.MinCorner.X1 = box.Point1.X1;

        if (box.Point1.X2 < node.MinCorner.X2)
          node.MinCorner.X2 = box.Point1.X2;

        if (box.Point2.X1 > node.MaxCorner.X1)
          node.MaxCorner.X1 = box.Point2.X1;

        if (box.Point2.X2 > node.MaxCorner.X2)
          node.MaxCorner.X2 = box.Point2.X2;
      }
    }

    #endregion
  }
}
