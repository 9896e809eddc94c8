/*
 * Holds one snap candidate, with its world position, its viewport position and its type, and ranks
 * two candidates against each other. The higher type wins; between equal types the candidate
 * nearer the cursor on the viewport wins.
 */
using System;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Geometry
{
  public struct SnapPoint<V>
    where V : struct, IVector<V, double>
  {
    public V WorldPosition
    {
      get;
      set;
    }

    public Vector2 OnViewportPosition
    {
      get;
      set;
    }

    public SnapPointType Type
    {
      get;
      set;
    }

    public static readonly SnapPoint<V> Default = new SnapPoint<V>();

    public static bool ImportanceComparission(
      Vector2 cursorPosition,
      SnapPoint<V> first,
      SnapPoint<V> second)
    {
      SnapPointType typeFirst = first.Type;
      SnapPointType typeSecond = second.Type;
      if (typeFirst > typeSecond)
        return true;
      if (typeSecond > typeFirst)
        return false;
      // Squared distances give the same order as true distances without a square root. For equal
      // distances this returns false, so first does not win a tie.
      Vector2 v = cursorPosition - second.OnViewportPosition;
      double d2 = v.NormSquared;
      return d2 > (cursorPosition - first.OnViewportPosition).NormSquared;
    }
  }
}
