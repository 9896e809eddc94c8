#region using

using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

#endregion

namespace LorsaRa.Math.Functions.Interpolations
{
  public class LinearSplineInterpolation : SplineInterpolation
  {
    #region Activator

    /// <summary>
    /// Provides a way to re-create instances of <see cref="LinearSplineInterpolation"/> objects from
    /// deserialized data.
    /// </summary>
    public class Activator : SplineInterpolation.Activator
    {
      /// <inheritdoc />
      public override object CreateObject(IDeserializationData data)
      {
        return new LinearSplineInterpolation();
      }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="LinearSplineInterpolation"/>
    /// class.
    /// </summary>
    /// <param name="points">The interpolation points.</param>
    public LinearSplineInterpolation(params Vector2[] points)
      : base(points)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinearSplineInterpolation"/>
    /// class.
    /// </summary>
    /// <param name="points">The interpolation points.</param>
    public LinearSplineInterpolation(IList<Vector2> points)
      : base(points)
    {
    }

    // return 1
    public override int Degree
    {
      get { return 1; }
    }

    /// <inheritdoc />
    protected override int MinPointCount
    {
      get { return 2; }
    }

    /// <inheritdoc />
    protected override bool PrepareSegments()
    {
      int n = Points.Count - 1;

      for (int i = 0; i < n; i++)
      {
        Vector2 p1 = Points[i];
        Vector2 p2 = Points[i + 1];

        double x = p2.X1 - p1.X1;
        // x is zero for repeated abscissas, which gives an infinite or NaN slope.
        double y = p2.X2 - p1.X2;

        SegmentWritable.Add(
          new Polynomial(
            p1.X2,
            y / x));
      }

      return true;
    }

    /// <inheritdoc />
    protected override SplineInterpolation DoCreate(SplineInterpolation spline, IList<Vector2> points)
    {
      return new LinearSplineInterpolation(points);
    }
  }
}
