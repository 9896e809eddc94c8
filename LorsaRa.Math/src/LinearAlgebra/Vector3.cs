/*
 * Models a 3D vector or point as three doubles, with the same pattern as Vector2: arithmetic
 * operators copy their operands and call Plus, Product and the like on the copy, while the methods
 * change the variable itself. On top of that it adds the right-handed cross product and a
 * perpendicular built from it, ordering of components by magnitude, bounding-box folding through
 * Min, Max and MinMax, and snapping to the dominant axis. Byte and XML output write X1, X2 and X3
 * in that order.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// Represents a 3D vector or point.
	/// </summary>
	[Serializable]
	public struct Vector3 : IVector<Vector3, double>, IVector3<double>, IFormattable
	{
		#region Fields

		private double _x1, _x2, _x3;

		#endregion

		#region Constructors

		public Vector3(double x1, double x2, double x3)
		{
			_x1 = x1;
			_x2 = x2;
			_x3 = x3;
		}

		public Vector3(double x) : this(x, x, x)
		{ }

		public Vector3(Vector2 vector, double x3) : this(vector.X1, vector.X2, x3)
		{ }

		#endregion

		#region Properties

		public double X1 { get { return _x1; } set { _x1 = value; } }
		public double X2 { get { return _x2; } set { _x2 = value; } }
		public double X3 { get { return _x3; } set { _x3 = value; } }

		/// <summary>
		/// Projections that drop one component: X12 discards X3 and X13 discards X2, so (1, 2, 3)
		/// gives (1, 2) and (1, 3).
		/// </summary>
		public Vector2 X12 { get { return new Vector2(_x1, _x2); } }
		public Vector2 X13 { get { return new Vector2(_x1, _x3); } }

		public double this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return _x1;
					case 1: return _x2;
					case 2: return _x3;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: _x1 = value; break;
					case 1: _x2 = value; break;
					case 2: _x3 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public int Dimension { get { return 3; } }
		public bool IsZero { get { return _x1 == 0 && _x2 == 0 && _x3 == 0; } }
		public double NormSquared { get { return _x1 * _x1 + _x2 * _x2 + _x3 * _x3; } }
		public double Norm { get { return System.Math.Sqrt(NormSquared); } }

		public Vector3 Normalized { get { var v = this; v.Normalize(); return v; } }
		public Vector3 Negated { get { return new Vector3(-_x1, -_x2, -_x3); } }

		/// <summary>
		/// A vector perpendicular to this one, built by crossing with the axis of the smallest component.
		/// </summary>
		public Vector3 Perpendicular
		{
			get
			{
				// Crossing with the axis on which the vector is shortest keeps the result far from
				// zero. Example: (0, 0, 1) has its smallest component at index 0, and (0, 0, 1) ×
				// E1 = (0, 1, 0). The result is not normalized, and the zero vector gives zero.
				switch (AbsMinComponentIndex)
				{
					case 0: return CrossProduct(E1);
					case 1: return CrossProduct(E2);
					default: return CrossProduct(E3);
				}
			}
		}

		public int AbsMaxComponentIndex
		{
			get
			{
				double a1 = System.Math.Abs(_x1), a2 = System.Math.Abs(_x2), a3 = System.Math.Abs(_x3);
				// Ties go to the lower index because of >=, so (2, -2, 1) gives 0;
				// AbsMinComponentIndex uses <= and likewise picks the lowest index among equal
				// magnitudes.
				return a1 >= a2 ? (a1 >= a3 ? 0 : 2) : (a2 >= a3 ? 1 : 2);
			}
		}

		public int AbsMinComponentIndex
		{
			get
			{
				double a1 = System.Math.Abs(_x1), a2 = System.Math.Abs(_x2), a3 = System.Math.Abs(_x3);
				return a1 <= a2 ? (a1 <= a3 ? 0 : 2) : (a2 <= a3 ? 1 : 2);
			}
		}

		/// <summary>
		/// Both properties look up the component through its index and take its magnitude, so they
		/// agree with the index properties on ties.
		/// </summary>
		public double AbsMaxComponent { get { return System.Math.Abs(this[AbsMaxComponentIndex]); } }
		public double AbsMinComponent { get { return System.Math.Abs(this[AbsMinComponentIndex]); } }
		public double MaxComponent { get { return System.Math.Max(_x1, System.Math.Max(_x2, _x3)); } }
		public double MinComponent { get { return System.Math.Min(_x1, System.Math.Min(_x2, _x3)); } }

		public IEnumerable<double> Values { get { yield return _x1; yield return _x2; yield return _x3; } }

		#endregion

		#region Statics and operators

		public static readonly Vector3 Zero = new Vector3();
		public static readonly Vector3 One = new Vector3(1);
		public static readonly Vector3 NaN = new Vector3(double.NaN);
		public static readonly Vector3 MaxValue = new Vector3(double.MaxValue);
		public static readonly Vector3 MinValue = new Vector3(double.MinValue);
		public static readonly Vector3 E1 = new Vector3(1, 0, 0);
		public static readonly Vector3 E2 = new Vector3(0, 1, 0);
		public static readonly Vector3 E3 = new Vector3(0, 0, 1);
		public static readonly Vector3 E1Negated = new Vector3(-1, 0, 0);
		public static readonly Vector3 E2Negated = new Vector3(0, -1, 0);
		public static readonly Vector3 E3Negated = new Vector3(0, 0, -1);

		public static Vector3 operator +(Vector3 v1, Vector3 v2) { v1.Plus(v2); return v1; }
		public static Vector3 operator -(Vector3 v1, Vector3 v2) { v1.Minus(v2); return v1; }
		public static Vector3 operator -(Vector3 v) { v.Negate(); return v; }
		public static Vector3 operator *(Vector3 v, double value) { v.Product(value); return v; }
		public static Vector3 operator *(double value, Vector3 v) { v.Product(value); return v; }
		public static Vector3 operator /(Vector3 v, double value) { v.DivideBy(value); return v; }
		public static bool operator ==(Vector3 v1, Vector3 v2) { return v1.Equals(v2); }
		public static bool operator !=(Vector3 v1, Vector3 v2) { return !v1.Equals(v2); }

		public static explicit operator Size3(Vector3 v) { return new Size3(v._x1, v._x2, v._x3); }
		public static explicit operator Vector3(Size3 s) { return new Vector3(s.Width, s.Height, s.Depth); }

		/// <summary>
		/// Raises each component of <paramref name="max"/> to the one of <paramref name="v"/> where that is greater.
		/// </summary>
		public static void Max(ref Vector3 max, Vector3 v)
		{
			if (v._x1 > max._x1) max._x1 = v._x1;
			if (v._x2 > max._x2) max._x2 = v._x2;
			if (v._x3 > max._x3) max._x3 = v._x3;
		}

		public static void Min(ref Vector3 min, Vector3 v)
		{
			if (v._x1 < min._x1) min._x1 = v._x1;
			if (v._x2 < min._x2) min._x2 = v._x2;
			if (v._x3 < min._x3) min._x3 = v._x3;
		}

		/// <summary>
		/// Example: starting from min = MaxValue and max = MinValue, folding in (1, 5, 0) and (3,
		/// 2, -1) yields min (1, 2, -1) and max (3, 5, 0). A NaN component of v never replaces a
		/// bound.
		/// </summary>
		public static void MinMax(ref Vector3 min, ref Vector3 max, Vector3 v)
		{
			Min(ref min, v);
			Max(ref max, v);
		}

		#endregion

		#region Methods

		public void Plus(Vector3 v) { _x1 += v._x1; _x2 += v._x2; _x3 += v._x3; }
		public void Minus(Vector3 v) { _x1 -= v._x1; _x2 -= v._x2; _x3 -= v._x3; }
		public void Plus(double value) { _x1 += value; _x2 += value; _x3 += value; }
		public void Minus(double value) { _x1 -= value; _x2 -= value; _x3 -= value; }
		public void Set(double value) { _x1 = _x2 = _x3 = value; }
		public void Product(double value) { _x1 *= value; _x2 *= value; _x3 *= value; }

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public void Product(Vector3 v) { _x1 *= v._x1; _x2 *= v._x2; _x3 *= v._x3; }
		public void DivideBy(double value) { _x1 /= value; _x2 /= value; _x3 /= value; }
		public void Negate() { _x1 = -_x1; _x2 = -_x2; _x3 = -_x3; }
		public void Abs() { _x1 = System.Math.Abs(_x1); _x2 = System.Math.Abs(_x2); _x3 = System.Math.Abs(_x3); }
		public double SumComponent() { return _x1 + _x2 + _x3; }
		public bool IsNaN() { return double.IsNaN(_x1) || double.IsNaN(_x2) || double.IsNaN(_x3); }

		public void Normalize()
		{
			// The division is skipped when the length is exactly 1; a zero vector divides 0 by 0
			// and becomes NaN in every component.
			var norm = Norm;

			if (norm != 1)
				DivideBy(norm);
		}

		/// <summary>
		/// Inverts the vector as a geometric algebra element: v / |v|².
		/// </summary>
		public void Invert()
		{
			// Example: (0, 2, 0) has NormSquared 4 and becomes (0, 0.5, 0); a zero vector turns
			// into NaN.
			DivideBy(NormSquared);
		}

		public double DotProduct(Vector3 v) { return _x1 * v._x1 + _x2 * v._x2 + _x3 * v._x3; }

		/// <summary>
		/// Gives the same sum as the by-value overload; passing by ref avoids copying the 24-byte
		/// argument, and v is only read.
		/// </summary>
		public double DotProduct(ref Vector3 v) { return _x1 * v._x1 + _x2 * v._x2 + _x3 * v._x3; }

		/// <summary>
		/// Right-handed cross product: E1 × E2 = E3.
		/// </summary>
		public Vector3 CrossProduct(Vector3 v)
		{
			// Example: E2 × E3 = (1·1 − 0·0, 0·0 − 0·1, 0·0 − 1·0) = E1. Swapping the operands
			// negates the result, and parallel vectors give zero.
			return new Vector3(_x2 * v._x3 - _x3 * v._x2, _x3 * v._x1 - _x1 * v._x3, _x1 * v._x2 - _x2 * v._x1);
		}

		public double DistanceSquared(Vector3 v)
		{
			double d1 = _x1 - v._x1, d2 = _x2 - v._x2, d3 = _x3 - v._x3;
			return d1 * d1 + d2 * d2 + d3 * d3;
		}

		public double Distance(Vector3 v) { return System.Math.Sqrt(DistanceSquared(v)); }

		/// <summary>
		/// True when at most one component exceeds the tolerance.
		/// </summary>
		public bool IsAxisAligned(double tolerance)
		{
			// Example at tolerance 1e-6: (0.5, 1e-9, 0) counts one large component and is aligned,
			// while (1, 1, 0) counts two and is not. The zero vector counts none and is aligned.
			int count = 0;
			if (System.Math.Abs(_x1) > tolerance) count++;
			if (System.Math.Abs(_x2) > tolerance) count++;
			if (System.Math.Abs(_x3) > tolerance) count++;
			return count <= 1;
		}

		/// <summary>
		/// Keeps only the component of largest magnitude and zeroes the others.
		/// </summary>
		public void MakeAxisAligned()
		{
			// The index and value must be read before Set(0) clears every component. Example: (1,
			// -3, 2) keeps index 1 and becomes (0, -3, 0), with the sign preserved; on ties the
			// lowest index is kept.
			var index = AbsMaxComponentIndex;
			var value = this[index];
			Set(0);
			this[index] = value;
		}

		public byte[] GetBytes()
		{
			// Three 8-byte doubles make 24 bytes, in the machine's byte order.
			var buffer = new byte[24];
			GetBytes(buffer, 0);
			return buffer;
		}

		/// <summary>
		/// The buffer must hold 24 bytes from offset on, or BlockCopy throws ArgumentException.
		/// </summary>
		public void GetBytes(byte[] buffer, int offset)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(_x1), 0, buffer, offset, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(_x2), 0, buffer, offset + 8, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(_x3), 0, buffer, offset + 16, 8);
		}

		public void AddBytes(List<byte> buffer)
		{
			buffer.AddRange(BitConverter.GetBytes(_x1));
			buffer.AddRange(BitConverter.GetBytes(_x2));
			buffer.AddRange(BitConverter.GetBytes(_x3));
		}

		public int CompareTo(Vector3 v)
		{
			// Orders lexicographically: X1 decides, then X2 and X3 break ties, so (1, 9, 9) sorts
			// before (2, 0, 0).
			int c = _x1.CompareTo(v._x1);
			if (c != 0) return c;
			c = _x2.CompareTo(v._x2);
			return c != 0 ? c : _x3.CompareTo(v._x3);
		}

		public object Clone() { return this; }

		/// <summary>
		/// double.Equals counts NaN as equal to NaN, so == is true for two NaN vectors.
		/// </summary>
		public bool Equals(Vector3 v) { return _x1.Equals(v._x1) && _x2.Equals(v._x2) && _x3.Equals(v._x3); }

		public override bool Equals(object o) { return o is Vector3 && Equals((Vector3)o); }

		public override int GetHashCode()
		{
			// Distinct factors on X2 and X3 make permuted components usually hash differently; the
			// products wrap in the default unchecked context.
			return _x1.GetHashCode() ^ (_x2.GetHashCode() * 397) ^ (_x3.GetHashCode() * 7919);
		}

		public override string ToString() { return ToString(null, null); }

		public string ToString(string format) { return ToString(format, null); }

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0}; {1}; {2}", _x1.ToString(format, formatProvider), _x2.ToString(format, formatProvider), _x3.ToString(format, formatProvider));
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
				var v = (Vector3)item;
				DoublesXml.Write(writer, xmlWriter, v.X1, v.X2, v.X3);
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
				// The numbers map to X1, X2 and X3 in order; fewer than three makes the index
				// throw.
				return new Vector3(d[0], d[1], d[2]);
			}
		}
	}
}
