#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

#endregion

namespace LorsaRa.Math.Functions
{
  ///Polynomial
  public class Polynomial : Function1<double, double>, IFormattable, ISerializable
  {
    #region Activator

    /// <summary>
    /// Provides a way to re-create instances of <see cref="Polynomial"/> objects from
    /// deserialized data.
    /// </summary>
    public class Activator : IObjectActivator
    {
      /// <inheritdoc />
      public bool CanFillProperties
      {
        get { return false; }
      }
      
      /// <see cref="IObjectActivator.CreateObject"/>
      public object CreateObject(IDeserializationData data)
      {
        // Only the coefficient list stored under "A" is read back, so the constructor trims it
        // exactly as for any fresh instance.
        return new Polynomial((IEnumerable<double>)data.GetPropertyValue("A"));
      }

      /// <notsupported />
      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotSupportedException();
      }
    }

    #endregion

    /// <summary>
    /// Coefficients ordered by power: _a[i] belongs to x^i. Outside of the constructors' trimming,
    /// nothing keeps trailing zeros away, because A exposes this list directly.
    /// </summary>
    private List<double> _a;

    /// <summary>
    /// Initializes a new instance of the <see cref="Polynomial"/> class.
    /// </summary>
    /// <param name="a">Coefficients of the polynomial.</param>
    public Polynomial(params double[] a)
      : this((IEnumerable<double>)a)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Polynomial"/> class.
    /// </summary>
    /// <param name="a">Coefficients of the polynomial.</param>
    public Polynomial(IEnumerable<double> a)
    {
      // The input is copied, so later changes to the caller's sequence do not reach this
      // polynomial.
      _a = new List<double>(a);
      TrimToDegree();
    }

    /// <summary>
    /// Gets a collection of coefficients of the function T.
    /// <para>
    /// The coefficients are order by power of the polynomial variable.
    /// </para>
    /// </summary>
    public IList<double> A
    {
      get { return _a; }
    }

    /// <summary>
    /// Gets the actual degree of the polynomial. The idea is, a polynomial of degree 3, which
    /// only has x^2 member (3rd and 1st coefficient are zero) is actually just a polynomial 
    /// of degree 2. The returned value is always one lower than <see cref="A"/>.Count.
    /// </summary>
    /// <value>(Estimated) Degree of the polynomial, or 0 if all coefficients are zero.</value>
    public int Degree
    {
      get
      {
        int deg = DegreeA;

        if (deg < 0)
        {
          deg = 0;
        }

        return deg;
      }
    }

    /// <summary>
    /// Similar to <see cref="Degree"/> but in case the highest coefficients are 0, -1 is returned.
    /// </summary>
    public int DegreeA
    {
      get
      {
        // Walks down from the top coefficient and skips exact zeros; an empty list or an all-zero
        // list both give -1.
        int deg = A.Count - 1;
        
        for (int i = deg; i >= 0; i--)
        {
          if (A[i] != 0.0)
          {
            break;
          }

          deg--;
        }

        return deg;
      }
    }

    /// <summary>
    /// Adds up two polynomials.
    /// </summary>
    /// <param name="p1">First polynomial.</param>
    /// <param name="p2">Second polynomial.</param>
    /// <returns>Sum of <paramref name="p1"/> and <paramref name="p2"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="p1"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="p2"/> is <c>null</c>.</exception>
    public static Polynomial operator+(Polynomial p1, Polynomial p2)
    {
      if (p1 == null)
      {
        throw new ArgumentNullException("p1");
      }

      if (p2 == null)
      {
        throw new ArgumentNullException("p2");
      }

      int deg1 = p1.DegreeA;
      int deg2 = p2.DegreeA;
      int maxDeg = System.Math.Max(deg1, deg2);

      // Both operands are zero, so the sum is the empty (zero) polynomial.
      if (maxDeg < 0)
      {
        return new Polynomial();
      }

      var ret = new double[maxDeg + 1];

      for (int i = 0; i <= maxDeg; i++)
      {
        // Terms above an operand's real degree count as zero, so trailing zeros in A are never
        // read.
        ret[i] =
          (i <= deg1 ? p1.A[i] : 0.0) +
          (i <= deg2 ? p2.A[i] : 0.0);
      }

      return new Polynomial(ret);
    }

