using System;
using Pseudoscalar2 = LorsaRa.Math.GeometricAlgebra.Pseudoscalar2;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;

namespace LorsaRa.Math.GeometricAlgebra
{
	/// <summary>
	/// Represents a complex number.
	/// </summary>
	[Serializable]
	public struct Complex : IEquatable<Complex>, IFormattable
	{
		#region Fields

		/// <summary>
		/// Scalar plus 2D pseudoscalar, with i² = -1 in Product.
		/// </summary>
		private double _s;
		private Pseudoscalar2 _p;

		#endregion

		#region Constructors

		public Complex(double s, Pseudoscalar2 p)
		{
			_s = s;
			_p = p;
		}

		/// <summary>
		/// Stores the half-angle form cos(θ/2) + sin(θ/2)i, which Angle doubles back. For θ = π
		/// this gives roughly 0 + 1i.
		/// </summary>
		public Complex(double angle)
		{
			angle *= 0.5;

			_s = System.Math.Cos(angle);
			_p = new Pseudoscalar2(System.Math.Sin(angle));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the scalar part.
		/// </summary>
		public double S
		{ 
			get { return _s; } 
			set { _s = value; }
		}

		/// <summary>
		/// Gets or sets the pseudoscalar part.
		/// </summary>
		public Pseudoscalar2 P
		{ 
			get { return _p; } 
			set { _p = value; }
		}

		/// <summary>
		/// Gets or sets the scalar part of the pseudoscalar.
		/// </summary>
		public double P1 
		{ 
			get { return _p.X; }
			set { _p.X = value; }
		}

		/// <summary>
		/// Returns whether both S and P are zero.
		/// </summary>
		public bool IsZero
		{ 
			get { return _s == 0 &&  _p.IsZero; }
		}

		/// <summary>
		/// Returns the length squared of the complex number.
		/// </summary>
		public double NormSquared
		{ 
			get { return _s * _s + _p.NormSquared; }
		}

		/// <summary>
		/// Returns the length of the complex number.
		/// </summary>
		public double Norm
		{ 
			get { return System.Math.Sqrt(NormSquared); }
		}

		/// <summary>
		/// Returns the angle in radian if the complex is a spinor that is Norm == 1.
		/// Otherwise, the result is undefined.
		/// </summary>
		public double Angle
		{ 
			get 
			{
				var bNorm = _p.X;
				var a = _s;

				// Atan2 of P keeps the sign of P, so the result lies in [-2π, 2π]. A value built
				// from -π/2 reports -π/2.
				return System.Math.Atan2(bNorm, a) * 2;
			}
		}

		#endregion

		#region Operators

		public static readonly Complex Identity = 1;
		public static readonly Complex I = Pseudoscalar2.I;
		/// <summary>
		/// One is 1 + i, with norm √2; Identity is the real 1.
		/// </summary>
		public static readonly Complex One = new Complex(1, Pseudoscalar2.I);
		public static readonly Complex Zero = 0;

		public static implicit operator Complex(double s) { return new Complex(s, Pseudoscalar2.Zero); }
		public static implicit operator Complex(Pseudoscalar2 p) { return new Complex(0, p); }

		public static Complex operator +(Complex c1, Complex c2) { c1.Plus(c2); return c1; }
		public static Complex operator -(Complex c1, Complex c2) { c1.Minus(c2); return c1; }
		public static Complex operator *(Complex c1, Complex c2) { c1.Product(c2); return c1; }
		public static Complex operator *(Complex c, double value) { c.Product(value); return c; }
		public static Complex operator *(double value, Complex c) { c.Product(value); return c; }
		public static Complex operator /(Complex c, double value) { c.DivideBy(value); return c; }

		/// <summary>
		/// Returns value times the inverse of c.
		/// </summary>
		public static Complex operator /(double value, Complex c)
		{
			c.Invert();

			if (value != 1)
				c.Product(value);

			return c;
		}

		public static Complex operator /(Complex c1, Complex c2) { c1.DivideBy(c2); return c1; }
		public static Complex operator -(Complex c) { c.Negate(); return c; }
		public static Complex operator ~(Complex c) { c.Reverse(); return c; }

		public static bool operator ==(Complex c1, Complex c2) { return c1.Equals(c2); }
		public static bool operator !=(Complex c1, Complex c2) { return !c1.Equals(c2); }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the complex number to <paramref name="c"/>.
		/// </summary>
		public void Plus(Complex c)
		{
			_s += c._s;
			_p.X += c._p.X;
		}
		
		/// <summary>
		/// Subtracts <paramref name="c"/> from the complex number.
		/// </summary>
		public void Minus(Complex c)
		{
			_s -= c._s;
			_p.X -= c._p.X;
		}

		/// <summary>
		/// Multiplies the complex number by <paramref name="c"/>.
		/// </summary>
		public void Product(Complex c)
		{
			// Both new coordinates must read the old ones, hence the copy. For example,
			// (1+2i)(3+4i) gives -5 + 10i.
			var _this = this;

			_s = _this._s * c._s - _this._p.X * c._p.X;
			_p.X = _this._s * c._p.X + _this._p.X * c._s;
		}

		/// <summary>
		/// Multiplies the complex number by a real value.
		/// </summary>
		public void Product(double value)
		{
			_s *= value;
			_p.X *= value;
		}

		/// <summary>
		/// Divides the complex number by a real value.
		/// </summary>
		public void DivideBy(double value)
		{
			Product(1 / value);
		}

		/// <summary>
		/// Divides the complex number by <paramref name="c"/>.
		/// </summary>
		public void DivideBy(Complex c)
		{
			// c is a copy, so inverting it leaves the caller's argument unchanged. For example,
			// (-5+10i)/(3+4i) gives 1 + 2i.
			c.Invert();
			Product(c);
		}

		/// <summary>
		/// Negates the complex number.
		/// </summary>
		public void Negate()
		{
			Product(-1);
		}

		/// <summary>
		/// Reverses the sign of the pseudoscalar so that <code>c.Reverse() == ~c</code>.
		/// </summary>
		public void Reverse()
		{
			_p.Negate();	
		}

		/// <summary>
		/// Inverts the complex number.
		/// </summary>
		public void Invert()
		{
			// The inverse is the conjugate over NormSquared: 3 + 4i becomes 0.12 - 0.16i. A zero
			// value yields NaN parts, because 1/0 times 0 is NaN.
			var normSquared = NormSquared;

			Reverse();
		
			if (normSquared != 1)
				Product(1 / normSquared);
		}

		/// <summary>
		/// Normalizes the complex number.
		/// </summary>
		public void Normalize()
		{
			var norm = Norm;

			// A zero value yields NaN parts; an exact unit value is left untouched.
			if (norm != 1)
				Product(1 / norm);
		}

		public bool Equals(Complex c)
		{
			return _s == c._s && _p.X == c._p.X; 
		}

		public override bool Equals(object o)
		{
			return o is Complex && Equals((Complex)o);
		}

		public override int GetHashCode()
		{
			// Equal values hash equal; values with swapped S and P collide.
			return _s.GetHashCode() ^ _p.X.GetHashCode();
		}

		public override string ToString()
		{
			// Formats as scalar, then the pseudoscalar's own "{0}i" text, for example "1 + 2i".
			return string.Format("{0} + {1}", _s, _p);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0:" + format + "} + {1:" + format + "}", _s, _p);
		}

		#endregion
	}
}
