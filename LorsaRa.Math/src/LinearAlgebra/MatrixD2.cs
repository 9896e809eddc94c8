/*
 * Represents 2D affine and projective transforms as a 3×3 matrix of nine named fields, reached by
 * row and column through an indexer that the product, sum, comparison and byte-export loops walk
 * in row-major order. Factories build translations, scalings, rotations and a viewport map, and a
 * product applies its left operand first. Points go through a homogeneous divide by the third
 * column, and vectors skip the translation row. A singular inverse or a failed point transform
 * yields NaN values. Nested writer and parser classes store and restore the nine values in the
 * same row-major order.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 3×3 matrix for 2D transformations in the row-vector convention: a point p is transformed as
	/// [p 1]·M, so the translation lies in the third row (M31, M32) and A.Append(B) means A then B.
	/// </summary>
	[Serializable]
	public struct MatrixD2 : ITransformation<Vector2, double>, IEquatable<MatrixD2>
	{
		#region Fields

		public double M11, M12, M13, M21, M22, M23, M31, M32, M33;

		#endregion

		#region Constructors

		public MatrixD2(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
		{
			M11 = m11; M12 = m12; M13 = m13;
			M21 = m21; M22 = m22; M23 = m23;
			M31 = m31; M32 = m32; M33 = m33;
		}

		#endregion

		#region Properties

		public double this[int row, int column]
		{
			get
			{
				// The flat index row*3+column picks the field, so (1, 2) maps to case 5, M23; only
				// a flat index outside 0 to 8 throws.
				switch (row * 3 + column)
				{
					case 0: return M11; case 1: return M12; case 2: return M13;
					case 3: return M21; case 4: return M22; case 5: return M23;
					case 6: return M31; case 7: return M32; case 8: return M33;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (row * 3 + column)
				{
					case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break;
					case 3: M21 = value; break; case 4: M22 = value; break; case 5: M23 = value; break;
					case 6: M31 = value; break; case 7: M32 = value; break; case 8: M33 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public Vector2 Offset
		{
			get { return new Vector2(M31, M32); }
			set { M31 = value.X1; M32 = value.X2; }
		}

		public Vector3 R1 { get { return new Vector3(M11, M12, M13); } set { M11 = value.X1; M12 = value.X2; M13 = value.X3; } }
		public Vector3 R2 { get { return new Vector3(M21, M22, M23); } set { M21 = value.X1; M22 = value.X2; M23 = value.X3; } }
		public Vector3 R3 { get { return new Vector3(M31, M32, M33); } set { M31 = value.X1; M32 = value.X2; M33 = value.X3; } }

		/// <summary>
		/// The comparison is exact, so a product that should be the identity but carries rounding
		/// error reports false.
		/// </summary>
		public bool IsIdentity { get { return Equals(Identity); } }

		/// <summary>
		/// True when the third column is (0, 0, 1), so no perspective divide is needed.
		/// </summary>
		public bool IsAffine { get { return M13 == 0 && M23 == 0 && M33 == 1; } }

		public double Determinant
		{
			// Cofactor expansion along the first row; Translation(5, 7) has determinant 1 and
			// Scaling(2) has 4.
			get { return M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31); }
		}

		/// <summary>
		/// The inverse matrix, or <see cref="NaN"/> when the matrix is singular.
		/// </summary>
		public MatrixD2 Inverse
		{
			get
			{
				double det = Determinant;

				// Only an exact zero or NaN counts as singular; a nearly singular matrix still
				// yields large finite entries.
				if (det == 0 || double.IsNaN(det))
					return NaN;

				double d = 1 / det;
				// Each entry is a cofactor of the transposed matrix times 1/det, which is the
				// adjugate formula.
				return new MatrixD2(
					(M22 * M33 - M23 * M32) * d, (M13 * M32 - M12 * M33) * d, (M12 * M23 - M13 * M22) * d,
					(M23 * M31 - M21 * M33) * d, (M11 * M33 - M13 * M31) * d, (M13 * M21 - M11 * M23) * d,
					(M21 * M32 - M22 * M31) * d, (M12 * M31 - M11 * M32) * d, (M11 * M22 - M12 * M21) * d);
			}
		}

		ITransformation<Vector2, double> ITransformation<Vector2, double>.Inverse { get { return Inverse; } }

		#endregion

		#region Statics and operators

		public static readonly MatrixD2 Identity = new MatrixD2(1, 0, 0, 0, 1, 0, 0, 0, 1);
		public static readonly MatrixD2 NaN = new MatrixD2(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);
		/// <summary>
		/// Rotation(-π/2) has c = 0 and s = -1, so E1 goes to -E2 and E2 goes to E1.
		/// </summary>
		public static readonly MatrixD2 PIHalfNegativeRotation = Rotation(-System.Math.PI / 2);

		public static MatrixD2 Translation(double x, double y) { return new MatrixD2(1, 0, 0, 0, 1, 0, x, y, 1); }

		public static MatrixD2 Translation(Vector2 offset) { return Translation(offset.X1, offset.X2); }

		public static MatrixD2 Scaling(double scale) { return Scaling(new Vector2(scale), Vector2.Zero); }

		public static MatrixD2 Scaling(Vector2 scale, Vector2 center)
		{
			// The third row keeps the center fixed; with scale 2 about (1, 0), x' = 3·2 + 1·(1 −
			// 2), so (3, 0) goes to (5, 0).
			return new MatrixD2(scale.X1, 0, 0, 0, scale.X2, 0, center.X1 * (1 - scale.X1), center.X2 * (1 - scale.X2), 1);
		}

		/// <summary>
		/// Rotation by <paramref name="angle"/> radians; a positive angle turns E1 towards E2.
		/// </summary>
		public static MatrixD2 Rotation(double angle)
		{
			double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
			// The rows are the images of E1 and E2, so E1 maps to (c, s).
			return new MatrixD2(c, s, 0, -s, c, 0, 0, 0, 1);
		}

		public static MatrixD2 Rotation(double angle, Vector2 center)
		{
			// Moves the center to the origin, rotates, then moves back, because the left factor
			// acts first.
			return Translation(-center) * Rotation(angle) * Translation(center);
		}

		/// <summary>
		/// Rotation about <paramref name="center"/> that turns direction <paramref name="from"/> into direction <paramref name="to"/>.
		/// </summary>
		public static MatrixD2 Rotation(Vector2 from, Vector2 to, Vector2 center)
		{
			// The 2D cross product and the dot product are |from||to| times the sine and cosine of
			// the angle between the vectors, so Atan2 gives the signed angle without normalizing
			// either vector.
			return Rotation(System.Math.Atan2(from.X1 * to.X2 - from.X2 * to.X1, from.DotProduct(to)), center);
		}

		/// <summary>
		/// Maps homogeneous coordinates (-1..1) to viewport pixels, with y turned to grow downwards.
		/// </summary>
		public static MatrixD2 HomogenousToViewport(Size2 viewportSize)
		{
			double w = viewportSize.Width / 2, h = viewportSize.Height / 2;
			// x maps to x·w + w and y to −y·h + h; for an 800×600 viewport, (−1, 1) lands on (0,
			// 0) and (1, −1) on (800, 600).
			return new MatrixD2(w, 0, 0, 0, -h, 0, w, h, 1);
		}

		/// <summary>
		/// Determinant of the rows (a1, a2, 1), (b1, b2, 1), (c1, c2, 1).
		/// </summary>
		public static double GetDeterminant2(double a1, double a2, double b1, double b2, double c1, double c2)
		{
			// This is twice the signed area of triangle a, b, c: zero for collinear points, and 1
			// for (0, 0), (1, 0), (0, 1).
			return a1 * (b2 - c2) - a2 * (b1 - c1) + (b1 * c2 - b2 * c1);
		}

		public static MatrixD2 operator *(MatrixD2 m1, MatrixD2 m2)
		{
			var r = new MatrixD2();
			// Row i of m1 times column j of m2; Translation(1, 0) * Rotation(π/2) sends the origin
			// first to (1, 0) and then to (0, 1).
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					r[i, j] = m1[i, 0] * m2[0, j] + m1[i, 1] * m2[1, j] + m1[i, 2] * m2[2, j];
			return r;
		}

		public static MatrixD2 operator +(MatrixD2 m1, MatrixD2 m2) { return Combine(m1, m2, 1); }
		public static MatrixD2 operator -(MatrixD2 m1, MatrixD2 m2) { return Combine(m1, m2, -1); }
		/// <summary>
		/// Adds value times m onto a zero matrix, which scales every entry, including M33.
		/// </summary>
		public static MatrixD2 operator *(MatrixD2 m, double value) { return Combine(new MatrixD2(), m, value); }
		public static MatrixD2 operator *(double value, MatrixD2 m) { return m * value; }
		/// <summary>
		/// Multiplies by the reciprocal, so dividing by zero gives infinite or NaN entries rather
		/// than an exception.
		/// </summary>
		public static MatrixD2 operator /(MatrixD2 m, double value) { return m * (1 / value); }
		public static bool operator ==(MatrixD2 m1, MatrixD2 m2) { return m1.Equals(m2); }
		public static bool operator !=(MatrixD2 m1, MatrixD2 m2) { return !m1.Equals(m2); }

		private static MatrixD2 Combine(MatrixD2 m1, MatrixD2 m2, double factor)
		{
			// m1 is a by-value copy of the struct, so accumulating into it leaves the caller's
			// matrix untouched.
			for (int i = 0; i < 9; i++)
				m1[i / 3, i % 3] += factor * m2[i / 3, i % 3];
			return m1;
		}

		#endregion

		#region Methods

		public bool IsNaN()
		{
			for (int i = 0; i < 9; i++)
				if (double.IsNaN(this[i / 3, i % 3]))
					return true;
			return false;
		}

		/// <summary>
		/// This matrix followed by <paramref name="matrix"/>, in place.
		/// </summary>
		public void Append(MatrixD2 matrix) { this = this * matrix; }

		/// <summary>
		/// <paramref name="matrix"/> followed by this matrix, in place.
		/// </summary>
		public void Prepend(MatrixD2 matrix) { this = matrix * this; }

		public ITransformation<Vector2, double> Append(ITransformation<Vector2, double> transformation)
		{
			// A null argument returns this matrix as is; otherwise a new product is returned and
			// this instance stays unchanged, unlike Append(MatrixD2).
			return transformation == null ? this : this * transformation.ToMatrixD2();
		}

		public ITransformation<Vector2, double> Prepend(ITransformation<Vector2, double> transformation)
		{
			return transformation == null ? this : transformation.ToMatrixD2() * this;
		}

		/// <summary>
		/// Appending makes the rotation act after the existing transform, about the origin.
		/// </summary>
		public void Rotate(double angle) { Append(Rotation(angle)); }
		public void Scale(Vector2 scale, Vector2 center) { Append(Scaling(scale, center)); }
		/// <summary>
		/// Writes straight into the translation row. For an affine matrix this equals
		/// Append(Translation(offset)), but the two differ when the third column is not (0, 0, 1).
		/// </summary>
		public void Translate(Vector2 offset) { M31 += offset.X1; M32 += offset.X2; }

		public bool TryTransformPoint(ref Vector2 point)
		{
			double x = point.X1, y = point.X2;
			// The homogeneous weight from the third column is 1 for every affine matrix.
			double w = x * M13 + y * M23 + M33;

			// Returns false and leaves point unchanged when the weight is zero or NaN.
			if (w == 0 || double.IsNaN(w))
				return false;

			point = new Vector2((x * M11 + y * M21 + M31) / w, (x * M12 + y * M22 + M32) / w);
			return true;
		}

		public bool TryTransformVector(ref Vector2 vector)
		{
			// Vectors ignore the third row and column, so nothing is divided and only NaN entries
			// make this fail.
			TransformVector(ref vector);
			return !vector.IsNaN();
		}

		public void TransformPoint(ref Vector2 point)
		{
			if (!TryTransformPoint(ref point))
				point = Vector2.NaN;
		}

		/// <summary>
		/// Transforms a point by the upper 3×2 block only, for matrices known to be affine.
		/// </summary>
		public void TransformPointWithAffineMatrix(ref Vector2 point)
		{
			double x = point.X1, y = point.X2;
			// Skips the weight, so on a matrix that is not affine the perspective divide is
			// missing.
			point = new Vector2(x * M11 + y * M21 + M31, x * M12 + y * M22 + M32);
		}

		public void TransformVector(ref Vector2 vector)
		{
			double x = vector.X1, y = vector.X2;
			vector = new Vector2(x * M11 + y * M21, x * M12 + y * M22);
		}

		public Vector2 TransformPoint(Vector2 point) { TransformPoint(ref point); return point; }

		public Vector2 TransformVector(Vector2 vector) { TransformVector(ref vector); return vector; }

		public void TransformLine(ref Vector2 point, ref Vector2 vector)
		{
			if (IsAffine)
			{
				TransformPointWithAffineMatrix(ref point);
				TransformVector(ref vector);
				return;
			}

			// Under a perspective divide directions don't map linearly, so both endpoints are
			// projected and the new vector runs between the images of point and point+vector.
			var end = point + vector;
			TransformPoint(ref point);
			TransformPoint(ref end);
			vector = end - point;
		}

		public void TransformPoints(IList<Vector2> points)
		{
			// Replaces each element in place; a point that fails becomes Vector2.NaN.
			for (int i = 0; i < points.Count; i++)
				points[i] = TransformPoint(points[i]);
		}

		public void AddBytes(List<byte> buffer)
		{
			// Appends 72 bytes: the nine values in row-major order, each in BitConverter's machine
			// byte order.
			for (int i = 0; i < 9; i++)
				buffer.AddRange(BitConverter.GetBytes(this[i / 3, i % 3]));
		}

		/// <summary>
		/// Returns a boxed copy of the struct.
		/// </summary>
		public object Clone() { return this; }

		public bool Equals(MatrixD2 m)
		{
			// double.Equals treats NaN as equal to NaN, so two NaN matrices are equal here even
			// though their entries fail ==.
			for (int i = 0; i < 9; i++)
				if (!this[i / 3, i % 3].Equals(m[i / 3, i % 3]))
					return false;
			return true;
		}

		public override bool Equals(object o) { return o is MatrixD2 && Equals((MatrixD2)o); }

		/// <summary>
		/// Only Offset, M11 and M22 feed the hash, so matrices that differ only in other entries
		/// share a hash code.
		/// </summary>
		public override int GetHashCode() { return Offset.GetHashCode() ^ (M11.GetHashCode() * 31) ^ (M22.GetHashCode() * 17); }

		public override string ToString()
		{
			return string.Format("{0}; {1}; {2}", R1, R2, R3);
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
				var v = (MatrixD2)item;
				// Writes the nine entries row-major; XmlParser reads them back by index in that
				// same order.
				DoublesXml.Write(writer, xmlWriter, v.M11, v.M12, v.M13, v.M21, v.M22, v.M23, v.M31, v.M32, v.M33);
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
				return new MatrixD2(d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7], d[8]);
			}
		}
	}
}
