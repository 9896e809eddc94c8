using System;

namespace LorsaRa.Math.GeometricAlgebra
{
	/// <summary>
	/// Represents a 2D pseudoscalar.
	/// </summary>
	[Serializable]
	public struct Pseudoscalar2 : IEquatable<Pseudoscalar2>, IFormattable
	{
		#region Fields

		/// <summary>
		/// The single coefficient of the unit pseudoscalar i, where i² = -1.
		/// </summary>
		private double _x;

		#endregion

		#region Constructors

		public Pseudoscalar2(double x)
		{
			_x = x;
		}

		# endregion

		#region Properties

		/// <summary>
		/// Gets or sets the x-coordinate.
		/// </summary>
		public double X 
		{ 
			get { return _x; } 
			set { _x = value; } 
		}

		/// <summary>
		/// Gets whether X is zero.
		/// </summary>
		public bool IsZero 
		{ 
			get { return _x == 0; } 
		}

		/// <summary>
		/// Returns the length squared of the pseudoscalar.
		/// </summary>
		public double NormSquared 
		{ 
			get { return _x * _x; } 
		}

		/// <summary>
		/// Returns the length of the pseudoscalar.
		/// </summary>
		public double Norm 
		{ 
			// Norm is the absolute value, so -3i has length 3.
			get { return System.Math.Abs(_x); } 
		}

		#endregion

		#region Operators

		public static readonly Pseudoscalar2 I = new Pseudoscalar2(1);
		public static readonly Pseudoscalar2 Zero = new Pseudoscalar2();

		public static Pseudoscalar2 operator +(Pseudoscalar2 p1, Pseudoscalar2 p2) { p1.Plus(p2); return p1; }
		public static Pseudoscalar2 operator -(Pseudoscalar2 p1, Pseudoscalar2 p2) { p1.Minus(p2); return p1; }
		public static Pseudoscalar2 operator -(Pseudoscalar2 p) { p.Negate(); return p; }
		public static Pseudoscalar2 operator ~(Pseudoscalar2 p) { p.Reverse(); return p; }
		public static Pseudoscalar2 operator *(Pseudoscalar2 p, double value) { p.Product(value); return p; }
		public static Pseudoscalar2 operator *(double value, Pseudoscalar2 p) { p.Product(value); return p; }

		/// <summary>
		/// Dot product.
		/// </summary>
		public static double operator *(Pseudoscalar2 p1, Pseudoscalar2 p2) { return -p1._x * p2._x; }

		public static Pseudoscalar2 operator /(Pseudoscalar2 p, double value) { p.DivideBy(value); return p; }
		public static Pseudoscalar2 operator /(double value, Pseudoscalar2 p) { p.Invert(); p.Product(value); return p; }
		public static double operator /(Pseudoscalar2 p1, Pseudoscalar2 p2) { return p1._x / p2._x; }

		/// <summary>
		/// Dot product.
		/// </summary>
		public static double operator &(Pseudoscalar2 p1, Pseudoscalar2 p2) { return -p1._x * p2._x; }

		public static bool operator ==(Pseudoscalar2 p1, Pseudoscalar2 p2) { return p1.Equals(p2); }
		public static bool operator !=(Pseudoscalar2 p1, Pseudoscalar2 p2) { return !p1.Equals(p2); }

		#endregion

		#region Methods
		
		/// <summary>
		/// Adds the pseudoscalar to <paramref name="p"/>.
		/// </summary>
		public void Plus(Pseudoscalar2 p)
		{
			_x += p._x;
		}

		/// <summary>
		/// Subtracts <paramref name="p"/> from the pseudoscalar.
		/// </summary>
		public void Minus(Pseudoscalar2 p)
		{
			_x -= p._x;
		}

		/// <summary>
		/// Multiplies the pseudoscalar by a real value.
		/// </summary>
		public void Product(double value)
		{
			_x *= value;
		}

		/// <summary>
		/// Computes the dot product as scalar between this pseudoscalar and <paramref name="p"/>.
		/// </summary>
		public double DotProduct(Pseudoscalar2 p)
		{
			// Since i · i = -1, 2i · 3i = -6.
			return -_x * p._x;
		}

		/// <summary>
		/// Divides the pseudoscalar by a real value.
		/// </summary>
		public void DivideBy(double value)
		{
			_x /= value;
		}

		/// <summary>
		/// Negates the pseudoscalar.
		/// </summary>
		public void Negate()
		{
			_x *= -1;
		}

		/// <summary>
		/// Reverses the sign of the pseudoscalar so that <code>p.Reverse() == ~p</code>.
		/// </summary>
		public void Reverse()
		{
			// Reversing a 2D pseudoscalar flips its sign, so Reverse is the same as Negate.
			Negate();
		}

		/// <summary>
		/// Normalizes the pseudoscalar.
		/// </summary>
		public void Normalize()
		{ 
			var norm = Norm;

			// For x = -3 the result is -1i. For x = 0, 0/0 gives NaN.
			if (norm != 1)
				DivideBy(norm);
		}

		/// <summary>
		/// Inverts the pseudoscalar.
		/// </summary>
		public void Invert()
		{
			// The inverse of 2i is -0.5i, since 2i · -0.5i = 1. For x = 0 the result is NaN.
			var normSquared = NormSquared;

			Reverse();

			if (normSquared != 1)
				Product(1 / normSquared);
		}

		public bool Equals(Pseudoscalar2 p)
		{
			return _x == p._x;
		}

		public override bool Equals(object o)
		{
			return o is Pseudoscalar2 && Equals((Pseudoscalar2)o);
		}

		public override int GetHashCode()
		{
			return _x.GetHashCode();
		}

		public override string ToString()
		{
			// Formats as the coefficient followed by i, for example "2i".
			return string.Format("{0}i", _x);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0:" + format + "}i", _x);
		}

		#endregion
	}
}
