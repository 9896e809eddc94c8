/*
 * Represents an open 2D polyline over a change-notifying point list, with conversion to 3D at z =
 * 0, a convex hull, point-wise comparison within a tolerance and deserialization.
 * CreateIntersectable copies the points into an array, applies the given transformation if there
 * is one, and wraps the array in PolylineIntersectable. That class treats each consecutive pair of
 * points as a segment for line and point queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  /// <summary>
  /// Describes a polyline containing of infinitely many 
  /// points, which are numbered in the range of all <see cref="double"/>-
  /// values. The points are defined by using a given
  /// parameter function.
  /// </summary>
  public class Polyline : PolylineBase, ICurve<Vector2>, I3DExpandable
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Polyline"/> class.
    /// </summary>
    public Polyline(INotifyChangeList<Vector2> points)
      : base(points)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="Polyline"/> class.
    /// </summary>
    public Polyline(params Vector2[] points)
      : base(points)
    { }

    /// <inheritdoc/>
    public override string Name
    {
      get { return Resources.Polyline; }
    }

    /// <inheritdoc />
    public D3.IGeometry CreateNonTransformed3DEquivalent()
    {
      // Each point becomes a 3D point with z = 0, and no transformation is applied.
      return new D3.Polyline(new NotifyChangeList<Vector3>(Points.Select(p => new Vector3(p, 0)), false));
    }

    /// <inheritdoc />
    public override PolylineBase ConvexHull()
    {
      List<Vector2> newPoints = new List<Vector2>();
      // The hull keeps the order in which ConvexHullIndices returns the indices.
      foreach (int pointIndex in ConvexHullIndices(Points))
        newPoints.Add(Points[pointIndex]);
      return new Polyline(new NotifyChangeList<Vector2>(newPoints, true));
    }

    new public Polyline Clone()
    {
      // The as-cast gives null if the base clone is not a Polyline.
      return base.Clone() as Polyline;
    }

    /// <inheritdoc />
    public override bool Equals(IGeometry other, Tolerances tolerances)
    {
      Polyline otherLine = other as Polyline;
      if (otherLine == null)
        return false;
      // Only another Polyline can be equal, and its points are compared one by one within
      // DistanceTolerance.
      return Points.ListEquals(otherLine.Points, tolerances.DistanceTolerance);
    }

    public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
    {
      // ToArray copies the points, so transforming the array leaves Points unchanged.
      Vector2[] points = Points.ToArray();
      if (transformation != null)
        transformation.TransformPoints(points);
      return new PolylineIntersectable(points);
    }

    /// <inheritdoc />
    protected sealed override bool AutoCloseInternal
    {
      // Sealed as false, so a Polyline never joins its last point back to its first.
      get { return false; }
    }

    #region Activator

    /// <summary>
    /// Class for XML-deserialization
    /// </summary>
    new public class Activator : Geometry<Vector2>.Activator
    {
      /// <inheritdoc />
      public override bool CanFillProperties
      {
        get { return false; }
      }

      /// <inheritdoc />
      public override object CreateObject(IDeserializationData data)
      {
        return new D2.Polyline((INotifyChangeList<Vector2>) data.GetPropertyValue("Points"));
      }

      /// <inheritdoc />
      public override void FillProperties(IDeserializationData data, object item)
      {
        throw new NotImplementedException();
      }
    }

    #endregion Activator

    #region PolylineIntersectable

    /// <summary>
    /// Represents an intersectable polyline which is equal to <see cref="Polyline"/> but based on an array of points.
    /// </summary>
    public class PolylineIntersectable : IIntersectable<Vector2>
    {
      /// <summary>
      /// The internal point list.
      /// </summary>
      private Vector2[] _points;

      /// <summary>
      /// Initializes a new instance of the <see cref="PolylineIntersectable"/> class.
      /// </summary>
      public PolylineIntersectable(Vector2[] points)
      {
        // The array is stored without copying, so later changes to it affect the queries.
        _points = points;
      }

      /// <inheritdoc/>
      public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
      {
        if (_points.Length < 2)
          return;
        // Entries already in the buffer are kept; only hits added by this call are deduplicated.
        int countBeforeIntersection = buffer.Count;
        int pointsCount = _points.Length;
        Vector2 vec = Vector2.Zero;
        for (int i = 0; i < pointsCount - 1; ++i)
        {
          Vector2 p0 = _points[i];
          Vector2 dir = _points[i + 1] - p0;
          // Each hit is stored with a normalized vector derived from the segment direction and the
          // query direction.
          if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, p0, dir, LineTypes.Segment, tolerance, ref vec))
            buffer.Add(new PointIntersection<Vector2>(vec, dir.GetPerpendicular(lineDirection).Normalized));
        }
        // With zero or one new hit there is nothing to deduplicate.
        if (buffer.Count <= countBeforeIntersection + 1)
          return;

        // Walking backward, each new hit is compared only with the new hits before it; a line
        // through a shared vertex hits both neighbouring segments there, and the later copy is
        // removed.
        for (int i = buffer.Count - 1; i >= countBeforeIntersection; --i)
          if (buffer.Contains(buffer[i].Point, countBeforeIntersection, i - countBeforeIntersection, tolerance))
            buffer.RemoveAt(i);
      }

      /// <inheritdoc/>
      public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
      {
        if (_points.Length < 2)
          return false;
        int pointsCount = _points.Length;
        Vector2 vec = Vector2.Zero;
        // The loop returns at the first segment that is hit, without computing any more points.
        for (int i = 0; i < pointsCount - 1; ++i)
        {
          Vector2 p0 = _points[i];
          Vector2 dir = _points[i + 1] - p0;
          if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, p0, dir, LineTypes.Segment, tolerance, ref vec))
            return true;
        }
        return false;
      }

      /// <inheritdoc />
      public bool Intersects(Vector2 point, double tolerance)
      {
        if (_points.Length < 2)
          return false;
        for (int i = 0; i < _points.Length - 1; ++i)
        {
          Vector2 p0 = _points[i];
          // A point counts as hit if it lies within the tolerance of any segment.
          if (Line.Contains(p0, _points[i + 1] - p0, LineTypes.Segment, point, tolerance))
            return true;
        }
        return false;
      }

      /// <inheritdoc />
      public bool SolidContains(Vector2 point, double tolerance)
      {
        // A polyline has no interior, so solid and surface containment are false.
        return false;
      }

      /// <inheritdoc />
      public bool SurfaceContains(Vector2 point, double tolerance)
      {
        return false;
      }

      /// <inheritdoc />
      public bool CurveContains(Vector2 point, double tolerance)
      {
        // Curve containment is the same test as a point lying on a segment.
        return Intersects(point, tolerance);
      }
    }

    #endregion PolylineIntersectable
  }
}
