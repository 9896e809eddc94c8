using System;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Math.GeometricAlgebra
{
	/// <summary>
	/// Represents a 3D multivector represented as a certain set of real-valued coordinates
	/// chosen from the basis blades and a basis of a 3D multivector algebra.
	/// </summary>
	[Serializable]
	public struct Multivector3 : IEquatable<Multivector3>, IFormattable
	{
		#region Fields

		/// <summary>
		/// Eight coordinates: scalar, vector, bivector and pseudoscalar, each part held by value.
		/// </summary>
		private double _s;
		private Vector3 _v;
		private Bivector3 _b;
		private Pseudoscalar3 _p;

		#endregion

		#region Constructors

		public Multivector3(double s, Vector3 v, Bivector3 b, Pseudoscalar3 p)
		{
			_s = s;
			_v = v;
			_b = b;
			_p = p;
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
		/// Gets or sets the vector part.
		/// </summary>
		public Vector3 V
		{
			get { return _v; }
			set { _v = value; }
		}

		/// <summary>
		/// Gets or sets the X-coordinate of the vector part.
		/// </summary>
		public double V1 
		{ 
			get { return _v.X1; }
			set { _v.X1 = value; }
		}

		/// <summary>
		/// Gets or sets the Y-coordinate of the vector part.
		/// </summary>
		public double V2
		{
			get { return _v.X2; }
			set { _v.X2 = value; }
		}

		/// <summary>
		/// Gets or sets the Z-coordinate of the vector part.
		/// </summary>
		public double V3
		{
			get { return _v.X3; }
			set { _v.X3 = value; }
		}

		/// <summary>
		/// Gets or sets the bivector part.
		/// </summary>
		public Bivector3 B 
		{ 
			get { return _b; }
			set { _b = value; }
		}

		/// <summary>
		/// Gets or sets the yz-coordinate of the bivector part.
		/// </summary>
		public double B1
		{
			get { return _b.X1; }
			set { _b.X1 = value; }
		}

		/// <summary>
		/// Gets or sets the xz-coordinate of the bivector part.
		/// </summary>
		public double B2
		{
			get { return _b.X2; }
			set { _b.X2 = value; }
		}

		/// <summary>
		/// Gets or sets the xy-coordinate of the bivector part.
		/// </summary>
		public double B3
		{
			get { return _b.X3; }
			set { _b.X3 = value; }
		}

		/// <summary>
		/// Gets or sets the pseudoscalar part.
		/// </summary>
		public Pseudoscalar3 P
		{
			get { return _p; }
			set { _p = value; }
		}

		/// <summary>
		/// Gets or sets the scalar part of the pseudoscalar part.
		/// </summary>
		public double P1
		{
			get { return _p.X; }
			set { _p.X = value; }
		}

		/// <summary>
		/// Gets or sets the quaternion part.
		/// </summary>
		public Quaternion Q
		{
			// Setting Q replaces only S and B; V and P keep their values.
			get { return new Quaternion(_s, _b); }
			set { _s = value.S; _b = value.B; }
		}

		/// <summary>
		/// Gets whether all S, V, B, P coordinates are zero.
		/// </summary>
		public bool IsZero
		{ 
			get { return _s == 0 && _v.X1 == 0 && _v.X2 == 0 && _v.X3 == 0 && 
					_b.X1 == 0 && _b.X2 == 0 && _b.X3 == 0 && _p.X == 0; }
		}

		/// <summary>
		/// Returns the length squared of the multivector.
		/// </summary>
		public double NormSquared { get { return _s * _s + _v.X1 * _v.X1 + _v.X2 * _v.X2 + _v.X3 * _v.X3 + 
					_p.X * _p.X + _b.X1 * _b.X1 + _b.X2 * _b.X2 + _b.X3 * _b.X3; } }

		/// <summary>
		/// Returns the length of the multivector.
		/// </summary>
		public double Norm { get { return System.Math.Sqrt(NormSquared); } }

		#endregion

		#region Operators

		/// <summary>
		/// Identity is the scalar 1. One sets every coordinate to 1, giving norm √8 ≈ 2.83.
		/// </summary>
		public static readonly Multivector3 Identity = 1;
		public static readonly Multivector3 E1 = Vector3.E1;
		public static readonly Multivector3 E2 = Vector3.E2;
		public static readonly Multivector3 E3 = new Vector3(0, 0, 1);
		public static readonly Multivector3 I1 = Bivector3.I1;
		public static readonly Multivector3 I2 = Bivector3.I2;
		public static readonly Multivector3 I3 = Bivector3.I3;
		public static readonly Multivector3 I = Pseudoscalar3.I;
		public static readonly Multivector3 One = new Multivector3(1, Vector3.One, Bivector3.One, Pseudoscalar3.I);
		public static readonly Multivector3 VOne = Vector3.One;
		public static readonly Multivector3 BOne = Bivector3.One;
		public static readonly Multivector3 POne = Pseudoscalar3.I;
		public static readonly Multivector3 QOne = Quaternion.One;
		public static readonly Multivector3 Zero = 0;

		/// <summary>
		/// Each conversion puts its value in its own grade and zeroes all the others.
		/// </summary>
		public static implicit operator Multivector3(double s) { return new Multivector3(s, Vector3.Zero, Bivector3.Zero, Pseudoscalar3.Zero); }
		public static implicit operator Multivector3(Vector3 v) { return new Multivector3(0, v, Bivector3.Zero, Pseudoscalar3.Zero); }
		public static implicit operator Multivector3(Bivector3 b) { return new Multivector3(0, Vector3.Zero, b, Pseudoscalar3.Zero); }
		public static implicit operator Multivector3(Pseudoscalar3 p) { return new Multivector3(0, Vector3.Zero, Bivector3.Zero, p); }
		public static implicit operator Multivector3(Quaternion q) { return new Multivector3(q.S, Vector3.Zero, q.B, Pseudoscalar3.Zero); }

		public static Multivector3 operator +(Multivector3 m1, Multivector3 m2) { m1.Plus(m2); return m1; }
		public static Multivector3 operator -(Multivector3 m1, Multivector3 m2) { m1.Minus(m2); return m1; }
		public static Multivector3 operator -(Multivector3 m) { m.Negate(); return m; }
		public static Multivector3 operator ~(Multivector3 m) { m.Reverse(); return m; }
		public static Multivector3 operator *(Multivector3 m, double value) { m.Product(value); return m; }
		public static Multivector3 operator *(double value, Multivector3 m) { m.Product(value); return m; }
		/// <summary>
		/// The geometric product depends on order: E1 * E2 = I3, while E2 * E1 = -I3.
		/// </summary>
		public static Multivector3 operator *(Multivector3 m1, Multivector3 m2) { m1.Product(m2); return m1; }
		public static Multivector3 operator /(Multivector3 m, double value) { m.DivideBy(value); return m; }

		/// <summary>
		/// Returns value times the inverse of m.
		/// </summary>
		public static Multivector3 operator /(double value, Multivector3 m)
		{
			m.Invert();

			if (value != 1)
				m.Product(value);

			return m;
		}

		/// <summary>
		/// Dot product.
		/// </summary>
		public static double operator &(Multivector3 m1, Multivector3 m2)
		{
			return m1.DotProduct(m2);
		}
		
		public static bool operator ==(Multivector3 m1, Multivector3 m2) { return m1.Equals(m2); }
		public static bool operator !=(Multivector3 m1, Multivector3 m2) { return !m1.Equals(m2); }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the multivector to <paramref name="m"/>.
		/// </summary>
		public void Plus(Multivector3 m)
		{
			_s += m._s;
			_v.X1 += m._v.X1;
			_v.X2 += m._v.X2;
			_v.X3 += m._v.X3;
			_b.X1 += m._b.X1;
			_b.X2 += m._b.X2;
			_b.X3 += m._b.X3;
			_p.X += m._p.X;
		}

		/// <summary>
		/// Subtracts <paramref name="m"/> from the multivector.
		/// </summary>
		public void Minus(Multivector3 m)
		{
			_s -= m._s;
			_v.X1 -= m._v.X1;
			_v.X2 -= m._v.X2;
			_v.X3 -= m._v.X3;
			_b.X1 -= m._b.X1;
			_b.X2 -= m._b.X2;
			_b.X3 -= m._b.X3;
			_p.X -= m._p.X;
		}

		/// <summary>
		/// Multiplies the multivector by a real value.
		/// </summary>
		public void Product(double value)
		{
			_s = _s * value;
			_v.X1 = _v.X1 * value;
			_v.X2 = _v.X2 * value;
			_v.X3 = _v.X3 * value;
			_b.X1 = _b.X1 * value;
			_b.X2 = _b.X2 * value;
			_b.X3 = _b.X3 * value;
			_p.X = _p.X * value;
		}

		/// <summary>
		/// Multiplies this multivector by <paramref name="m"/>.
		/// </summary>
		public void Product(Multivector3 m)
		{
			// Every assignment overwrites a field that later lines still read, so all terms take
			// their inputs from this copy.
			var _this = this;

			// Vectors square to +1, and bivectors and the pseudoscalar to -1. For example, E1 * E1
			// = 1 and I1 * I1 = -1.
			_s = _this._s * m._s + _this._v.X1 * m._v.X1 + _this._v.X2 * m._v.X2 + _this._v.X3 * m._v.X3
				- (_this._p.X * m._p.X + _this._b.X1 * m._b.X1 + _this._b.X2 * m._b.X2 + _this._b.X3 * m._b.X3);
			
			_v.X1 = _this._s * m._v.X1 + _this._v.X1 * m._s + _this._v.X3 * m._b.X2 + _this._b.X3 * m._v.X2
				- (_this._v.X2 * m._b.X3 + _this._b.X2 * m._v.X3 + _this._p.X * m._b.X1 + _this._b.X1 * m._p.X);

			_v.X2 = _this._s * m._v.X2 + _this._v.X2 * m._s + _this._v.X1 * m._b.X3 + _this._b.X1 * m._v.X3
				- (_this._v.X3 * m._b.X1 + _this._b.X3 * m._v.X1 + _this._p.X * m._b.X2 + _this._b.X2 * m._p.X);

			_v.X3 = _this._s * m._v.X3 + _this._v.X3 * m._s + _this._v.X2 * m._b.X1 + _this._b.X2 * m._v.X1
				- (_this._v.X1 * m._b.X2 + _this._b.X1 * m._v.X2 + _this._p.X * m._b.X3 + _this._b.X3 * m._p.X);

			_b.X1 = _this._s * m._b.X1 + _this._b.X1 * m._s + _this._p.X * m._v.X1 + _this._v.X1 * m._p.X + _this._v.X2 * 
				m._v.X3 + _this._b.X3 * m._b.X2 - (_this._v.X3 * m._v.X2 + _this._b.X2 * m._b.X3);

			_b.X2 = _this._s * m._b.X2 + _this._b.X2 * m._s + _this._p.X * m._v.X2 + _this._v.X2 * m._p.X + _this._v.X3 *
				m._v.X1 + _this._b.X1 * m._b.X3 - (_this._v.X1 * m._v.X3 + _this._b.X3 * m._b.X1);

			_b.X3 = _this._s * m._b.X3 + _this._b.X3 * m._s + _this._p.X * m._v.X3 + _this._v.X3 * m._p.X + _this._v.X1 *
				m._v.X2 + _this._b.X2 * m._b.X1 - (_this._v.X2 * m._v.X1 + _this._b.X1 * m._b.X2);

			// Vector-bivector terms of matching index feed the pseudoscalar; for example, E1 * I1
			// = I.
			_p.X = _this._s * m._p.X + _this._p.X * m._s + _this._v.X1 * m._b.X1 + _this._v.X2 * m._b.X2 +
				_this._v.X3 * m._b.X3 + _this._b.X1 * m._v.X1 + _this._b.X2 * m._v.X2 + _this._b.X3 * m._v.X3;
		}

		/// <summary>
		/// Computes the dot product as scalar between this multivector and <paramref name="m"/>.
		/// </summary>
		public double DotProduct(Multivector3 m)
		{
			// Uses the same formula as the scalar part of Product, so m1 & m2 equals (m1 * m2).S.
			return _s * m._s + _v.X1 * m._v.X1 + _v.X2 * m._v.X2 + _v.X3 * m._v.X3
				- (_p.X * m._p.X + _b.X1 * m._b.X1 + _b.X2 * m._b.X2 + _b.X3 * m._b.X3);
		}

		/// <summary>
		/// Divides the multivector by a real value.
		/// </summary>
		public void DivideBy(double value)
		{
			Product(1 / value);
		}

		/// <summary>
		/// Negates the multivector.
		/// </summary>
		public void Negate()
		{
			Product(-1);
		}

		/// <summary>
		/// Reverses the sign of the bivector and pseudoscalar part so that <code>m.Reverse() == ~m</code>.
		/// </summary>
		public void Reverse()
		{
			// Reversal flips grades 2 and 3 and keeps grades 0 and 1.
			_b.X1 = _b.X1 * -1;	
			_b.X2 = _b.X2 * -1;	
			_b.X3 = _b.X3 * -1;	
			_p.X = _p.X * -1;	
		}

		/// <summary>
		/// Normalizes the multivector.
		/// </summary>
		public void Normalize()
		{ 
			var norm = Norm;

			// A zero multivector yields NaN coordinates, because 1/0 times 0 is NaN.
			if (norm != 1)
				DivideBy(norm);
		}

		/// <summary>
		/// Inverts the multivector.
		/// </summary>
		public void Invert()
		{
			// The inverse is the Clifford conjugate (vector and bivector parts negated) times the
			// inverse of the scalar-plus-pseudoscalar product of the multivector with that conjugate.
			// For vector (0, 2, 0) this gives
			// (0, 0.5, 0), whose product with the original is the scalar 1. A zero multivector
			// yields NaN coordinates.
			var conjugate = this;
			conjugate.Negate();
			conjugate._s = _s;
			conjugate._p = _p;

			var centre = this;
			centre.Product(conjugate);
			centre._v = Vector3.Zero;
			centre._b = Bivector3.Zero;

			var denominator = centre._s * centre._s + centre._p.X * centre._p.X;
			centre._p.X = -centre._p.X;

			conjugate.Product(centre);
			conjugate.Product(1 / denominator);
			this = conjugate;
		}
		
		public bool Equals(Multivector3 m)
		{
			return _s == m._s && _v.X1 == m._v.X1 && _v.X2 == m._v.X2 && _v.X3 == m._v.X3 && 
				_b.X1 == m._b.X1 && _b.X2 == m._b.X2 && _b.X3 == m._b.X3 && _p.X == m._p.X;
		}

		public override bool Equals(object o)
		{
			return o is Multivector3 && Equals((Multivector3)o);
		}

		public override int GetHashCode()
		{
			// Equal values hash equal; coordinates holding the same values in different slots
			// collide.
			return _s.GetHashCode() ^ _v.X1.GetHashCode() ^ _v.X2.GetHashCode() ^ _v.X3.GetHashCode() ^ 
				_b.X1.GetHashCode() ^ _b.X2.GetHashCode() ^ _b.X3.GetHashCode() ^ _p.X.GetHashCode();
		}

		public override string ToString()
		{
			// The bivector part prints through its dual vector, with P nested inside "(...)i".
			return string.Format("{0} + ({1}) + ({2} + ({3}))i", _s, _v, _b.V, _p.X);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0:" + format + "} + ({1:" + format + "}) + ({2:" + format + "} + ({3:" + format + "}))i",
				_s, _v, _b.V, _p.X);
		}

		#endregion
	}
}