    /// <summary>
    /// Multiples a polynomial with a factor
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="p"/> is <c>null</c>.</exception>
    public static Polynomial operator*(double c, Polynomial p)
    {
      if (p == null)
      {
        throw new ArgumentNullException("p");
      }

      // A zero polynomial stays empty rather than becoming a list of scaled zeros.
      if (p.DegreeA < 0)
      {
        return new Polynomial();
      }

      var t = new double[p.A.Count];

      p.A.CopyTo(t, 0);

      for (int i = 0; i < t.Length; i++)
      {
        t[i] *= c;
      }

      return new Polynomial(t);
    }


    /// <summary>
    /// Multiples a polynomial with a factor
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="p"/> is <c>null</c>.</exception>
    public static Polynomial operator*(Polynomial p, double c)
    {
      return c * p;
    }

    /// <summary>
    /// Dividews a polynomial with a factor
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="p"/> is <c>null</c>.</exception>
    public static Polynomial operator/(Polynomial p, double c)
    {
      // Dividing by zero gives infinite or NaN coefficients; no exception is thrown.
      return p * (1.0 / c);
    }

    /// <summary>
    /// Negates a polynomial.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="p"/> is <c>null</c>.</exception>
    public static Polynomial operator-(Polynomial p)
    {
      return -1.0 * p;
    }

    /// <summary>
    /// Subtracts two polynomials.
    /// </summary>
    /// <param name="p1">The minuend polynomial.</param>
    /// <param name="p2">The p2.</param>
    /// <returns>The difference between <paramref name="p1"/> and <paramref name="p2"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="p1"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="p2"/> is <c>null</c>.</exception>
    public static Polynomial operator-(Polynomial p1, Polynomial p2)
    {
      return p1 + -p2;
    }

    /// <summary>
    /// Shifts the graph by (X1, X2): the result is p(x - X1) + X2. For example, x^2 shifted by (1,
    /// 0) becomes x^2 - 2x + 1.
    /// </summary>
    public static Polynomial operator+(Polynomial p, Vector2 shift)
    {
      if (p == null)
      {
        throw new ArgumentNullException("p");
      }

      int deg = p.DegreeA;

      if (deg < 0)
      {
        // A zero polynomial shifted this way is just the constant X2; the horizontal part has no
        // effect on it.
        return new Polynomial(shift.X2);
      }

      if ((shift.X1 == 0.0) && (shift.X2 == 0.0))
      {
        return new Polynomial(p.A);
      }

      var ret = new double[deg + 1];

      if (shift.X1 != 0.0)
      {
        int i, j, l;
        double c;

        double d;

        double[] px = new double[deg + 1];
        double val0 = 1.0;

        // px[i] holds X1^i and is used for the binomial expansion below.
        for (i = 0; i <= deg; i++)
        {
          px[i] = val0;
          val0 *= shift.X1;
        }

        for (j = 0; j <= deg; j++)
        {
          for (l = 0; l <= deg; l++)
          {
            // For l < j, CombinationDouble.Evaluate is expected to return 0, which skips the term
            // and keeps px[l - j] from reading a negative index.
            d = CombinationDouble.Evaluate(l, j);

            if (d != 0.0)
            {
              // The sign (-1)^(l+j) equals (-1)^(l-j), which comes from expanding (x - X1)^l.
              c = (((l + j)%2 == 0) ? 1 : -1);
              ret[j] += c * d * px[l - j] * p.A[l];
            }
          }
        }
      }
      else
      {
        for (int i = 0; i <= deg; i++)
        {
          ret[i] = p.A[i];
        }
      }

      if (shift.X2 != 0.0)
      {
        ret[0] += shift.X2;
      }

      return new Polynomial(ret);
    }

    public static Polynomial operator+(Vector2 shift, Polynomial p)
    {
      return p + shift;
    }

    public static Polynomial operator-(Polynomial p, Vector2 shift)
    {
      return p + -shift;
    }


    /// <summary>
    /// Gets the length of the function.
    /// This function must be of degree 0 or 1.
    /// </summary>
    /// <see cref="Function1{T, TR}.GetLength(T, T)"/>
    /// <notsupported />
    public double GetLength(double x1, double x2)
    {
      if (x1 == x2)
      {
        return 0d;
      }

      // The result is only the straight-line distance, so it is exact only when the graph is a
      // line.
      if (DegreeA > 1)
      {
        throw new NotSupportedException("Only polynomial up to degree 1 is supported.");
      }

      double dx = x2 - x1;
      double dy = Evaluate(x2) - Evaluate(x1);

      return System.Math.Sqrt((dx * dx) + (dy * dy));
    }

