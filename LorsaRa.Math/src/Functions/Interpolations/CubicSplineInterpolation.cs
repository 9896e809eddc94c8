#region using

using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

#endregion

namespace LorsaRa.Math.Functions.Interpolations
{
  public class CubicSplineInterpolation : SplineInterpolation
  {
    #region Activator

    /// <summary>
    /// Provides a way to re-create instances of <see cref="CubicSplineInterpolation"/> objects from
    /// deserialized data.
    /// </summary>
    public class Activator : SplineInterpolation.Activator
    {
      /// <inheritdoc />
      public override object CreateObject(IDeserializationData data)
      {
        return new CubicSplineInterpolation();
      }

      /// <inheritdoc />
      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);

        ((CubicSplineInterpolation)item).IsNatural = (bool)data.GetPropertyValue("IsNatural");
        ((CubicSplineInterpolation)item).FirstParameter = (double)data.GetPropertyValue("FirstParameter");
        ((CubicSplineInterpolation)item).LastParameter = (double)data.GetPropertyValue("LastParameter");
      }
    }

    #endregion

    private bool _isNatural;

    private double _firstParameter;

    private double _lastParameter;

    /// <summary>
    /// Initializes a new instance of the <see cref="CubicSplineInterpolation"/>
    /// class to a natural cubic <see cref="SplineInterpolation"/>.
    /// </summary>
    public CubicSplineInterpolation(params Vector2[] points)
      : this((IList<Vector2>)points)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CubicSplineInterpolation"/>
    /// class to a natural cubic <see cref="SplineInterpolation"/>.
    /// </summary>
    public CubicSplineInterpolation(IList<Vector2> points)
      : this(true, 0.0, 0.0, points)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CubicSplineInterpolation"/>
    /// class to a non-natural cubic <see cref="SplineInterpolation"/>.
    /// </summary>
    /// <param name="firstParameter">Allows for curve adjustment at the left end of the spline.</param>
    /// <param name="lastParameter">Specifies the right end condition.</param>
    /// <param name="points">The interpolation points.</param>
    public CubicSplineInterpolation(double firstParameter, double lastParameter,
      params Vector2[] points)
      : this(firstParameter, lastParameter, (IList<Vector2>)points)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CubicSplineInterpolation"/>
    /// class to a non-natural cubic <see cref="SplineInterpolation"/>.
    /// </summary>
    /// <param name="firstParameter">Allows for curve adjustment at the left end of the spline.</param>
    /// <param name="lastParameter">Specifies the right end condition.</param>
    /// <param name="points">The interpolation points.</param>
    public CubicSplineInterpolation(double firstParameter, double lastParameter,
      IList<Vector2> points)
      : this(false, firstParameter, lastParameter, points)
    {
    }

    private CubicSplineInterpolation(bool isNatural, double firstParameter, double lastParameter, IList<Vector2> points)
      : base(points)
    {
      IsNatural = isNatural;

      FirstParameter = firstParameter;
      LastParameter = lastParameter;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="CubicSplineInterpolation"/>
    /// is of type natural cubic, i.e. it has 4 parameters per segment.
    /// </summary>
    public bool IsNatural
    {
      get { return _isNatural; }
      set
      {
        if (_isNatural == value)
        {
          return;
        }

        _isNatural = value;
        OnPropertyChanged("IsNatural");
        // Any change to an end condition invalidates the prepared segments and the cached
        // inversion.
        IsPrepared = false;
      }
    }

    /// <summary>
    /// Gets or sets one of the cubic interpolation parameters (first).
    /// </summary>
    public double FirstParameter
    {
      get { return _firstParameter; }
      set
      {
        if (_firstParameter == value)
        {
          return;
        }

        _firstParameter = value;
        OnPropertyChanged("FirstParameter");
        IsPrepared = false;
      }
    }

    /// <summary>
    /// Gets or sets one of the cubic interpolation parameters (last).
    /// </summary>
    public double LastParameter
    {
      get { return _lastParameter; }
      set
      {
        if (_lastParameter == value)
        {
          return;
        }

        _lastParameter = value;
        OnPropertyChanged("LastParameter");
        IsPrepared = false;
      }
    }

    // return 3
    public override int Degree
    {
      get { return 3; }
    }

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      data.AddValueType(_isNatural, "IsNatural");
      data.AddValueType(_firstParameter, "FirstParameter");
      data.AddValueType(_lastParameter, "LastParameter");
    }

    /// <inheritdoc />
    protected override int MinPointCount
    {
      // At least three points are needed to build the tridiagonal system in
      // PrepareSecondDerivatives.
      get { return 3; }
    }

    /// <inheritdoc />
    protected override bool PrepareSegments()
    {
      // The second derivatives must be known before the segment coefficients can be formed.
      double[] u = PrepareSecondDerivatives();

      int n = Points.Count - 1;

      /*
       * Each segment [X_i, X_{i+1}] is a cubic polynomial in ζ := (x - X_i):
       * f(ζ) = a + b*ζ + c*ζ^2 + d*ζ^3
       * with h_i := X_{i+1} - X_i and u_i the second derivative at X_i:
       * a = y_i
       * b = (y_{i+1} - y_i)/h_i - h_i*(u_{i+1} - u_i)/6 - h_i*u_i/2
       * c = u_i/2
       * d = (u_{i+1} - u_i)/(6*h_i)
       */

      double hi, hiDiff, uid;

      Vector2 pi;

      // calc f_i for each segment i (= 0,...,n-1)
      for (int i = 0; i < n; i++)
      {
        pi = Points[i];

        // Points are ordered before preparation, but two equal X values would make hi zero and
        // divide by it.
        hi = Points[i + 1].X1 - pi.X1;
        hiDiff = Points[i + 1].X2 - pi.X2;

        uid = u[i + 1] - u[i];

        SegmentWritable.Add(
          new Polynomial(
            pi.X2,
            hiDiff/hi - hi*uid/6 - hi*u[i]/2,
            u[i]/2,
            uid/(6*hi)));
      }

      return true;
    }

    /// <inheritdoc />
    protected override SplineInterpolation DoCreate(SplineInterpolation spline, IList<Vector2> points)
    {
      CubicSplineInterpolation c = spline as CubicSplineInterpolation;

      if (c == null)
      {
        // A non-cubic partner keeps this spline's settings. A cubic partner takes its IsNatural
        // value, and the end parameters become the average of both splines.
        return new CubicSplineInterpolation(IsNatural, FirstParameter, LastParameter, points);
      }
      else
      {
        return new CubicSplineInterpolation(
          c.IsNatural,
          (FirstParameter + c.FirstParameter) / 2.0,
          (LastParameter + c.LastParameter) / 2.0,
          points);
      }
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException">
    /// The function cannot be fully inverted because of its parameters.
    /// </exception>
    protected override Interpolation DoInvert()
    {
      // The base clones the spline and swaps the axes of the points. In a non-natural spline the
      // end slopes are dy/dx, so after inversion they become their reciprocals.
      CubicSplineInterpolation csi = (CubicSplineInterpolation)base.DoInvert();

      // A zero parameter stays zero instead of becoming 1 / 0.0.
      if (csi.FirstParameter == 0.0)
      {
        // A natural spline ignores these parameters, so a zero there is harmless; in a non-natural
        // spline a zero slope would turn into a vertical one.
        if (!IsNatural)
        {
          throw new NotSupportedException("CubicSplineInterpolation with 0 FirstParameter cannot be inverted.");
        }
      }
      else
      {
        csi.FirstParameter = 1.0 / csi.FirstParameter;
      }

      if (csi.LastParameter == 0.0)
      {
        if (!IsNatural)
        {
          throw new NotSupportedException("CubicSplineInterpolation with 0 LastParameter cannot be inverted.");
        }
      }
      else
      {
        csi.LastParameter = 1.0 / csi.LastParameter;
      }

      return csi;
    }

    /// <summary>
    /// Returns the second derivative at each point, n + 1 values. A natural spline fixes both ends
    /// at zero. Otherwise FirstParameter and LastParameter are the end slopes.
    /// </summary>
    private double[] PrepareSecondDerivatives()
    {
      int n = Points.Count - 1;

      // Calculate second derivatives of the cubic polynomials
      double[] u = new double[n + 1];

      /*
       * The second derivatives are found by solving the tridiagonal system
       * of the spline conditions: a forward elimination fills u and l,
       * a back substitution yields the second derivatives in u.
       */
      double[] l = new double[n];

      double d;

      double e;

      double g;

      double i;

      double j;

      double ll;

      double m;

      double n_;

      double o;

      // First element

      if (IsNatural)
      {
        u[0] = 0.0;

        l[0] = 0.0;
      }
      else
      {
        u[0] = -0.5;

        // Note: Xi = Points[i].X1, Yi = Points[i].X2
        Vector2 p0 = Points[0];
        Vector2 p1 = Points[1];

        d = p1.X1 - p0.X1;
        e = p1.X2 - p0.X2;

        // Clamped start: l[0] = 3/h·((y1 - y0)/h - slope). Together with u[0] = -0.5 this encodes
        // the first-derivative condition.
        l[0] = 3.0/d*(e/d - FirstParameter);
      }

      for (int k = 1; k < n; k++)
      {
        Vector2 pk = Points[k];
        Vector2 pkp11 = Points[k + 1];
        // element at position k - 1
        Vector2 pkn11 = Points[k - 1];

        // hi := X_i - X_{i-1} = pk.X1 - (Points[k - 1].X1);
        d = pk.X1 - pkn11.X1;

        // hi1 := X_{i + 1} - X_i = pkp11.X1 - pk.X1;
        j = pkp11.X1 - pk.X1;

        // ll := X_{i + 1} - X_{i-1};
        ll = pkp11.X1 - pkn11.X1;

        // yi := Y_i - Y_{i - 1} = pk.X2 - (Points[k - 1].X2);
        e = pk.X2 - pkn11.X2;

        // yi1 := Y_{i+1} - y_i = pkp11.X2 - pk.X2;
        m = pkp11.X2 - pk.X2;

        // g is the left interval's share of the span over two intervals. Evenly spaced points give
        // 0.5.
        g = d/ll;

        // i := g * u_{i-1} + 2
        i = g*u[k - 1] + 2.0;
        // u[ListPosition k] := (g - 1) / i
        u[k] = (g - 1.0)/i;

        // l[k] = ( f(x_{i+1}) - f(x_i) ) / h_{i+1} - ( f(x_i) - f(x_{i-1}) ) / h_i
        l[k] = m/j - e/d;
        // l[k] = ( 6 l[k] / ll - g l[k - 1] ) / i
        l[k] = (6.0*l[k]/ll - g*l[k - 1])/i;
      }

      // Last element

      if (IsNatural)
      {
        n_ = 0.0;
        o = 0.0;
      }
      else
      {
        n_ = 0.5;

        Vector2 v1 = Points[n];
        Vector2 v2 = Points[n - 1];

        d = v1.X1 - v2.X1;
        e = v1.X2 - v2.X2;

        o = (3.0/d)*(LastParameter - e/d);
      }

      // Closes the forward elimination with the end condition. In the natural case n_ = o = 0,
      // which gives u[n] = 0.
      u[n] = (o - n_ * l[n - 1]) / (n_ * u[n - 1] + 1.0);

      // Back substitution yields the second derivatives.
      for (int k = n - 1; k >= 0; k--)
      {
        // During elimination u held the multipliers and l the right-hand sides. Here they are
        // combined so that u holds the second derivatives.
        u[k] = u[k] * u[k + 1] + l[k];
      }

      return u;
    }
  }
}
