using System;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Math.GeometricAlgebra
{
	/// <summary>
	/// Represents a 3D bivector.
	/// </summary>
	[Serializable]
	public struct Bivector3 : IEquatable<Bivector3>, IFormattable
	{
		#region Fields

		/// <summary>
		/// The bivector is stored as its dual vector, and every operation delegates to it
		/// coordinate by coordinate.
		/// </summary>
		private Vector3 _v;

		#endregion

		#region Constructors

		public Bivector3(double x1, double x2, double x3) : this(new Vector3(x1, x2, x3))
		{ }

		/// <summary>
		/// Sets all three coordinates to x, so One is (1, 1, 1) with norm √3 ≈ 1.732, not a unit
		/// bivector.
		/// </summary>
		public Bivector3(double x) : this(x, x, x)
		{ }

		public Bivector3(Vector3 vector)
		{
			_v = vector;	
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the bivector xy-coordinate. Same as the vector x-coordinate.
		/// </summary>
		public double X1 
		{ 
			get { return _v.X1; } 
			set { _v.X1 = value; }
		}

		/// <summary>
		/// Gets or sets the bivector yz-coordinate. Same as the vector y-coordinate.
		/// </summary>
		public double X2
		{
			get { return _v.X2; }
			set { _v.X2 = value; }
		}

		/// <summary>
		/// Gets or sets the bivector xz-coordinate. Same as the vector z-coordinate.
		/// </summary>
		public double X3
		{
			get { return _v.X3; }
			set { _v.X3 = value; }
		}

		/// <summary>
		/// Gets or sets the dual vector of the bivector.
		/// </summary>
		public Vector3 V { get { return _v; } set { _v = value; }  }

		/// <summary>
		/// Gets whether X1, X2 and X3 are zero.
		/// </summary>
		public bool IsZero { get { return _v.IsZero; } }

		/// <summary>
		/// Returns the length squared of the bivector.
		/// </summary>
		public double NormSquared { get { return _v.NormSquared; } }

		/// <summary>
		/// Returns the length of the bivector.
		/// </summary>
		public double Norm { get { return System.Math.Sqrt(NormSquared); } }

		#endregion

		#region Operators

		public static readonly Bivector3 I1 = new Bivector3(1, 0, 0);
		public static readonly Bivector3 I2 = new Bivector3(0, 1, 0);
		public static readonly Bivector3 I3 = new Bivector3(0, 0, 1);
		public static readonly Bivector3 One = new Bivector3(1);
		public static readonly Bivector3 Zero = new Bivector3();

		/// <summary>
		/// Operands arrive as struct copies; each operator mutates its copy and returns it, leaving
		/// the caller's values unchanged.
		/// </summary>
		public static Bivector3 operator +(Bivector3 b1, Bivector3 b2) { b1.Plus(b2); return b1; }
		public static Bivector3 operator -(Bivector3 b1, Bivector3 b2) { b1.Minus(b2); return b1; }
		public static Bivector3 operator -(Bivector3 b) { b.Negate(); return b; }
		public static Bivector3 operator ~(Bivector3 b) { b.Reverse(); return b; }
		public static Bivector3 operator *(Bivector3 b, double value) { b.Product(value); return b; }
		public static Bivector3 operator *(double value, Bivector3 b) { b.Product(value); return b; }
		public static Bivector3 operator /(Bivector3 b, double value) { b.DivideBy(value); return b; }

		/// <summary>
		/// Returns value times the inverse. For b = (2, 0, 0) and value 3: the inverse is (-0.5, 0,
		/// 0), so the result is (-1.5, 0, 0).
		/// </summary>
		public static Bivector3 operator /(double value, Bivector3 b)
		{
			b.Invert();

			if (value != 1)
				b.Product(value);

			return b;
		}

		/// <summary>
		/// Dot product.
		/// </summary>
		public static double operator &(Bivector3 b1, Bivector3 b2)
		{
			return b1.DotProduct(b2);
		}

		/// <summary>
		/// Commutator product.
		/// </summary>
		public static Bivector3 operator |(Bivector3 b1, Bivector3 b2)
		{
			b1.CommutatorProduct(b2);
			return b1;
		}

		public static bool operator ==(Bivector3 b1, Bivector3 b2) { return b1.Equals(b2); }
		public static bool operator !=(Bivector3 b1, Bivector3 b2) { return !b1.Equals(b2); }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the bivector to <paramref name="b"/>.
		/// </summary>
		public void Plus(Bivector3 b)
		{
			_v.Plus(b._v);
		}

		/// <summary>
		/// Subtracts <paramref name="b"/> from the bivector.
		/// </summary>
		public void Minus(Bivector3 b)
		{
			_v.Minus(b._v);
		}

		/// <summary>
		/// Multiplies the bivector by a real value.
		/// </summary>
		public void Product(double value)
		{
			_v.Product(value);
		}

		/// <summary>
		/// Computes the dot product as scalar between this bivector and <paramref name="b"/>.
		/// </summary>
		public double DotProduct(Bivector3 b)
		{
			// Bivectors square to a negative scalar, so I1 & I1 = -1.
			return -_v.DotProduct(b._v);
		}

		/// <summary>
		/// Computes the commutator product as bivector between this bivector and <paramref name="b"/>.
		/// </summary>
		public void CommutatorProduct(Bivector3 b)
		{
			// The commutator is the negated cross product of the duals. For example, I1 | I2 gives
			// (0, 0, 1) negated, which is -I3.
			_v = _v.CrossProduct(b._v);
			_v.Negate();
		}

		/// <summary>
		/// Divides the bivector by a real value.
		/// </summary>
		public void DivideBy(double value)
		{
			_v.DivideBy(value);
		}

		/// <summary>
		/// Negates the bivector.
		/// </summary>
		public void Negate()
		{
			_v.Negate();
		}

		/// <summary>
		/// Reverses the sign of bivector so that <code>m.Reverse() == ~m</code>.
		/// </summary>
		public void Reverse()
		{
			// Reversing a grade-2 element flips its sign, so Reverse is the same as Negate.
			Negate();
		}

		/// <summary>
		/// Normalizes the bivector.
		/// </summary>
		public void Normalize()
		{ 
			var norm = Norm;

			if (norm != 1)
				DivideBy(norm);
		}

		/// <summary>
		/// Inverts the bivector.
		/// </summary>
		public void Invert()
		{
			// The inverse is the reverse divided by NormSquared. For (0, 2, 0): NormSquared is 4,
			// giving (0, -0.5, 0). When NormSquared is exactly 1, the scaling is skipped.
			var normSquared = NormSquared;

			Reverse();

			if (normSquared != 1)
				Product(1 / normSquared);
		}

		public bool Equals(Bivector3 b)
		{
			return _v.Equals(b._v);
		}

		public override bool Equals(object o)
		{
			return o is Bivector3 && Equals((Bivector3)o);
		}

		public override int GetHashCode()
		{
			return _v.GetHashCode();
		}


		public override string ToString()
		{
			// Prints the dual vector wrapped as "(...)i".
			return string.Format("({0})i", _v);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "({0:" + format + "})i", _v);
		}

		#endregion
	}
}