    /// <summary>
    /// Removes all coefficients with a higher index than the
    /// last non-zero coefficient.
    /// </summary>
    public void TrimToDegree()
    {
      // make degree == A.Count - 1

      for (int i = A.Count - 1; i > this.DegreeA; i--)
      {
        // Removes from the end, so lower indices are not moved while the loop runs.
        A.RemoveAt(i);
      }
    }

    /// <summary>
    /// Solves (if possible) the polynomial for y=0.
    /// </summary>
    /// <param name="interval">Limit to the abscissas to accept.</param>
    /// <returns>The x value(s) at which <c>x(y=0)</c> matches.</returns>
    /// <exception cref="NotSupportedException">
    /// Only polynomial up to degree 3 can be solved.
    /// </exception>
    public IList<double> Solve(IInterval<double> interval)
    {
      List<double> ret = new List<double>();

      switch (DegreeA)
      {
        case -1:
        case 0:
          // Constants and the zero polynomial yield null, not an empty list, even when the
          // constant is zero and every x would be a root.
          return null;

        case 1:
          ret.Add(-A[0] / A[1]);
          break;

        case 2:
          //p*x^2+q*x+r=y
          double p = A[2];
          double q = A[1];
          double r = A[0];

          // Discriminant. A negative value means no real roots and returns null.
          double d = q * q - 4.0 * p * r;

          if (d < 0.0)
          {
            return null;
          }

          if (d == 0.0)
          {
            ret.Add(-q / p / 2.0);
          }
          else if (q == 0.0)
          {
            // With q equal to zero the roots are ±sqrt(-r/p); this branch is reached only when d >
            // 0, so -r/p is positive.
            double v2 = System.Math.Sqrt(-r / p);
            ret.Add(v2);
            ret.Add(-v2);
          }
          else
          {
            // Adds sqrt(d) with the same sign as q so that no two nearly equal numbers are
            // subtracted. The second root then comes from the product of the roots, r/p. For
            // example, x^2 - 3x + 2 gives q2 = 3, and the roots are 1 and 2.
            double q2 = -(q + System.Math.Sign(q) * System.Math.Sqrt(d)) / 2.0;
            ret.Add(q2 / p);
            ret.Add(r / q2);
          }

          break;

        case 3:
          // The cubic is first made monic: x^3 + kx^2 + lx + m.
          double k = A[2] / A[3];
          double l = A[1] / A[3];
          double m = A[0] / A[3];

          double kkd9 = (k * k - 3 * l) / 9.0;
          double kkdkkk = (2 * k * k * k - 9 * k * l + 27 * m);
          double q3 = kkdkkk / 54.0;
          double q3q3 = q3 * q3;
          double p9p9p9 = kkd9 * kkd9 * kkd9;

          // if q3q3 < p9p9p9 -> three roots
          if (q3q3 < p9p9p9)
          {
            double iphi = System.Math.Acos(q3 / System.Math.Sqrt(p9p9p9)) / 3.0;
            double kd3 = k / 3.0;
            double rKomp = 2 * System.Math.PI / 3;
            double pm9 = -2.0 * System.Math.Sqrt(kkd9);

            ret.Add(pm9 * System.Math.Cos(iphi) - kd3);
            ret.Add(pm9 * System.Math.Cos(iphi + rKomp) - kd3);
            ret.Add(pm9 * System.Math.Cos(iphi - rKomp) - kd3);
          }
          else
          {
            // A single real root by Cardano's method. The sign is set explicitly because Pow with
            // a fractional exponent returns NaN for negative bases.
            double ud = -System.Math.Sign(q3) * System.Math.Pow(System.Math.Abs(q3) + System.Math.Sqrt(q3q3 - p9p9p9), 1.0/3.0);
            // When ud is zero, vd is also taken as zero to avoid dividing by zero.
            double vd = (ud != 0.0) ? kkd9/ud : 0.0;

            ret.Add(ud + vd - k/3.0);
          }

          break;

        default:
          throw new NotSupportedException("Only polynomial up to degree 3 can be solved.");
      }

      // A null interval accepts every root. If the filter removes all of them, the result is null,
      // not an empty list.
      if (interval != null)
      {
        /*
         * Remove any values that are not in the requested interval.
         */
        for (int i = ret.Count - 1; i >= 0; i--)
        {
          if (!interval.Contains(ret[i]))
          {
            ret.RemoveAt(i);
          }
        }

        if (ret.Count == 0)
        {
          return null;
        }
      }

      // Roots are always returned in ascending order.
      ret.Sort();

      return ret;
    }

