using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace LorsaRa.Math.LinearAlgebra
{
  /// <summary>
  /// Common helper functions.
  /// </summary>
  public static class Helper
  {
    /// <summary>
    /// Finds the per-axis minimum and maximum of the points, that is, the corners of their
    /// axis-aligned bounding box. The list must not be empty, because the first element is read
    /// without a check. Lists and arrays are passed on to their typed overloads.
    /// </summary>
    public static void MinMaxCoordinates(this IList<Vector2> points, out Vector2 min, out Vector2 max)
    {
      if (points is List<Vector2>)
      {
        (points as List<Vector2>).MinMaxCoordinates(out min, out max);
        return;
      }
      if (points is Vector2[])
      {
        (points as Vector2[]).MinMaxCoordinates(out min, out max);
        return;
      }

      // Both bounds start at the first point, so one point gives min == max. Each axis is updated
      // on its own, so min and max need not be points of the list.
      min = max = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var point = points[i];
        // The else-if is sound because a value above the current max cannot also be below the
        // current min, since min <= max holds from the first point on.
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Array overload. It reads each element by reference, so the structs are not copied.
    /// </summary>
    public static void MinMaxCoordinates(this Vector2[] points, out Vector2 min, out Vector2 max)
    {
      min = max = points[0];

      for (int i = 1; i < points.Length; i++)
      {
        // A read-only use of the reference. The element is never written.
        ref var point = ref points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// List overload, reached from the IList overload when the runtime type is List&lt;Vector2&gt;.
    /// </summary>
    public static void MinMaxCoordinates(this List<Vector2> points, out Vector2 min, out Vector2 max)
    {
      min = max = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var point = points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Bounds of only the points picked by the indexes. There must be at least one index, and
    /// duplicates are harmless. Points not picked do not affect the result.
    /// </summary>
    public static void MinMaxCoordinates(this IList<Vector2> points, IIndexes indexes, out Vector2 min, out Vector2 max)
    {
      min = max = points[indexes[0]];

      for (int i = 1; i < indexes.Count; i++)
      {
        var point = points[indexes[i]];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Same as the indexed 2D overload, extended with the third axis.
    /// </summary>
    public static void MinMaxCoordinates(this IList<Vector3> points, IIndexes indexes, out Vector3 min, out Vector3 max)
    {
      min = max = points[indexes[0]];

      for (int i = 1; i < indexes.Count; i++)
      {
        var point = points[indexes[i]];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;

        if (point.X3 > max.X3)
          max.X3 = point.X3;
        else if (point.X3 < min.X3)
          min.X3 = point.X3;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Bounds of the run [startIndex, startIndex + length). A length of 0 or 1 still returns the
    /// point at startIndex, which must exist.
    /// </summary>
    public static void MinMaxCoordinates(this IList<Vector2> points, int startIndex, int length, out Vector2 min, out Vector2 max)
    {
      min = max = points[startIndex];

      for (int i = startIndex + 1; i < startIndex + length; i++)
      {
        var point = points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// 3D counterpart of the IList overload. It sends List and array inputs to their typed
    /// overloads, and an empty list throws.
    /// </summary>
    public static void MinMaxCoordinates(this IList<Vector3> points, out Vector3 min, out Vector3 max)
    {
      if (points is List<Vector3>)
      {
        (points as List<Vector3>).MinMaxCoordinates(out min, out max);
        return;
      }
      if (points is Vector3[])
      {
        (points as Vector3[]).MinMaxCoordinates(out min, out max);
        return;
      }

      min = max = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var point = points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;

        if (point.X3 > max.X3)
          max.X3 = point.X3;
        else if (point.X3 < min.X3)
          min.X3 = point.X3;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Array overload that reads each element by reference.
    /// </summary>
    public static void MinMaxCoordinates(this Vector3[] points, out Vector3 min, out Vector3 max)
    {
      min = max = points[0];

      for (int i = 1; i < points.Length; i++)
      {
        ref var point = ref points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;

        if (point.X3 > max.X3)
          max.X3 = point.X3;
        else if (point.X3 < min.X3)
          min.X3 = point.X3;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// List overload, reached from the IList overload for List&lt;Vector3&gt;.
    /// </summary>
    public static void MinMaxCoordinates(this List<Vector3> points, out Vector3 min, out Vector3 max)
    {
      min = max = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var point = points[i];
        if (point.X1 > max.X1)
          max.X1 = point.X1;
        else if (point.X1 < min.X1)
          min.X1 = point.X1;

        if (point.X2 > max.X2)
          max.X2 = point.X2;
        else if (point.X2 < min.X2)
          min.X2 = point.X2;

        if (point.X3 > max.X3)
          max.X3 = point.X3;
        else if (point.X3 < min.X3)
          min.X3 = point.X3;
      }//for i
    }//MinMaxCoordinates

    /// <summary>
    /// Checks whether any of the points is equal to <paramref name="point"/>.
    /// </summary>
    /// <typeparam name="V">The type of the vector.</typeparam>
    /// <param name="points">Points to search.</param>
    /// <param name="point">Point to search for.</param>
    /// <param name="tolerance">The tolerance to use for each vector axis difference.</param>
    public static bool Contains<V>(this IList<V> points, V point, double tolerance)
      where V : struct, IVector<V, double>
    {
      // The array and List overloads are picked by overload resolution from the static type. These
      // checks route a more specific runtime type to them.
      if (points is V[])
        return (points as V[]).Contains(point, tolerance);
      if (points is List<V>)
        return (points as List<V>).Contains(point, tolerance);

      // Compares squared distances, so the tolerance is squared once. For example, a tolerance of
      // 0.1 becomes 0.01. The bound is inclusive, and the comparison is by Euclidean distance, not
      // per axis.
      tolerance *= tolerance;
      int count = points.Count;
      for (int i = 0; i < count; i++)
      {
        if (points[i].DistanceSquared(point) <= tolerance)
          return true;
      }//for i
      return false;
    }//Contains

    /// <summary>
    /// Array overload. Same squared-distance test as the IList version.
    /// </summary>
    public static bool Contains<V>(this V[] points, V point, double tolerance)
      where V : struct, IVector<V, double>
    {

      tolerance *= tolerance;
      int count = points.Length;
      for (int i = 0; i < count; i++)
      {
        if (points[i].DistanceSquared(point) <= tolerance)
          return true;
      }//for i
      return false;
    }//Contains

    /// <summary>
    /// List overload. Same squared-distance test as the IList version.
    /// </summary>
    public static bool Contains<V>(this List<V> points, V point, double tolerance)
      where V : struct, IVector<V, double>
    {

      tolerance *= tolerance;
      int count = points.Count;
      for (int i = 0; i < count; i++)
      {
        if (points[i].DistanceSquared(point) <= tolerance)
          return true;
      }//for i
      return false;
    }//Contains

    /// <summary>
    /// Validates that the argument is not zero.
    /// </summary>
    public static void ValidateZeroValue(int index, double value)
    {
      // The index is used only to label the argument in a failed validation as "[index]".
      ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.NotEqual, $"[{index}]");
    }//ValidateZeroValue

    /// <summary>
    /// Equals comparer of vectors that uses the given tolerance for distance comparison.
    /// </summary>
    /// <param name="point1">The first point to compare.</param>
    /// <param name="point2">The second point to compare.</param>
    /// <param name="tolerance">The tolerance used.</param>
    /// <returns>True if the points are equal, false otherwise.</returns>
    public static bool VectorEqual<V>(this V point1, V point2, double tolerance = 1e-9)
      where V : struct, IVector<V, double>
    {
      // Squares the tolerance to match DistanceSquared. A tolerance of 0.5 compares the squared
      // distance against 0.25.
      tolerance *= tolerance;
      return point1.DistanceSquared(point2).Equal0(tolerance);
    }//EqualsPoint

    /// <summary>
    /// Checks whether all the points in a list are equal given the tolerance.
    /// </summary>
    /// <param name="points">The list of points for which to check equality.</param>
    /// <returns>True if the points are equal, false otherwise.</returns>
    public static bool VectorEqual<V>(this IList<V> points, double tolerance)
      where V : struct, IVector<V, double>
    {
      // A single point or an empty list is rejected rather than treated as trivially equal.
      if (points.Count < 2)
        throw new ArgumentException("At least 2 points are required.", nameof(points));

      var point0 = points[0];
      // Every point is compared against the first point only, not pairwise. Points may lie up to
      // twice the tolerance from each other and still pass.
      tolerance *= tolerance;
      for (int i = 1; i < points.Count; i++)
      {
        if (point0.DistanceSquared(points[i]) > tolerance)
          return false;
      }//for i

      return true;
    }//EqualsPoint

    /// <summary>
    /// Finds the point from the list that is closest to the given point.
    /// </summary>
    /// <param name="points">List of points to search in.</param>
    /// <param name="point">Point for which to find the closest.</param>
    /// <returns>The point from the list closest to the given point.</returns>
    public static V ClosestTo<V>(this IList<V> points, V point)
      where V : struct, IVector<V, double>
    {
      // Unlike IndexOfClosest, an empty list throws here instead of returning a sentinel.
      if (points.IsEmpty())
        throw new ArgumentException("At least one point is required.", nameof(points));
      var result = points[0];
      double distanceSquared = result.DistanceSquared(point);

      int count = points.Count;
      for (int i = 1; i < count; i++)
      {
        var newPoint = points[i];
        double newDistanceSquared = newPoint.DistanceSquared(point);
        // A strict comparison, so on a tie the earliest point wins.
        if (newDistanceSquared < distanceSquared)
        {
          result = newPoint;
          distanceSquared = newDistanceSquared;
        }//if New
      }//for i

      return result;
    }//ClosestTo
    
    /// <summary>
    /// Finds the index of the point from the list that is closest to the given point.
    /// </summary>
    /// <param name="points">List of points to search in.</param>
    /// <param name="point">Point for which to find the closest.</param>
    /// <returns>Index of the point from the list closest to the given point,
    /// or -1 if the list is empty.</returns>
    public static int IndexOfClosest<V>(this IList<V> points, V point)
      where V : struct, IVector<V, double>
    {
      int result = -1;
      // Starts at MaxValue so that the first finite distance always replaces it. If every distance
      // is NaN or infinite, the result stays -1.
      double distanceSquared = double.MaxValue;

      int count = points.Count;
      for (int i = 0; i < count; i++)
      {
        var newPoint = points[i];
        double newDistanceSquared = newPoint.DistanceSquared(point);
        if (newDistanceSquared < distanceSquared)
        {
          result = i;
          distanceSquared = newDistanceSquared;
        }//if New
      }//for i

      return result;
    }//IndexOfClosest

    /// <summary>
    /// Checks whether any of the points is equal to <paramref name="point"/>.
    /// </summary>
    /// <typeparam name="V">The type of the vector.</typeparam>
    /// <param name="points">Points to search.</param>
    /// <param name="point">Point to search for.</param>
    /// <param name="tolerance">The tolerance to use for each vector axis difference.</param>
    public static bool Contains<V>(this IList<Math.LinearAlgebra.Geometry.PointIntersection<V>> points, V point,
      int startIndex, int count, double tolerance)
      where V : struct, IVector<V, double>
    {
      // Clamps the end to the list size, so an overlong count is safe. The startIndex itself is
      // not clamped.
      int end = startIndex + count;
      if (end > points.Count)
        end = points.Count;
      tolerance *= tolerance;

      for (int i = startIndex; i < end; i++)
      {
        if (points[i].Point.DistanceSquared(point) <= tolerance)
          return true;
      }//for i
      return false;
    }//Contains

    /// <summary>
    /// Returns the index of the first point within the tolerance, and appends the point only when
    /// none matches. The returned index is then valid for the point in both cases.
    /// </summary>
    public static int AddNotContainedAndFindIndex<V>(this List<V> points, V point, double tolerance)
      where V : struct, IVector<V, double>
    {
      if (points == null)
        throw new ArgumentNullException(nameof(points));

      // Squared to match DistanceSquared.
      tolerance *= tolerance;
      int count = points.Count;
      for (int i = 0; i < count; i++)
      {
        if (points[i].DistanceSquared(point) <= tolerance)
          return i;
      }//for i
      points.Add(point);
      return points.Count - 1;
    }//Contains

    /// <summary>
    /// Projects the given 3D points onto XY plane and outputs 2D points in <paramref name="points2D"/> list.
    /// </summary>
    /// <param name="points">List of 3D points to project.</param>
    /// <param name="points2D">List of 2D points where to output the solution.</param>
    public static void XYProjection(this IList<Vector3> points, List<Vector2> points2D)
    {
      // Reserves space for the appended points. Existing contents of points2D are kept, and the
      // new points are added after them.
      points2D.EnsureCapacity(points.Count);
      for (int i = 0; i < points.Count; i++)
      {
        var p = points[i];
        points2D.Add(new Vector2(p.X1, p.X2));
      }//for i
    }//XYProjection

    /// <summary>
    /// Projects the given 3D points onto YZ plane and outputs 2D points in <paramref name="points2D"/> list.
    /// </summary>
    /// <param name="points">List of 3D points to project.</param>
    /// <param name="points2D">List of 2D points where to output the solution.</param>
    public static void YZProjection(this IList<Vector3> points, List<Vector2> points2D)
    {
      points2D.EnsureCapacity(points.Count);
      for (int i = 0; i < points.Count; i++)
      {
        var p = points[i];
        points2D.Add(new Vector2(p.X2, p.X3));
      }//for i
    }//YZProjection

    /// <summary>
    /// Projects the given 3D points onto XZ plane and outputs 2D points in <paramref name="points2D"/> list.
    /// </summary>
    /// <param name="points">List of 3D points to project.</param>
    /// <param name="points2D">List of 2D points where to output the solution.</param>
    public static void XZProjection(this IList<Vector3> points, List<Vector2> points2D)
    {
      points2D.EnsureCapacity(points.Count);
      for (int i = 0; i < points.Count; i++)
      {
        var p = points[i];
        // The output order is (Z, X), not (X, Z), which keeps the same cyclic axis order as the XY
        // and YZ projections.
        points2D.Add(new Vector2(p.X3, p.X1));
      }//for i
    }//XZProjection

    /// <summary>
    /// Finds the best projection that creates a 3D object that would project to the 2D polygon with
    /// maximal chances that the polygon is not simple.
    /// </summary>
    /// <param name="points">List of 3D points to project.</param>
    /// <param name="points2D">List of 2D points where to output the solution.</param>
    /// <param name="ommitedDimension">The dimension that is ommited (switry to 2D). 0 = X, 1 = Y, 2 = Z.</param>
    public static void BestProjectionTo2D(this IList<Vector3> points, List<Vector2> points2D, out int ommitedDimension)
    {
      //First find a dimension which to remove
      switch (points.Count)
      {
        // With no points there is nothing to project, so the method returns early, reports X as
        // omitted, and adds no output.
        case 0:
          ommitedDimension = 0;
          return;
        case 1:
          ommitedDimension = 2;
          break;
        case 2:
          // For a segment, the dropped axis is the dominant one of a vector perpendicular to the
          // segment, so the segment keeps its length in the projection.
          var v = points[0] - points[1];
          v = v.Perpendicular;
          ommitedDimension = v.AbsMaxComponentIndex;
          break;
        default:
          // A zero extent on an axis means all points share that coordinate. Dropping that axis
          // loses no information.
          MinMaxCoordinates(points, out Vector3 min, out Vector3 max);
          var extent = max - min;
          //If we find a dimension, where the extent is 0, then remove that dimension
          if (extent.X1 == 0)
            ommitedDimension = 0;
          else if (extent.X2 == 0)
            ommitedDimension = 1;
          else if (extent.X3 == 0)
            ommitedDimension = 2;
          else
          {
            // For a general polygon, the dropped axis is the dominant component of its Newell
            // normal. Projecting along the normal's largest axis keeps the projected area largest.
            v = Geometry.D3.Helper.NewellsNormal(points);
            ommitedDimension = v.AbsMaxComponentIndex;
          }
          break;
      }//switch

      // Any value other than 0 or 1 falls back to the XY projection.
      switch (ommitedDimension)
      {
        case 0: YZProjection(points, points2D); return;
        case 1: XZProjection(points, points2D); return;
        default: XYProjection(points, points2D); return;
      }//switch ommitedDimension
    }//XYProjection

    /// <summary>
    /// Finds the best projection that creates a 3D object that would project to the 2D polygon with
    /// maximal chances that the polygon is not simple.
    /// </summary>
    /// <param name="points">List of 3D points to project.</param>
    /// <param name="points2D">List of 2D points where to output the solution.</param>
    public static void BestProjectionTo2D(this IList<Vector3> points, List<Vector2> points2D)
    {
      // Same as the overload that reports the dimension, with the omitted dimension discarded.
      BestProjectionTo2D(points, points2D, out int ommitedDimension);
    }//XYProjection
       
    /// <summary>
    /// Angle between the two vectors in radians (0 to +pi). 
    /// </summary>
    public static double Angle<V>(this V vector1, V vector2)
      where V : struct, IVector<V, double>
    {
      // Zero-length input makes the division produce NaN, and Acos of NaN is NaN.
      double cos = vector1.DotProduct(vector2) / (vector1.Norm * vector2.Norm);

      // Clamped because rounding can push the cosine of parallel vectors slightly past ±1, and
      // Acos of such a value returns NaN.
      if (cos > 1)
        cos = 1;
      else if (cos < -1)
        cos = -1;

      return System.Math.Acos(cos);
    }//Angle

    /// <summary>
    /// Angle between the two normalized normal versors in radians (0 to +pi). 
    /// </summary>
    public static double AngleNormalized<V>(this V vector1, V vector2)
      where V : struct, IVector<V, double>
    {
      // Assumes both inputs already have unit length, so no division by the norms is done.
      double cos = vector1.DotProduct(vector2);

      if (cos > 1)
        cos = 1;
      else if (cos < -1)
        cos = -1;

      return System.Math.Acos(cos);
    }//AngleNormalized

    /// <summary>
    /// Angle between the two normalized normal versors in radians (0 to +pi). 
    /// </summary>
    public static float AngleNormalized(this Vector3F vector1, Vector3F vector2)
    {
      float cos = vector1.DotProduct(vector2);

      if (cos > 1)
        cos = 1;
      else if (cos < -1)
        cos = -1;

      return (float)System.Math.Acos(cos);
    }//AngleNormalized

    /// <summary>
    /// Angle between the two vectors in radians (0 to +pi). 
    /// </summary>
    public static float Angle(this Vector3F vector1, Vector3F vector2)
    {
      float cos = vector1.DotProduct(vector2) / (vector1.Norm * vector2.Norm);

      if (cos > 1)
        cos = 1;
      else if (cos < -1)
        cos = -1;

      return (float)System.Math.Acos(cos);
    }//Angle

    /// <summary>
    /// Checks that all the points are colinear to the first two in the list.
    /// </summary>
    /// <param name="angleTolerance">The angle tolerance in radians.</param>
    public static bool AreColinearPoints<V>(this IList<V> points, double angleTolerance)
      where V : struct, IVector<V, double>
    {
      // Clamps the tolerance to a tiny positive floor, so that a zero or negative tolerance still
      // allows rounding noise.
      angleTolerance = System.Math.Max(angleTolerance, 1e-12);
      points.Count.ValidateArgument(2, ComparisonOperators.GreaterOrEqualThan, "points.Count");
      var p0 = points[0];
      // The direction from the first point to the second is the reference. The first two points
      // must be distinct, or the normalized direction is undefined.
      var v = points[1];
      v.Minus(points[0]);
      v.Normalize();
      for (int i = 2; i < points.Count; i++)
      {
        var v1 = points[i];
        v1.Minus(p0);
        v1.Normalize();
        // Both the angle near 0 and the angle near π count as colinear, because a point may lie on
        // either side of the first point.
        var ang = System.Math.Abs(v.AngleNormalized(v1));
        if (!ang.Equal0(angleTolerance) && !ang.Equal(System.Math.PI, angleTolerance))
          return false;
      }//for i
      return true;
    }//AreColinearPoints

    /// <summary>
    /// Checks whether the three points are colinear.
    /// </summary>
    public static bool AreColinearPoints<V>(V point1, V point2, V point3, double angleTolerance = 1e-9)
      where V : struct, IVector<V, double>
    {
      // Same tolerance floor as the list overload.
      angleTolerance = System.Math.Max(angleTolerance, 1e-12);

      // The vectors are passed by value, so the in-place Minus and Normalize change only local
      // copies.
      point2.Minus(point1);
      point2.Normalize();
      point3.Minus(point1);
      point3.Normalize();
      var ang = System.Math.Abs(point2.AngleNormalized(point3));
      if (!ang.Equal0(angleTolerance) && !ang.Equal(System.Math.PI, angleTolerance))
        return false;

      return true;
    }//VectorsAreColinear

    /// <summary>
    /// Computes the average point from a points list.
    /// </summary>
    /// <param name="points">Points whose average to compute.</param>
    /// <returns>The average vector from the given vectors.</returns>
    public static Vector3 Average(this IList<Vector3> points)
    {
      // An empty list divides by a count of zero.
      var result = Vector3.Zero;
      for (int i = 0; i < points.Count; i++)
        result += points[i];
      return result / points.Count;
    }//Average

    /// <summary>
    /// Computes the average point from a points list.
    /// </summary>
    /// <param name="points">Points whose average to compute.</param>
    /// <returns>The average vector from the given vectors.</returns>
    public static Vector3 Average(this List<Vector3> points)
    {
      var result = Vector3.Zero;
      for (int i = 0; i < points.Count; i++)
        result += points[i];
      return result / points.Count;
    }//Average

    /// <summary>
    /// Computes the average point from a points list.
    /// </summary>
    /// <param name="points">Points whose average to compute.</param>
    /// <returns>The average vector from the given vectors.</returns>
    public static Vector2 Average(this IList<Vector2> points)
    {
      var result = Vector2.Zero;
      for (int i = 0; i < points.Count; i++)
        result += points[i];
      return result / points.Count;
    }//Average

    /// <summary>
    /// The centre of the bounding box, not the mean. For example, the points (0,0,0), (1,0,0) and
    /// (10,0,0) give (5,0,0), while their average is (11/3,0,0).
    /// </summary>
    public static Vector3 GeometricCenter(this IList<Vector3> points)
    {
      points.MinMaxCoordinates(out Vector3 min, out Vector3 max);
      return (min + max) / 2.0;
    }//GeometricCenter

    public static Vector2 GeometricCenter(this IList<Vector2> points)
    {
      points.MinMaxCoordinates(out Vector2 min, out Vector2 max);
      return (min + max) / 2.0;
    }//GeometricCenter

    /// <summary>
    /// Determines whether the given vector is uniform in each dimension with given percentual tolerance.
    /// </summary>
    /// <returns>True if the vector is uniform in each dimension within the given tolerance, false otherwise.</returns>
    public static bool IsUniform(this Vector3 vector, double percentualTolerance)
    {
      var dif12 = System.Math.Abs(vector.X1 - vector.X2);
      var dif13 = System.Math.Abs(vector.X1 - vector.X3);
      // The differences are taken relative to X1. For example, (10, 10.5, 9.8) with a tolerance of
      // 0.1 passes, since 0.05 < 0.1 and 0.02 < 0.1. When X1 is zero, the division gives infinity
      // or NaN.
      return (System.Math.Abs(dif12 / vector.X1) < percentualTolerance && System.Math.Abs(dif13 / vector.X1) < percentualTolerance);
    }//IsUniform

    /// <summary>
    /// Computes the radius of the given vector collection with respect to the given center.
    /// </summary>
    public static double ComputeRadius<V>(this IEnumerable<V> points, V center) where V : struct, IVector<V, double>
    {
      // Keeps the largest squared distance and takes a single square root at the end. An empty
      // sequence gives a radius of 0.
      double radiusSquared = 0;
      foreach (var pnt in points)
      {
        var distance = center.DistanceSquared(pnt);
        if (distance > radiusSquared)
          radiusSquared = distance;
      }//foreach Pnt
      return System.Math.Sqrt(radiusSquared);
    }//ComputeRadius

    /// <summary>
    /// Compares two vector lists for equality up to tolerance.
    /// </summary>
    public static bool ListEquals<V>(this IList<V> first, IList<V> second, double tolerance)
      where V : struct, IVector<V, double>
    {
      // Lists of different lengths are never equal. Otherwise the elements are compared pairwise
      // in order.
      if (first.Count != second.Count)
        return false;
      tolerance *= tolerance;
      for (int i = 0; i < first.Count; i++)
      {
        if (!first[i].DistanceSquared(second[i]).Equal0(tolerance))
          return false;
      }//for i
      return true;
    }//ListEquals

    /// <summary>
    /// Combines two optional transformations. If one of them is null, the other is returned. If
    /// both are null, the result is null.
    /// </summary>
    public static ITransformation<V, double> AppendIfNotNull<V>(this ITransformation<V, double> transformation, 
      ITransformation<V, double> otherTransformation)
        where V : struct, IVector<V, double>
    {
      if (transformation == null)
        return otherTransformation;

      if (otherTransformation != null)
        return transformation.Append(otherTransformation);
      return transformation;
    }//AppendIfNotNull

    /// <summary>
    /// Converts the given transformation to TransformationD3, or throws an exception if the conversion cannot be performed.
    /// If the transformation is null then identity is returned.
    /// </summary>
    public static TransformationD3 ToTransformationD3(this ITransformation<Vector3, double> transformation)
    {
      if (transformation == null)
        return TransformationD3.Identity;

      // Only these two concrete types can be converted. Any other implementation throws.
      if (transformation is TransformationD3)
        return (TransformationD3)transformation;
      if (transformation is MatrixD3)
        return new TransformationD3((MatrixD3)transformation);
      throw new NotSupportedException($"Unable to create {nameof(TransformationD3)} from: {transformation.GetType().Name}.");
    }//ToTransformationD3

    /// <summary>
    /// Converts the given transformation to MatrixD3, or throws an exception if the conversion cannot be performed.
    /// </summary>
    public static MatrixD3 ToMatrixD3(this ITransformation<Vector3, double> transformation)
    {
      if (transformation == null)
        return MatrixD3.Identity;

      if (transformation is TransformationD3)
        return ((TransformationD3)transformation).Matrix;
      if (transformation is MatrixD3)
        return (MatrixD3)transformation;
      throw new NotSupportedException($"Unable to create {nameof(MatrixD3)} from: {transformation.GetType().Name}.");
    }//ToMatrixD3

    /// <summary>
    /// Converts the given transformation to MatrixD2, or throws an exception if the conversion cannot be performed.
    /// </summary>
    public static MatrixD2 ToMatrixD2(this ITransformation<Vector2, double> transformation)
    {
      if (transformation == null)
        return MatrixD2.Identity;

      if (transformation is MatrixD2)
        return (MatrixD2)transformation;
      throw new NotSupportedException($"Unable to create {nameof(MatrixD2)} from: {transformation.GetType().Name}.");
    }//ToMatrixD2

    /// <summary>
    /// Transforms the points list by the given transformation.
    /// </summary>
    public static void TransformPoints<V>(this IList<V> points, ITransformation<V, double> transformation, int startIndex, int count)
      where V : struct, IVector<V, double>
    {
      for (int i = 0; i < count; i++)
        points[startIndex + i] = transformation.TransformPoint(points[startIndex + i]);
    }//TransformPoints

    /// <summary>
    /// Transforms the points list by the given transformation.
    /// </summary>
    public static void TransformVectors<V>(this IList<V> vectors, ITransformation<V, double> transformation)
      where V : struct, IVector<V, double>
    {
      int count = vectors.Count;
      for (int i = 0; i < count; i++)
        vectors[i] = transformation.TransformVector(vectors[i]);
    }//TransformVectors

    public static void TransformVectors<V>(this V[] vectors, ITransformation<V, double> transformation)
      where V : struct, IVector<V, double>
    {
      int count = vectors.Length;
      for (int i = 0; i < count; i++)
        transformation.TransformVector(ref vectors[i]);
    }//TransformVectors

    public static void TransformVectors<V>(this IList<V> vectors, ITransformation<V, double> transformation, int startIndex, int count)
      where V : struct, IVector<V, double>
    {
      for (int i = 0; i < count; i++)
        vectors[startIndex + i] = transformation.TransformVector(vectors[startIndex + i]);
    }//TransformVectors

    public static void Transform<V>(this IEnumerable<ITransformable<V>> items, ITransformation<V, double> transformation)
      where V : struct, IVector<V, double>
    {
      foreach (var item in items)
        item.Transform(transformation);
    }//Transform

    /// <summary>
    /// Computes the reflection vector of a normalizaed input versor direction against a normal vector.
    /// </summary>
    public static V ReflectionVector<V>(this V direction, V normal)
      where V : struct, IVector<V, double>
    {
      // Computes the reflection d - 2(n·d)n. The normal is a by-value copy and is reused as the
      // accumulator. It should have unit length for the formula to hold, and the result is
      // normalized.
      double dot = normal.DotProduct(direction);
      normal.Product(-2.0 * dot);
      normal.Plus(direction);
      return normal.Normalized;
    }//Reflected

    public static void AssertAreEqual(this Vector4 expected, Vector4 actual, double tolerance)
    {
      AssertAreEqual(expected.X1, actual.X1, tolerance, nameof(expected.X1));
      AssertAreEqual(expected.X2, actual.X2, tolerance, nameof(expected.X2));
      AssertAreEqual(expected.X3, actual.X3, tolerance, nameof(expected.X3));
      AssertAreEqual(expected.X4, actual.X4, tolerance, nameof(expected.X4));
    }//AssertAreEqual

    public static void AssertAreNotEqual(this Vector4 expected, Vector4 actual, double tolerance)
    {
      if (expected.X1.Equal(actual.X1, tolerance) && expected.X2.Equal(actual.X2, tolerance) &&
        expected.X3.Equal(actual.X3, tolerance) && expected.X4.Equal(actual.X4, tolerance))
      {
        throw new Exception("Values are equal.");
      }//if
    }//AssertAreNotEqual

    public static void AssertOffsetsAreEqual(this Vector3 expected, ITransformation<Vector3, double> transformation, double tolerance)
    {
      var actual = transformation.ToMatrixD3().Offset;
      AssertAreEqual(expected.X1, actual.X1, tolerance, nameof(expected.X1));
      AssertAreEqual(expected.X2, actual.X2, tolerance, nameof(expected.X2));
      AssertAreEqual(expected.X3, actual.X3, tolerance, nameof(expected.X3));
    }//AssertSituationEqual

    public static void AssertAreEqual(this Vector3 expected, Vector3 actual, double tolerance = 1e-12)
    {
      AssertAreEqual(expected.X1, actual.X1, tolerance, nameof(expected.X1));
      AssertAreEqual(expected.X2, actual.X2, tolerance, nameof(expected.X2));
      AssertAreEqual(expected.X3, actual.X3, tolerance, nameof(expected.X3));
    }//AssertAreEqual

    public static void AssertAreNotEqual(this Vector3 expected, Vector3 actual, double tolerance)
    {
      if (expected.X1.Equal(actual.X1, tolerance) && expected.X2.Equal(actual.X2, tolerance) &&
        expected.X3.Equal(actual.X3, tolerance))
      {
        throw new Exception("Values are equal.");
      }//if
    }//AssertAreNotEqual

    public static void AssertAreEqual(this Vector2 expected, Vector2 actual, double tolerance = 1e-12)
    {
      AssertAreEqual(expected.X1, actual.X1, tolerance, nameof(expected.X1));
      AssertAreEqual(expected.X2, actual.X2, tolerance, nameof(expected.X2));
    }//AssertAreEqual

    public static void AssertAreNotEqual(this Vector2 expected, Vector2 actual, double tolerance)
    {
      if (expected.X1.Equal(actual.X1, tolerance) && expected.X2.Equal(actual.X2, tolerance))
      {
        throw new Exception("Values are equal.");
      }//if
    }//AssertAreNotEqual

    public static void AssertAreEqual(this MatrixD2 expected, MatrixD2 actual, double tolerance)
    {
      // MatrixD2 is compared as a 3×3 block of entries, and MatrixD3 as 4×3.
      for (int i = 0; i < 3; i++)
      {
        for (int j = 0; j < 3; j++)
        {
          AssertAreEqual(expected[i, j], actual[i, j], tolerance, i, j);
        }//for j
      }//for i
    }//AssertAreEqual

    public static void AssertAreEqual(this MatrixD3 expected, MatrixD3 actual, double tolerance = 1e-12)
    {
      // Compares 4 rows by 3 columns, matching the offset row of an affine 3D matrix.
      for (int i = 0; i < 4; i++)
      {
        for (int j = 0; j < 3; j++)
        {
          AssertAreEqual(expected[i, j], actual[i, j], tolerance, i, j);
        }//for j
      }//for i
    }//AssertAreEqual

    public static void AssertAreEqual(this TransformationD3 expected, TransformationD3 actual, double tolerance)
    {
      AssertAreEqual(expected.Offset.X1, actual.Offset.X1, tolerance, $"{nameof(expected.Offset)}.{nameof(expected.Offset.X1)}");
      AssertAreEqual(expected.Offset.X2, actual.Offset.X2, tolerance, $"{nameof(expected.Offset)}.{nameof(expected.Offset.X2)}");
      AssertAreEqual(expected.Offset.X3, actual.Offset.X3, tolerance, $"{nameof(expected.Offset)}.{nameof(expected.Offset.X3)}");
      AssertAreEqual(expected.Scale.X1, actual.Scale.X1, tolerance, $"{nameof(expected.Scale)}.{nameof(expected.Scale.X1)}");
      AssertAreEqual(expected.Scale.X2, actual.Scale.X2, tolerance, $"{nameof(expected.Scale)}.{nameof(expected.Scale.X2)}");
      AssertAreEqual(expected.Scale.X3, actual.Scale.X3, tolerance, $"{nameof(expected.Scale)}.{nameof(expected.Scale.X3)}");
      AssertAreEqual(expected.AngleX1, actual.AngleX1, tolerance, nameof(expected.AngleX1));
      AssertAreEqual(expected.AngleX2, actual.AngleX2, tolerance, nameof(expected.AngleX2));
      AssertAreEqual(expected.AngleX3, actual.AngleX3, tolerance, nameof(expected.AngleX3));
    }//AssertAreEqual

    public static void AssertAreEqual(this Size2 expected, Size2 actual, double tolerance = 1e-12)
    {
      AssertAreEqual(expected.Width, actual.Width, tolerance, nameof(expected.Width));
      AssertAreEqual(expected.Height, actual.Height, tolerance, nameof(expected.Height));
    }//AssertAreEqual

    public static void AssertAreNotEqual(this Size2 expected, Size2 actual, double tolerance)
    {
      if (expected.Width.Equal(actual.Width, tolerance) && expected.Height.Equal(actual.Height, tolerance))
      {
        throw new Exception("Values are equal.");
      }//if
    }//AssertAreNotEqual

    public static void AssertAreEqual(this Size3 expected, Size3 actual, double tolerance)
    {
      AssertAreEqual(expected.Width, actual.Width, tolerance, nameof(expected.Width));
      AssertAreEqual(expected.Height, actual.Height, tolerance, nameof(expected.Height));
      AssertAreEqual(expected.Depth, actual.Depth, tolerance, nameof(expected.Depth));
    }//AssertAreEqual

    public static void AssertAreEqual(this Vector3F expected, Vector3F actual, double tolerance)
    {
      AssertAreEqual(expected.X1, actual.X1, tolerance, nameof(expected.X1));
      AssertAreEqual(expected.X2, actual.X2, tolerance, nameof(expected.X2));
      AssertAreEqual(expected.X3, actual.X3, tolerance, nameof(expected.X3));
    }//AssertAreEqual

    /// <summary>
    /// Returns a closed ring, with the first item repeated at the end. An empty list makes
    /// result[0] the default value, so a one-element array holding that default is returned.
    /// </summary>
    public static V[] AppendFirst<V>(this IList<V> items)
    {
      var result = new V[items.Count + 1];
      for (int i = 0; i < items.Count; i++)
        result[i] = items[i];
      result[result.Length - 1] = result[0];
      return result;
    }//AppendFirst

    static void AssertAreEqual(double expected, double actual, double tolerance)
    {
      if (expected.Equal(actual, tolerance) == false)
        throw new Exception($"Actual value ({actual}) is different then expected value ({expected}). Tolerance: {tolerance}.");
    }//AssertAreEqual

    static void AssertAreEqual(double expected, double actual, double tolerance, string propertyName)
    {
      if (expected.Equal(actual, tolerance) == false)
        throw new Exception($"Actual value ({actual}) is different then expected value ({expected}). Tolerance: {tolerance}, Property: {propertyName}.");
    }//AssertAreEqual

    static void AssertAreEqual(double expected, double actual, double tolerance, int i, int j)
    {
      if (expected.Equal(actual, tolerance) == false)
        throw new Exception($"Actual value ({actual}) is different then expected value ({expected}). Tolerance: {tolerance}. Indices: {i}, {j}.");
    }//AssertAreEqual
  }//Helper
}//namespace LorsaRa.Math.LinearAlgebra
