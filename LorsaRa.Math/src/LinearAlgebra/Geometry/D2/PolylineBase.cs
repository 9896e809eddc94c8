using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Geometry;


namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  /// <summary>
  /// Represents a polyline base class.
  /// </summary>
  public abstract class PolylineBase : PolylineBase<Vector2>, IParametricCurve<Vector2>, IMeshable<ICurveMeshParameters<Vector2>, Vector2>
  {
    /// <summary>
    /// Gets the convex hull of the polyline.
    /// </summary>
    public abstract PolylineBase ConvexHull();

    /// <inheritdoc cref="PolylineBase{TPoint}(INotifyChangeList{TPoint})"/>
    public PolylineBase(INotifyChangeList<Vector2> points)
      : base(points)
    { }

    /// <inheritdoc cref="PolylineBase{TPoint}(TPoint[])"/>
    public PolylineBase(params Vector2[] points)
      : base(points)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PolylineBase"/> class.
    /// </summary>
    public PolylineBase()
    { }

    /// <inheritdoc/>
    public override int Dimension
    {
      get { return 2; }
    }

    /// <summary>
    /// Determines whether this polyline has a clockwise ordering of points.
    /// </summary>
    public bool IsClockwise()
    {
      return Helper.IsClockwise(Points);
    }

    /// <summary>
    /// Gets the indices for the convex hulls' points.
    /// </summary>
    public static List<int> ConvexHullIndices(IList<Vector2> polygonPoints)
    {
      List<int> indices = new List<int>();
      // With fewer than three points every point is returned as the hull.
      if (polygonPoints.Count < 3)
      {
        for (int i = 0; i < polygonPoints.Count; ++i)
          indices.Add(i);
        return indices;
      }
      // The first three points seed the hull; their orientation decides the order of indices zero
      // and one.
      bool firstIsClockwise = Triangle.IsClockwise(polygonPoints[0], polygonPoints[1], polygonPoints[2]);
      if (firstIsClockwise)
      {
        indices.Add(0);
        indices.Add(1);
      }
      else
      {
        indices.Add(1);
        indices.Add(0);
      }
      indices.Add(2);
      // Index 2 is placed at both ends, so the list begins and ends on the most recent point and
      // both neighbours of it can be checked.
      indices.Insert(0, 2);
      if (polygonPoints.Count == 3)
        return indices;
      for (int i = 3; i < polygonPoints.Count; ++i)
      {
        int count = indices.Count;
        // A new point lying inside the current hull on both sides is skipped without changing the
        // list.
        while (Triangle.IsClockwise(polygonPoints[i], polygonPoints[indices[0]], polygonPoints[indices[1]]) &&
               Triangle.IsClockwise(polygonPoints[indices[count - 2]], polygonPoints[indices[count - 1]], polygonPoints[i]))
        {
          i++;
          if (i >= polygonPoints.Count)
            break;
        }
        // The skip loop may run past the last point, in which case the hull is final.
        if (i >= polygonPoints.Count)
          break;
        // Trailing indices that no longer turn the right way with the new point are popped from
        // the end.
        while (indices.Count >= 3 && !Triangle.IsClockwise(polygonPoints[indices[count - 2]], polygonPoints[indices[count - 1]], polygonPoints[i]))
        {
          indices.RemoveAt(indices.Count - 1);
          count = indices.Count;
        }
        indices.Add(i);
        // The same check from the front side removes leading indices hidden by the new point.
        while (indices.Count >= 3 && !Triangle.IsClockwise(polygonPoints[i], polygonPoints[indices[0]], polygonPoints[indices[1]]))
          indices.RemoveAt(0);
        // The new point is again placed at both ends, keeping the doubled-end layout.
        indices.Insert(0, i);
      }
      // If the final orientation differs from the seed orientation, the list is reversed; in both
      // branches the duplicate end index is dropped once.
      if (firstIsClockwise != Triangle.IsClockwise(polygonPoints[indices[0]], polygonPoints[indices[1]], polygonPoints[indices[2]]))
      {
        if (indices[0] == indices[indices.Count - 1])
          indices.RemoveAt(indices.Count - 1);
        indices.Reverse();
      }
      else if (indices[0] == indices[indices.Count - 1])
        indices.RemoveAt(0);
      return indices;
    }

    /// <inheritdoc/>
    public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBox(ITransformation<Vector2, double> transformation)
    {
      // An empty polyline has no box and yields null.
      if (Points.Count == 0)
        return null;
      List<Vector2> points = Points.ToList();
      if (transformation != null)
        transformation.TransformPoints(points);
      // Points are rotated back by the likely rotation, boxed axis-aligned, and the box rotated
      // forward, so the box follows the point orientation.
      double initRotation = OrientedBoundingBox.FindProbableRotation(points);
      if (initRotation != 0)
      {
        MatrixD2 matrix = MatrixD2.Rotation(-initRotation);
        matrix.TransformPoints(points);
        Vector2 min, max;
        points.MinMaxCoordinates(out min, out max);
        // The box is stored as centre and half extents, e.g. min (0,0) and max (4,2) give centre
        // (2,1) and half extents (2,1).
        Vector2 center = (min + max) / 2;
        OrientedBoundingBox bb = new OrientedBoundingBox(center, max - center);
        bb.Transform(MatrixD2.Rotation(initRotation));
        return bb;
      }
      else
      {
        Vector2 min, max;
        points.MinMaxCoordinates(out min, out max);
        Vector2 center = (min + max) / 2;
        return new OrientedBoundingBox(center, max - center);
      }
    }

    /// <summary>
    /// Gets all passing lines of the given line with this polyline as list of points.
    /// </summary>
    /// <param name="points">The points of the polyline.</param>
    /// <param name="autoClose">Whether the last point is connected to the first one.</param>
    /// <param name="buffer">The buffer the points are added to.</param>
    /// <param name="lineStart">The start point of the passing line.</param>
    /// <param name="lineDirection">The direction to the passing line.</param>
    /// <param name="lineType">The type of the line (like infinite or ray line).</param>
    /// <param name="tolerance">A tolerance, which has to be exceeded to index the passing line as an intersection.</param>
    public static void IntersectionPoints(IList<Vector2> points, bool autoClose, List<Vector2> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
    {
      int count = buffer.Count;
      Vector2 vec = Vector2.Zero;
      // The loop starts with p1 equal to the first point, so the first test is a zero-length
      // segment; an empty list throws here.
      Vector2 p1 = points[0];
      for (int i = 0; i < points.Count; ++i)
      {
        Vector2 p2 = points[i];
        if (Line.LinesIntersectionPoint(p1, p2 - p1, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance, ref vec))
          buffer.Add(vec);
        p1 = p2;
      }
      if (autoClose && points.Count > 1)
      {
        // The closing segment is skipped when the first and last points are already equal.
        if (!points[0].Equals(points[points.Count - 1]))
        {
          Vector2 p2 = points[0];
          if (Line.LinesIntersectionPoint(p1, p2 - p1, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance, ref vec))
            buffer.Add(vec);
        }
      }
      // Fewer than two new hits cannot contain duplicates.
      if (buffer.Count <= count + 1)
        return;
      double squaredTolerance = tolerance * tolerance;
      // Comparing starts from the last hit so a duplicate at the wrap point between last and first
      // is also removed.
      p1 = buffer[buffer.Count - 1];
      for (int i = count; i < buffer.Count && buffer.Count > count + 1; ++i)
      {
        Vector2 p2 = buffer[i];
        // A hit within tolerance of the previously kept hit is removed and the index stepped back
        // so the next hit is not skipped.
        if (p1.DistanceSquared(p2) <= squaredTolerance)
          buffer.RemoveAt(i--);
        else
          p1 = p2;
      }
    }

    /// <inheritdoc/>
    public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
    {
      Geometry.D2.Helper.Grow(Points, ref minCorner, ref maxCorner, transformation);
    }
  }
}