    /// <summary>
    /// Solves (if possible) the polynomial for the given <paramref name="y"/>.
    /// </summary>
    /// <param name="y">The ordinate to solve for.</param>
    /// <param name="interval">Limit to the abscissas to accept.</param>
    /// <returns>The x value(s) at which the polynomial equals <paramref name="y"/>.</returns>
    public IList<double> Solve(double y, IInterval<double> interval)
    {
      if (y == 0.0)
      {
        return Solve(interval);
      }

      var v = new Polynomial(y);
      // Solves p(x) - y = 0.
      return (this - v).Solve(interval);
    }

    /// <summary>
    /// Calculates the abscissas at which this polynomial and <paramref name="p"/> intersect.
    /// </summary>
    /// <param name="p">The other polynomial.</param>
    /// <param name="interval">Limit to the abscissas to accept.</param>
    /// <returns>The x value(s) of the intersections.</returns>
    public IList<double> Intersect(Polynomial p, IInterval<double> interval)
    {
      if (p == null)
      {
        throw new ArgumentNullException("p");
      }

      return (this - p).Solve(interval);
    }

    /// <summary>
    /// Derives the current function.
    /// </summary>
    /// <returns>The derived function of the current one.</returns>
    public Polynomial Derive()
    {
      int deg = DegreeA;

      // The derivative of a constant or of zero is the empty polynomial.
      if (deg <= 0)
      {
        return new Polynomial();
      }

      var n = new double[deg];

      for (int i = 0; i < deg; i++)
      {
        n[i] = A[i + 1] * (i + 1);
      }

      return new Polynomial(n);
    }

    /// <summary>
    /// Integrates the current function.
    /// </summary>
    /// <param name="c">
    /// One indefinite integral.
    /// </param>
    /// <returns>The integrated function of the current one.</returns>
    public Polynomial Integrate(double c)
    {
      int deg = DegreeA;

      // When A is all zero, deg is -1, so the result is just the constant c.
      var n = new double[deg + 2];

      n[0] = c;

      for (int i = 0; i <= deg; i++)
      {
        n[i + 1] = A[i] / (i + 1);
      }

      return new Polynomial(n);
    }

    /// <summary>
    /// Returns the <see cref="string"/> representation of the polynomial.
    /// </summary>
    /// <inheritdoc cref="IFormattable.ToString(string, IFormatProvider)"/>
    public string ToString(string format, IFormatProvider formatProvider)
    {
      int deg = DegreeA;

      if (deg < 0)
      {
        // The zero polynomial prints as "0" rather than as an empty string.
        return "0";
      }

      var sb = new StringBuilder();

      for (int i = 0; i <= deg; i++)
      {
        double a = A[i];
        if (a == 0.0)
        {
          continue;
        }

        // The first nonzero term keeps its own sign. After that, negatives are printed as " - "
        // followed by the absolute value, for example "1 - 2x + x^2".
        if (sb.Length > 0)
        {
          if (a > 0)
          {
            sb.Append(" + ");
          }
          else
          {
            sb.Append(" - ");
            a *= -1.0;
          }
        }

        sb.Append(a.ToString(format, formatProvider));

        if (i > 0)
        {
          sb.Append("x");
        }

        if (i > 1)
        {
          sb.AppendFormat("^{0}", i);
        }
      }

      return sb.ToString();
    }

    /// <inheritdoc />
    public override string ToString()
    {
      return ToString(null, null);
    }

    /// <inheritdoc />
    public void Serialize(ISerializationData data)
    {
      data.AddArray(_a, "A");
    }

    /// <inheritdoc />
    protected override double DoEvaluate(double parameter)
    {
      // An empty coefficient list evaluates to zero.
      if (A.Count == 0)
      {
        return 0;
      }

      // Evaluates with running powers of x. DegreeA bounds the loop, so trailing zeros cost
      // nothing; an all-zero A of nonzero length gives deg -1 and returns A[0], which is 0.
      double acc = A[0];

      int deg = DegreeA;
      if (deg == 0)
      {
        return acc;
      }

      /*
       * Skip the first run since it has no argument.
       */
      // f(x) = a + b*x + c*x^2
      double x = parameter;

      for (int i = 1; i <= deg; i++)
      {
        acc += A[i] * x;
        x *= parameter;
      }

      return acc;
    }

    /// <inheritdoc />
    protected override object DoClone(object context)
    {
      Polynomial c = base.DoClone(context) as Polynomial;
      // The clone gets its own coefficient list, so editing A on one instance does not affect the
      // other.
      c._a = new List<double>(_a);
      return c;
    }
  }
}
