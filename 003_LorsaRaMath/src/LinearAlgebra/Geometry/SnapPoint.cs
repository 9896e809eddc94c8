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
