/*
 * Models a 2D vector or point as two doubles, with in-place mutators, arithmetic operators built
 * on them, norms, perpendiculars, component queries, and byte and XML output. Each arithmetic
 * operator receives its operands by value, calls the matching mutator on that copy and returns it,
 * so the caller's vectors stay unchanged. Methods such as Plus, Normalize and Invert change the
 * variable they are called on. Byte output writes X1 then X2 as 8 bytes each, and the XML pair
 * stores them as one ';'-separated text that the parser splits back in the same order.
 */
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// Represents a 2D vector or point.
	/// </summary>
	[Serializable]
	public struct Vector2 : IVector<Vector2, double>, IVector2<double>, IFormattable
	{
		#region Fields

		private double _x1, _x2;

		#endregion

		#region Constructors

		public Vector2(double x1, double x2)
		{
			_x1 = x1;
			_x2 = x2;
		}

		public Vector2(double x) : this(x, x)
		{ }

		#endregion

		#region Properties

		public double X1 { get { return _x1; } set { _x1 = value; } }
		public double X2 { get { return _x2; } set { _x2 = value; } }

		public double this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return _x1;
					case 1: return _x2;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: _x1 = value; break;
					case 1: _x2 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public int Dimension { get { return 2; } }
		public bool IsZero { get { return _x1 == 0 && _x2 == 0; } }
		public double NormSquared { get { return _x1 * _x1 + _x2 * _x2; } }
		public double Norm { get { return System.Math.Sqrt(NormSquared); } }

		/// <summary>
		/// Normalizes a copy, so the vector itself stays unchanged; a zero vector yields NaN
		/// components.
		/// </summary>
		public Vector2 Normalized { get { var v = this; v.Normalize(); return v; } }
		public Vector2 Negated { get { return new Vector2(-_x1, -_x2); } }

		/// <summary>
		/// This vector turned by +90°: (x, y) gives (-y, x).
		/// </summary>
		public Vector2 Perpendicular { get { return new Vector2(-_x2, _x1); } }

		/// <summary>
		/// Ties go to index 1 in both properties because the comparisons are strict: for (3, -3),
		/// both AbsMaxComponentIndex and AbsMinComponentIndex return 1.
		/// </summary>
		public int AbsMaxComponentIndex { get { return System.Math.Abs(_x1) > System.Math.Abs(_x2) ? 0 : 1; } }
		public int AbsMinComponentIndex { get { return System.Math.Abs(_x1) < System.Math.Abs(_x2) ? 0 : 1; } }
		public double AbsMaxComponent { get { return System.Math.Max(System.Math.Abs(_x1), System.Math.Abs(_x2)); } }
		public double AbsMinComponent { get { return System.Math.Min(System.Math.Abs(_x1), System.Math.Abs(_x2)); } }
		public double MaxComponent { get { return System.Math.Max(_x1, _x2); } }
		public double MinComponent { get { return System.Math.Min(_x1, _x2); } }

		public IEnumerable<double> Values { get { yield return _x1; yield return _x2; } }

		#endregion

		#region Statics and operators

		public static readonly Vector2 Zero = new Vector2();
		public static readonly Vector2 One = new Vector2(1);
		public static readonly Vector2 NaN = new Vector2(double.NaN);
		public static readonly Vector2 MaxValue = new Vector2(double.MaxValue);
		public static readonly Vector2 MinValue = new Vector2(double.MinValue);
		public static readonly Vector2 E1 = new Vector2(1, 0);
		public static readonly Vector2 E2 = new Vector2(0, 1);
		public static readonly Vector2 E1Negated = new Vector2(-1, 0);
		public static readonly Vector2 E2Negated = new Vector2(0, -1);
		public static readonly Vector2 Unit0 = E1;
		public static readonly Vector2 Unit1 = E2;

		public static Vector2 Create(double x1, double x2) { return new Vector2(x1, x2); }

		/// <summary>
		/// The axis halving the angle between the two vectors: the sum of both normalized.
		/// </summary>
		public static Vector2 AngleAxis(Vector2 v1, Vector2 v2) { return v1.Normalized + v2.Normalized; }

		/// <summary>
		/// v1 is a by-value copy, so Plus changes only the returned result and never the caller's
		/// variable; the other arithmetic operators here follow the same pattern.
		/// </summary>
		public static Vector2 operator +(Vector2 v1, Vector2 v2) { v1.Plus(v2); return v1; }
		public static Vector2 operator -(Vector2 v1, Vector2 v2) { v1.Minus(v2); return v1; }
		public static Vector2 operator -(Vector2 v) { v.Negate(); return v; }
		public static Vector2 operator *(Vector2 v, double value) { v.Product(value); return v; }
		public static Vector2 operator *(double value, Vector2 v) { v.Product(value); return v; }
		public static Vector2 operator /(Vector2 v, double value) { v.DivideBy(value); return v; }
		public static bool operator ==(Vector2 v1, Vector2 v2) { return v1.Equals(v2); }
		public static bool operator !=(Vector2 v1, Vector2 v2) { return !v1.Equals(v2); }

		public static explicit operator Size2(Vector2 v) { return new Size2(v._x1, v._x2); }
		public static explicit operator Vector2(Size2 s) { return new Vector2(s.Width, s.Height); }

		/// <summary>
		/// Grows a running upper bound in place; a NaN component of v never replaces, because the
		/// comparison with NaN is false.
		/// </summary>
		public static void Max(ref Vector2 max, Vector2 v)
		{
			if (v._x1 > max._x1) max._x1 = v._x1;
			if (v._x2 > max._x2) max._x2 = v._x2;
		}

		/// <summary>
		/// Mirror of Max for a running lower bound. Starting from min = MaxValue and max =
		/// MinValue, folding in every point leaves the corners of their bounding box.
		/// </summary>
		public static void Min(ref Vector2 min, Vector2 v)
		{
			if (v._x1 < min._x1) min._x1 = v._x1;
			if (v._x2 < min._x2) min._x2 = v._x2;
		}

		#endregion

		#region Methods

		public void Plus(Vector2 v) { _x1 += v._x1; _x2 += v._x2; }
		public void Minus(Vector2 v) { _x1 -= v._x1; _x2 -= v._x2; }
		public void Plus(double value) { _x1 += value; _x2 += value; }
		public void Minus(double value) { _x1 -= value; _x2 -= value; }
		public void Set(double value) { _x1 = _x2 = value; }
		public void Product(double value) { _x1 *= value; _x2 *= value; }

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public void Product(Vector2 v) { _x1 *= v._x1; _x2 *= v._x2; }
		public void DivideBy(double value) { _x1 /= value; _x2 /= value; }
		public void Negate() { _x1 = -_x1; _x2 = -_x2; }
		public void Abs() { _x1 = System.Math.Abs(_x1); _x2 = System.Math.Abs(_x2); }
		public double SumComponent() { return _x1 + _x2; }
		public bool IsNaN() { return double.IsNaN(_x1) || double.IsNaN(_x2); }

		public void Normalize()
		{
			// The division is skipped when the length is already exactly 1; a zero vector divides
			// 0 by 0 and becomes NaN in both components.
			var norm = Norm;

			if (norm != 1)
				DivideBy(norm);
		}

		/// <summary>
		/// Inverts the vector as a geometric algebra element: v / |v|².
		/// </summary>
		public void Invert()
		{
			// Example: (2, 0) has NormSquared 4 and becomes (0.5, 0), whose dot product with the
			// original is 1; a zero vector turns into NaN.
			DivideBy(NormSquared);
		}

		public double DotProduct(Vector2 v) { return _x1 * v._x1 + _x2 * v._x2; }

		/// <summary>
		/// The perpendicular of this vector that points against <paramref name="direction"/>.
		/// </summary>
		public Vector2 GetPerpendicular(Vector2 direction)
		{
			// Example: for (1, 0), p is (0, 1); with direction (0, 1) the dot product 1 is
			// positive, so (0, -1) is returned. A direction at right angles to p gives a dot
			// product of 0 and returns p unchanged.
			var p = Perpendicular;
			return p.DotProduct(direction) > 0 ? -p : p;
		}

		/// <summary>
		/// True when this point lies on the line, ray or segment from <paramref name="lineStart"/> along <paramref name="lineDirection"/>.
		/// </summary>
		public bool LineContains(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
		{
			return Geometry.Helper.LineContains(this, lineStart, lineDirection, lineType, tolerance);
		}

		public double DistanceSquared(Vector2 v)
		{
			double d1 = _x1 - v._x1, d2 = _x2 - v._x2;
			return d1 * d1 + d2 * d2;
		}

		public double Distance(Vector2 v) { return System.Math.Sqrt(DistanceSquared(v)); }

		/// <summary>
		/// True when either component is within tolerance, so (5, 1e-13) at tolerance 1e-12 and the
		/// zero vector both count as axis aligned.
		/// </summary>
		public bool IsAxisAligned(double tolerance) { return System.Math.Abs(_x1) <= tolerance || System.Math.Abs(_x2) <= tolerance; }

		public byte[] GetBytes()
		{
			// Two 8-byte doubles make 16 bytes, in the byte order BitConverter uses on this
			// machine.
			var buffer = new byte[16];
			GetBytes(buffer, 0);
			return buffer;
		}

		/// <summary>
		/// The buffer must hold 16 bytes from offset on, or BlockCopy throws ArgumentException; X1
		/// fills the first 8 bytes and X2 the next 8.
		/// </summary>
		public void GetBytes(byte[] buffer, int offset)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(_x1), 0, buffer, offset, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(_x2), 0, buffer, offset + 8, 8);
		}

		public void AddBytes(List<byte> buffer)
		{
			buffer.AddRange(BitConverter.GetBytes(_x1));
			buffer.AddRange(BitConverter.GetBytes(_x2));
		}

		public int CompareTo(Vector2 v)
		{
			// Orders lexicographically: X1 decides and X2 breaks ties, so (1, 5) sorts before (2,
			// 0).
			int c = _x1.CompareTo(v._x1);
			return c != 0 ? c : _x2.CompareTo(v._x2);
		}

		public object Clone() { return this; }

		/// <summary>
		/// double.Equals treats NaN as equal to NaN, so Vector2.NaN == Vector2.NaN is true here,
		/// unlike comparing the components with ==.
		/// </summary>
		public bool Equals(Vector2 v) { return _x1.Equals(v._x1) && _x2.Equals(v._x2); }

		public override bool Equals(object o) { return o is Vector2 && Equals((Vector2)o); }

		/// <summary>
		/// The 397 factor makes swapped components such as (1, 2) and (2, 1) usually hash
		/// differently, which a plain XOR never would; the int product wraps in the default
		/// unchecked context.
		/// </summary>
		public override int GetHashCode() { return _x1.GetHashCode() ^ (_x2.GetHashCode() * 397); }

		public override string ToString() { return ToString(null, null); }

		public string ToString(string format) { return ToString(format, null); }

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// The output is "x1; x2", with each number formatted by format and provider;
			// ToString() passes nulls, which gives the current culture's general format.
			return string.Format(formatProvider, "{0}; {1}", _x1.ToString(format, formatProvider), _x2.ToString(format, formatProvider));
		}

		#endregion

		/// <summary>
		/// Writes the value for the XML writer (LorsaRa.Math.Helper.AddXMLSerializators registers it).
		/// </summary>
		[LorsaRa.Common.XML.AutoRegisteredXmlWriter]
		public class XmlWriter : LorsaRa.Common.XML.IXmlWriter
		{
			public void WriteXML(object item, LorsaRa.Common.XML.IWriter writer, System.Xml.XmlWriter xmlWriter)
			{
				var v = (Vector2)item;
				DoublesXml.Write(writer, xmlWriter, v.X1, v.X2);
			}
		}

		/// <summary>
		/// Reads the value written by <see cref="XmlWriter"/> (LorsaRa.Math.Helper.AddXMLActivators registers it).
		/// </summary>
		[LorsaRa.Common.XML.AutoRegisteredXmlParser]
		public class XmlParser : LorsaRa.Common.XML.IXmlParser
		{
			public object ParseXml(LorsaRa.Common.XML.IReader reader, System.Xml.XmlReader xmlReader)
			{
				var d = DoublesXml.Read(reader, xmlReader);
				return new Vector2(d[0], d[1]);
			}
		}
	}
}
