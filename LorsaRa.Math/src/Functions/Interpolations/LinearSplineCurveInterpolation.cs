#region using

using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;

#endregion

namespace LorsaRa.Math.Functions.Interpolations
{
  public class LinearSplineCurveInterpolation : SplineCurve
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LinearSplineCurveInterpolation"/> class.
    /// </summary>
    /// <param name="points">The curve points.</param>
    public LinearSplineCurveInterpolation(params Vector2[] points)
      : this((IList<Vector2>)points)
    {
      
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinearSplineCurveInterpolation"/> class.
    /// </summary>
    /// <param name="points">The curve points.</param>
    public LinearSplineCurveInterpolation(IList<Vector2> points)
      : base(new LinearSplineInterpolation(null), new LinearSplineInterpolation(null))
    {
      // X and Y are each interpolated over the accumulated chord length, which lets the curve turn
      // back in x.
      SetXYFunctions(points);
    }

    /// <summary>
    /// Sets the points of the x and y functions, parameterized by the accumulated distance.
    /// </summary>
    /// <param name="points">The curve points.</param>
    /// <exception cref="ArgumentException">
    /// The number of <paramref name="points"/> is less than 2.
    /// </exception>
    public void SetXYFunctions(IList<Vector2> points)
    {
      int pointCount = points.Count;

      if (pointCount < 2)
      {
        throw new ArgumentException(string.Format("Number of points ({0}) must be >= 2.", pointCount), "points");
      }

      // ValidateFunction guarantees that both functions are LinearSplineInterpolation.
      LinearSplineInterpolation xFunction = XFunction as LinearSplineInterpolation;
      LinearSplineInterpolation yFunction = YFunction as LinearSplineInterpolation;

      var xPoints = xFunction.Points;
      var yPoints = yFunction.Points;

      xPoints.Clear();
      yPoints.Clear();

      double parameter = 0.0;

      for (int i = 0; i < pointCount; i++)
      {
        Vector2 v = points[i];

        if (i > 0)
        {
          // The parameter is the path length so far. For example, the points (0,0), (3,4), (3,5)
          // get the parameters 0, 5 and 6.
          parameter += v.Distance(points[i - 1]);
        }

        xPoints.Add(new Vector2(parameter, v.X1));
        yPoints.Add(new Vector2(parameter, v.X2));
      }
    }

    /// <inheritdoc />
    protected override void ValidateFunction(IFunction1<double, double> function, bool xFunction)
    {
      if (! (function is LinearSplineInterpolation))
      {
        throw new NotSupportedException();
      }
    }
  }
}
