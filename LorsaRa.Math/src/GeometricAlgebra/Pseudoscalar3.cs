/*
 * A real multiple x·i of the unit pseudoscalar of three-dimensional geometric algebra. It is a
 * mutable struct: each operator receives copies, applies an in-place method such as Plus or Invert
 * to its copy and returns it, so the operands are left unchanged. Because i² = −1, the product of
 * two pseudoscalars is a real number equal to minus the product of their coefficients.
 */
using System;

namespace LorsaRa.Math.GeometricAlgebra
{
    public struct Pseudoscalar3 : IEquatable<Pseudoscalar3>, IFormattable
    {
        public static readonly Pseudoscalar3 I = new Pseudoscalar3(1);
        public static readonly Pseudoscalar3 Zero = new Pseudoscalar3(0);
        private double _x;

        public Pseudoscalar3(double x)
        {
            _x = x;
        }

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        public bool IsZero => _x == 0;
        public double NormSquared => _x * _x;
        public double Norm => System.Math.Abs(_x);

        #region Operators

        /// <summary>
        /// p1 is a by-value copy, so calling Plus on it does not change the caller's operand.
        /// </summary>
        public static Pseudoscalar3 operator +(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            p1.Plus(p2);
            return p1;
        }

        public static Pseudoscalar3 operator -(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            p1.Minus(p2);
            return p1;
        }

        public static Pseudoscalar3 operator -(Pseudoscalar3 p)
        {
            p.Negate();
            return p;
        }

        public static Pseudoscalar3 operator ~(Pseudoscalar3 p)
        {
            p.Reverse();
            return p;
        }

        public static Pseudoscalar3 operator *(Pseudoscalar3 p, double value)
        {
            p.Product(value);
            return p;
        }

        public static Pseudoscalar3 operator *(double value, Pseudoscalar3 p)
        {
            p.Product(value);
            return p;
        }

        /// <summary>
        /// (a·i)(b·i) = ab·i² = −ab; for example, 2i * 3i gives −6.
        /// </summary>
        public static double operator *(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            return -p1._x * p2._x;
        }

        public static Pseudoscalar3 operator /(Pseudoscalar3 p, double value)
        {
            p.DivideBy(value);
            return p;
        }

        /// <summary>
        /// Multiplies value by the inverse of p; for example, 4 / 2i gives 4 · (−0.5i) = −2i.
        /// </summary>
        public static Pseudoscalar3 operator /(double value, Pseudoscalar3 p)
        {
            p.Invert();
            p.Product(value);
            return p;
        }

        /// <summary>
        /// The quotient is real, because (a·i)(b·i)⁻¹ = a·i·(−i/b) = a/b.
        /// </summary>
        public static double operator /(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            return p1._x / p2._x;
        }

        /// <summary>
        /// Gives the same real value as the * operator between two pseudoscalars.
        /// </summary>
        public static double operator &(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            return -p1._x * p2._x;
        }

        public static bool operator ==(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(Pseudoscalar3 p1, Pseudoscalar3 p2)
        {
            return !p1.Equals(p2);
        }

        #endregion

        public void Plus(Pseudoscalar3 p)
        {
            _x += p._x;
        }

        public void Minus(Pseudoscalar3 p)
        {
            _x -= p._x;
        }

        public void Product(double value)
        {
            _x *= value;
        }

        public double DotProduct(Pseudoscalar3 p)
        {
            return -_x * p._x;
        }

        public void DivideBy(double value)
        {
            _x /= value;
        }

        public void Negate()
        {
            _x *= -1;
        }

        /// <summary>
        /// Reversing e1e2e3 gives e3e2e1, which takes three swaps of factors, so the reverse is the
        /// negation.
        /// </summary>
        public void Reverse()
        {
            Negate();
        }

        /// <summary>
        /// For −3i, Norm is 3 and the result is −i. A coefficient of ±1 is left untouched.
        /// </summary>
        public void Normalize()
        {
            double norm = Norm;
            if (norm != 1)
                DivideBy(norm);
        }

        /// <summary>
        /// For 2i: NormSquared is 4, Reverse gives −2i, and scaling by 1/4 gives −0.5i. Check: 2i ·
        /// (−0.5i) = 1.
        /// </summary>
        public void Invert()
        {
            double normSquared = NormSquared;
            Reverse();
            if (normSquared != 1)
                Product(1 / normSquared);
        }

        /// <summary>
        /// Doubles are compared exactly, with no tolerance. GetHashCode hashes the same
        /// coefficient, so equal values hash alike.
        /// </summary>
        public bool Equals(Pseudoscalar3 p)
        {
            return _x == p._x;
        }

        public override bool Equals(object o)
        {
            return o is Pseudoscalar3 && Equals((Pseudoscalar3)o);
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}i", _x);
        }

        /// <summary>
        /// format is inserted as the coefficient's numeric format string; for example, "F2" writes
        /// 1.5 as 1.50 followed by i.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, "{0:" + format + "}i", _x);
        }
    }
}
