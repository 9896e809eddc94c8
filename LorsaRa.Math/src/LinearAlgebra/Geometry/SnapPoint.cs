using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents point collected by tolerance test.
  /// </summary>
  public struct SnapPoint<V> where V : struct, IVector<V, double>
  {
    /// <summary>
    /// Point position in world.
    /// </summary>
    public V WorldPosition { get; set; }
    /// <summary>
    /// Point position on screen.
    /// </summary>
    public Vector2 OnViewportPosition { get; set; }
    /// <summary>
    /// Type of snap point.
    /// </summary>
    public SnapPointType Type { get; set; }

    /// <summary>
    /// Default value.
    /// </summary>
    public static readonly SnapPoint<V> Default = new SnapPoint<V>();

    /// <summary>
    /// Snaps to the corner that shows nearest the cursor on the viewport, within the tolerance;
    /// false, leaving snapPoint as it was, when none is that close.
    /// </summary>
    public static bool GetSnapCorner(IList<V> corners, ISnapParameters<V> parameters, ref SnapPoint<V> snapPoint)
    {
      bool found = false;
      double best = parameters.Tolerance * parameters.Tolerance;
      foreach (var corner in corners)
      {
        V world = ToWorld(corner, parameters);
        Vector2 onViewport = ToViewport(world, parameters);
        double distance = (onViewport - parameters.CursorPosition).NormSquared;
        if (distance <= best)
        {
          best = distance;
          found = true;
          snapPoint = new SnapPoint<V> { WorldPosition = world, OnViewportPosition = onViewport, Type = SnapPointType.Corner };
        }
      }
      return found;
    }

    /// <summary>
    /// Snaps to the point of an edge that shows nearest the cursor on the viewport, within the
    /// tolerance; with a step above zero the point moves to whole steps from the edge's start.
    /// </summary>
    public static bool GetSnapPoint(IList<PointTuple<V>> edges, double step, ISnapParameters<V> parameters, ref SnapPoint<V> snapPoint)
    {
      bool found = false;
      double best = parameters.Tolerance * parameters.Tolerance;
      foreach (var edge in edges)
      {
        V start = ToWorld(edge.Point1, parameters), end = ToWorld(edge.Point2, parameters);
        Vector2 a = ToViewport(start, parameters), b = ToViewport(end, parameters), ab = b - a;
        double t = ab.NormSquared > 0 ? (parameters.CursorPosition - a).DotProduct(ab) / ab.NormSquared : 0;
        t = System.Math.Max(0, System.Math.Min(1, t));
        V direction = end;
        direction.Minus(start);
        double length = direction.Norm;
        if (step > 0 && length > 0)
          t = System.Math.Min(1, System.Math.Round(t * length / step) * step / length);
        direction.Product(t);
        V world = start;
        world.Plus(direction);
        Vector2 onViewport = ToViewport(world, parameters);
        double distance = (onViewport - parameters.CursorPosition).NormSquared;
        if (distance <= best)
        {
          best = distance;
          found = true;
          snapPoint = new SnapPoint<V> { WorldPosition = world, OnViewportPosition = onViewport, Type = SnapPointType.EdgePoint };
        }
      }
      return found;
    }

    private static V ToWorld(V point, ISnapParameters<V> parameters) =>
      parameters.ToWorldTransformation == null ? point : parameters.ToWorldTransformation.TransformPoint(point);

    private static Vector2 ToViewport(V world, ISnapParameters<V> parameters)
    {
      V onViewport = parameters.WorldToViewport == null ? world : parameters.WorldToViewport.TransformPoint(world);
      return new Vector2(onViewport[0], onViewport[1]);
    }

    /// <summary>
    /// Compare two points by their cursor-wise importance.
    /// </summary>
    public static bool IsFirstMoreImportantThanSecond(Vector2 cursorPosition, SnapPoint<V> first, SnapPoint<V> second)
    {
      var firstType = first.Type;
      var secondType = second.Type;

      // Type takes precedence: a higher enum value always wins, and distance to the cursor decides
      // only on ties.
      if (firstType > secondType)
        return true;
      else if (secondType > firstType)
        return false;

      return IsFirstCloserToCursor(cursorPosition, first.OnViewportPosition, second.OnViewportPosition);
    }

    /// <summary>
    /// Compare two points by their position relative to cursor.
    /// </summary>
    public static bool IsFirstCloserToCursor(Vector2 cursorPosition, Vector2 first, Vector2 second)
    {
      // Squared norms avoid a square root; equal distances return false, so neither point beats
      // the other.
      return (cursorPosition - second).NormSquared > (cursorPosition - first).NormSquared;
    }
  }
}
