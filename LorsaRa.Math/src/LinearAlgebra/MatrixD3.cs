/*
 * Represents 3D affine and projective transforms as a 4×4 matrix of sixteen named fields, reached
 * by row and column through an indexer that products, sums, row and column views, comparison and
 * byte export walk in row-major order. Factories build translations, scalings, axis and direction
 * rotations, a viewport map and a perspective projection. A product applies its left operand
 * first, so Translation(−c) * R * Translation(c) acts about c. Points pass through a homogeneous
 * divide by the fourth column, vectors skip the translation row, and Decompose splits an affine
 * matrix into scale, quaternion rotation and offset. Nested writer and parser classes store and
 * restore the sixteen values in the same row-major order.
 */
using LorsaRa.Math.GeometricAlgebra;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 4×4 matrix for 3D transformations in the row-vector convention: a point p is transformed as
	/// [p 1]·M, so the translation lies in the fourth row (M41, M42, M43) and A.Append(B) means A then B.
	/// </summary>
	[Serializable]
	public struct MatrixD3 : ITransformation<Vector3, double>, IEquatable<MatrixD3>
	{
		#region Fields

		public double M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		#endregion

		#region Constructors

		public MatrixD3(double m11, double m12, double m13, double m14,
			double m21, double m22, double m23, double m24,
			double m31, double m32, double m33, double m34,
			double m41, double m42, double m43, double m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		#endregion

		#region Properties

		public double this[int row, int column]
		{
			get
			{
				// The flat index row*4+column picks the field, so (2, 3) maps to case 11, M34;
				// only a flat index outside 0 to 15 throws.
				switch (row * 4 + column)
				{
					case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
					case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
					case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
					case 12: return M41; case 13: return M42; case 14: return M43; case 15: return M44;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (row * 4 + column)
				{
					case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
					case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
					case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
					case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; case 15: M44 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Offset is the translation row, which an affine matrix adds to every transformed point.
		/// </summary>
		public Vector3 Offset
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X1; M42 = value.X2; M43 = value.X3; }
		}

		public Vector4 R1 { get { return GetRow(0); } set { SetRow(0, value); } }
		public Vector4 R2 { get { return GetRow(1); } set { SetRow(1, value); } }
		public Vector4 R3 { get { return GetRow(2); } set { SetRow(2, value); } }
		public Vector4 R4 { get { return GetRow(3); } set { SetRow(3, value); } }
		public Vector4 C1 { get { return GetColumn(0); } set { SetColumn(0, value); } }
		public Vector4 C2 { get { return GetColumn(1); } set { SetColumn(1, value); } }
		public Vector4 C3 { get { return GetColumn(2); } set { SetColumn(2, value); } }
		public Vector4 C4 { get { return GetColumn(3); } set { SetColumn(3, value); } }

		public bool IsIdentity { get { return Equals(Identity); } }
		/// <summary>
		/// Compares exactly against the default all-zero struct.
		/// </summary>
		public bool IsZero { get { return Equals(new MatrixD3()); } }

		/// <summary>
		/// True when the fourth column is (0, 0, 0, 1), so no perspective divide is needed.
		/// </summary>
		public bool IsAffine { get { return M14 == 0 && M24 == 0 && M34 == 0 && M44 == 1; } }

		public double Determinant
		{
			get
			{
				// s0 to s5 are the 2×2 minors of rows 1 and 2, and c0 to c5 the complementary
				// minors of rows 3 and 4. The determinant is the Laplace expansion over these six
				// pairs, with alternating signs.
				double s0 = M11 * M22 - M21 * M12, s1 = M11 * M23 - M21 * M13, s2 = M11 * M24 - M21 * M14;
				double s3 = M12 * M23 - M22 * M13, s4 = M12 * M24 - M22 * M14, s5 = M13 * M24 - M23 * M14;
				double c5 = M33 * M44 - M43 * M34, c4 = M32 * M44 - M42 * M34, c3 = M32 * M43 - M42 * M33;
				double c2 = M31 * M44 - M41 * M34, c1 = M31 * M43 - M41 * M33, c0 = M31 * M42 - M41 * M32;
				return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
			}
		}

		/// <summary>
		/// The inverse matrix, or <see cref="NaN"/> when the matrix is singular.
		/// </summary>
		public MatrixD3 Inverse
		{
			get
			{
				// Same minors and determinant as in Determinant, so a change to one formula must
				// be mirrored in the other.
				double s0 = M11 * M22 - M21 * M12, s1 = M11 * M23 - M21 * M13, s2 = M11 * M24 - M21 * M14;
				double s3 = M12 * M23 - M22 * M13, s4 = M12 * M24 - M22 * M14, s5 = M13 * M24 - M23 * M14;
				double c5 = M33 * M44 - M43 * M34, c4 = M32 * M44 - M42 * M34, c3 = M32 * M43 - M42 * M33;
				double c2 = M31 * M44 - M41 * M34, c1 = M31 * M43 - M41 * M33, c0 = M31 * M42 - M41 * M32;
				double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;

				// Only an exact zero or NaN counts as singular; a nearly singular matrix yields
				// large finite entries.
				if (det == 0 || double.IsNaN(det))
					return NaN;

				double d = 1 / det;
				// Each entry of the adjugate is rebuilt from the shared minors and scaled by
				// 1/det.
				return new MatrixD3(
					(M22 * c5 - M23 * c4 + M24 * c3) * d, (-M12 * c5 + M13 * c4 - M14 * c3) * d, (M42 * s5 - M43 * s4 + M44 * s3) * d, (-M32 * s5 + M33 * s4 - M34 * s3) * d,
					(-M21 * c5 + M23 * c2 - M24 * c1) * d, (M11 * c5 - M13 * c2 + M14 * c1) * d, (-M41 * s5 + M43 * s2 - M44 * s1) * d, (M31 * s5 - M33 * s2 + M34 * s1) * d,
					(M21 * c4 - M22 * c2 + M24 * c0) * d, (-M11 * c4 + M12 * c2 - M14 * c0) * d, (M41 * s4 - M42 * s2 + M44 * s0) * d, (-M31 * s4 + M32 * s2 - M34 * s0) * d,
					(-M21 * c3 + M22 * c1 - M23 * c0) * d, (M11 * c3 - M12 * c1 + M13 * c0) * d, (-M41 * s3 + M42 * s1 - M43 * s0) * d, (M31 * s3 - M32 * s1 + M33 * s0) * d);
			}
		}

		ITransformation<Vector3, double> ITransformation<Vector3, double>.Inverse { get { return Inverse; } }

		#endregion

		#region Statics and operators

		public static readonly MatrixD3 Identity = new MatrixD3(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
		public static readonly MatrixD3 NaN = new MatrixD3(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN,
			double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

		/// <summary>
		/// Maps the XY plane onto the XZ plane: a quarter turn about E1, so E2 goes to E3.
		/// </summary>
		public static readonly MatrixD3 XYToXZ = Rotation(Vector3.E1, System.Math.PI / 2);

		public static MatrixD3 Translation(double x, double y, double z)
		{
			// Starting from Identity keeps the upper 3×3 block and M44, so only the fourth row
			// carries the offset.
			var m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static MatrixD3 Translation(Vector3 offset) { return Translation(offset.X1, offset.X2, offset.X3); }

		public static MatrixD3 Scaling(double scale) { return Scaling(new Vector3(scale)); }

		public static MatrixD3 Scaling(Vector3 scale)
		{
			var m = Identity;
			// Only the diagonal changes, so this scales about the origin; Scaling(double) passes
			// the same factor for all three axes.
			m.M11 = scale.X1; m.M22 = scale.X2; m.M33 = scale.X3;
			return m;
		}

		public static MatrixD3 Scaling(Vector3 scale, Vector3 center)
		{
			// With scale 2 about (1, 0, 0), the point (2, 0, 0) goes to (1, 0, 0), then (2, 0, 0),
			// then (3, 0, 0).
			return Translation(-center) * Scaling(scale) * Translation(center);
		}

		/// <summary>
		/// Right-handed rotation by <paramref name="angle"/> radians about <paramref name="axis"/>; about E3 a
		/// positive angle turns E1 towards E2.
		/// </summary>
		public static MatrixD3 Rotation(Vector3 axis, double angle)
		{
			// Normalizing lets the axis have any nonzero length; (0, 0, 5) gives the same rotation
			// as E3.
			axis.Normalize();
			double c = System.Math.Cos(angle), s = System.Math.Sin(angle), t = 1 - c;
			double x = axis.X1, y = axis.X2, z = axis.X3;
			// The axis–angle formula in row-vector form; about E3 (x = y = 0, z = 1) the first two
			// rows become (c, s, 0) and (−s, c, 0), so E1 goes to (c, s, 0).
			return new MatrixD3(
				c + t * x * x, t * x * y + s * z, t * x * z - s * y, 0,
				t * x * y - s * z, c + t * y * y, t * y * z + s * x, 0,
				t * x * z + s * y, t * y * z - s * x, c + t * z * z, 0,
				0, 0, 0, 1);
		}

		public static MatrixD3 Rotation(Vector3 axis, double angle, Vector3 center)
		{
			return Translation(-center) * Rotation(axis, angle) * Translation(center);
		}

		/// <summary>
		/// The shortest rotation that turns direction <paramref name="from"/> into direction <paramref name="to"/>.
		/// </summary>
		public static MatrixD3 Rotation(Vector3 from, Vector3 to)
		{
			// After normalizing, the cross product's length is the sine and the dot product the
			// cosine of the angle between the directions.
			from.Normalize();
			to.Normalize();
			var axis = from.CrossProduct(to);
			double sin = axis.Norm, cos = from.DotProduct(to);

			// Nearly parallel directions give no usable axis: the same direction needs no turn,
			// and opposite directions get a half turn about from.Perpendicular.
			if (sin < 1e-12)
				return cos > 0 ? Identity : Rotation(from.Perpendicular, System.Math.PI);

			// Atan2 with a non-negative sine gives an angle in [0, π], and the turn about from ×
			// to carries from onto to; E1 to E2 gives a quarter turn about E3.
			return Rotation(axis, System.Math.Atan2(sin, cos));
		}

		public static MatrixD3 Rotation(Vector3 from, Vector3 to, Vector3 center)
		{
			return Translation(-center) * Rotation(from, to) * Translation(center);
		}

		public static MatrixD3 RotationFromE2(Vector3 to) { return Rotation(Vector3.E2, to); }

		public static MatrixD3 RotationFromE3(Vector3 to) { return Rotation(Vector3.E3, to); }

		/// <summary>
		/// Maps homogeneous coordinates (-1..1) to viewport pixels, with y turned to grow downwards.
		/// </summary>
		public static MatrixD3 HomogenousToViewport(Size2 viewportSize)
		{
			double w = viewportSize.Width / 2, h = viewportSize.Height / 2;
			// Same mapping as the 2D version, with z passed through; for 800×600, (1, −1, z) lands
			// on (800, 600, z).
			return new MatrixD3(w, 0, 0, 0, 0, -h, 0, 0, 0, 0, 1, 0, w, h, 0, 1);
		}

		/// <summary>
		/// Right-handed perspective projection; <paramref name="fieldOfView"/> is the horizontal angle in radians.
		/// </summary>
		public static MatrixD3 PerspectiveProjection(double fieldOfView, double aspectRatio, double nearPlaneDistance, double farPlaneDistance)
		{
			// A 90° field of view gives tan(π/4) = 1, so xScale is 1; yScale is xScale multiplied
			// by aspectRatio.
			double xScale = 1 / System.Math.Tan(fieldOfView / 2), yScale = xScale * aspectRatio;
			// M34 = −1 makes w equal to −z in view space, and depth is z·f/(n−f) + n·f/(n−f); at z
			// = −n this is 0, and at z = −f it is f, which w = f turns into 1.
			double z = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
			return new MatrixD3(xScale, 0, 0, 0, 0, yScale, 0, 0, 0, 0, z, -1, 0, 0, nearPlaneDistance * z, 0);
		}

		public static MatrixD3 operator *(MatrixD3 m1, MatrixD3 m2)
		{
			var r = new MatrixD3();
			// Row i of m1 times column j of m2; the default result starts at zero and every entry
			// is overwritten.
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = m1[i, 0] * m2[0, j] + m1[i, 1] * m2[1, j] + m1[i, 2] * m2[2, j] + m1[i, 3] * m2[3, j];
			return r;
		}

		public static MatrixD3 operator +(MatrixD3 m1, MatrixD3 m2) { return Combine(m1, m2, 1); }
		public static MatrixD3 operator -(MatrixD3 m1, MatrixD3 m2) { return Combine(m1, m2, -1); }
		/// <summary>
		/// Adds value times m onto a zero matrix, which scales every entry, including M44.
		/// </summary>
		public static MatrixD3 operator *(MatrixD3 m, double value) { return Combine(new MatrixD3(), m, value); }
		public static MatrixD3 operator *(double value, MatrixD3 m) { return m * value; }
		/// <summary>
		/// Multiplies by the reciprocal, so dividing by zero gives infinite or NaN entries rather
		/// than an exception.
		/// </summary>
		public static MatrixD3 operator /(MatrixD3 m, double value) { return m * (1 / value); }
		public static bool operator ==(MatrixD3 m1, MatrixD3 m2) { return m1.Equals(m2); }
		public static bool operator !=(MatrixD3 m1, MatrixD3 m2) { return !m1.Equals(m2); }

		private static MatrixD3 Combine(MatrixD3 m1, MatrixD3 m2, double factor)
		{
			// m1 is a by-value copy of the struct, so accumulating into it leaves the caller's
			// matrix untouched.
			for (int i = 0; i < 16; i++)
				m1[i / 4, i % 4] += factor * m2[i / 4, i % 4];
			return m1;
		}

		#endregion

		#region Methods

		private Vector4 GetRow(int i) { return new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]); }
		private Vector4 GetColumn(int i) { return new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]); }

		private void SetRow(int i, Vector4 v)
		{
			this[i, 0] = v.X1; this[i, 1] = v.X2; this[i, 2] = v.X3; this[i, 3] = v.X4;
		}

		private void SetColumn(int i, Vector4 v)
		{
			this[0, i] = v.X1; this[1, i] = v.X2; this[2, i] = v.X3; this[3, i] = v.X4;
		}

		public bool IsNaN()
		{
			for (int i = 0; i < 16; i++)
				if (double.IsNaN(this[i / 4, i % 4]))
					return true;
			return false;
		}

		/// <summary>
		/// This matrix followed by <paramref name="matrix"/>, in place.
		/// </summary>
		public void Append(MatrixD3 matrix) { this = this * matrix; }

		/// <summary>
		/// <paramref name="matrix"/> followed by this matrix, in place.
		/// </summary>
		public void Prepend(MatrixD3 matrix) { this = matrix * this; }

		public ITransformation<Vector3, double> Append(ITransformation<Vector3, double> transformation)
		{
			return transformation == null ? this : this * transformation.ToMatrixD3();
		}

		public ITransformation<Vector3, double> Prepend(ITransformation<Vector3, double> transformation)
		{
			return transformation == null ? this : transformation.ToMatrixD3() * this;
		}

		public void Rotate(Vector3 axis, double angle) { Append(Rotation(axis, angle)); }
		public void Scale(Vector3 scale) { Append(Scaling(scale)); }
		/// <summary>
		/// Writes straight into the translation row. For an affine matrix this equals
		/// Append(Translation(offset)), but the two differ when the fourth column is not (0, 0, 0,
		/// 1).
		/// </summary>
		public void Translate(Vector3 offset) { M41 += offset.X1; M42 += offset.X2; M43 += offset.X3; }

		/// <summary>
		/// Splits an affine matrix into scale, then rotation, then translation.
		/// </summary>
		public void Decompose(out Quaternion rotation, out Vector3 scale, out Vector3 offset)
		{
			// The translation row is taken as is, because scale and rotation act on the upper 3×3
			// block only.
			offset = Offset;
			Vector3 r1 = new Vector3(M11, M12, M13), r2 = new Vector3(M21, M22, M23), r3 = new Vector3(M31, M32, M33);
			// Row i is the image of axis i, so its length is that axis' scale; Scaling(new
			// Vector3(2, 3, 4)) gives rows of lengths 2, 3 and 4.
			scale = new Vector3(r1.Norm, r2.Norm, r3.Norm);

			// A negative triple product means the block mirrors space; negating the X scale and r1
			// leaves a proper rotation in the rows.
			if (r1.CrossProduct(r2).DotProduct(r3) < 0)
			{
				scale.X1 = -scale.X1;
				r1.Negate();
			}

			// The quaternion formulas below treat the normalized rows as an orthonormal frame.
			r1.Normalize(); r2.Normalize(); r3.Normalize();
			// The trace branch is used when it is positive; otherwise the largest diagonal picks
			// the branch, so s never gets near zero. For the identity, trace 3 gives s = 4, w = 1
			// and x = y = z = 0.
			double trace = r1.X1 + r2.X2 + r3.X3;
			double w, x, y, z;

			// Row-vector convention: row i is the image of axis i, so the column-form rotation matrix is the transpose.
			if (trace > 0)
			{
				double s = System.Math.Sqrt(trace + 1) * 2;
				w = s / 4; x = (r2.X3 - r3.X2) / s; y = (r3.X1 - r1.X3) / s; z = (r1.X2 - r2.X1) / s;
			}
			else if (r1.X1 > r2.X2 && r1.X1 > r3.X3)
			{
				// In this branch s equals 4|x|, so the other components are divided by the largest
				// one.
				double s = System.Math.Sqrt(1 + r1.X1 - r2.X2 - r3.X3) * 2;
				w = (r2.X3 - r3.X2) / s; x = s / 4; y = (r2.X1 + r1.X2) / s; z = (r3.X1 + r1.X3) / s;
			}
			else if (r2.X2 > r3.X3)
			{
				double s = System.Math.Sqrt(1 + r2.X2 - r1.X1 - r3.X3) * 2;
				w = (r3.X1 - r1.X3) / s; x = (r2.X1 + r1.X2) / s; y = s / 4; z = (r3.X2 + r2.X3) / s;
			}
			else
			{
				double s = System.Math.Sqrt(1 + r3.X3 - r1.X1 - r2.X2) * 2;
				w = (r1.X2 - r2.X1) / s; x = (r3.X1 + r1.X3) / s; y = (r3.X2 + r2.X3) / s; z = s / 4;
			}

			rotation = new Quaternion(w, new Bivector3(x, y, z));
		}

		public bool TryTransformPoint(ref Vector3 point)
		{
			double x = point.X1, y = point.X2, z = point.X3;
			// The homogeneous weight from the fourth column is 1 for every affine matrix.
			double w = x * M14 + y * M24 + z * M34 + M44;

			// Returns false and leaves point unchanged when the weight is zero or NaN.
			if (w == 0 || double.IsNaN(w))
				return false;

			point = new Vector3((x * M11 + y * M21 + z * M31 + M41) / w, (x * M12 + y * M22 + z * M32 + M42) / w, (x * M13 + y * M23 + z * M33 + M43) / w);
			return true;
		}

		public bool TryTransformVector(ref Vector3 vector)
		{
			// Vectors ignore the fourth row and column, so nothing is divided and only NaN entries
			// make this fail.
			TransformVector(ref vector);
			return !vector.IsNaN();
		}

		public void TransformPoint(ref Vector3 point)
		{
			if (!TryTransformPoint(ref point))
				point = Vector3.NaN;
		}

		/// <summary>
		/// Transforms a point by the upper 4×3 block only, for matrices known to be affine.
		/// </summary>
		public void TransformPointWithAffineMatrix(ref Vector3 point)
		{
			double x = point.X1, y = point.X2, z = point.X3;
			// Skips the weight, so on a matrix that is not affine the perspective divide is
			// missing.
			point = new Vector3(x * M11 + y * M21 + z * M31 + M41, x * M12 + y * M22 + z * M32 + M42, x * M13 + y * M23 + z * M33 + M43);
		}

		public void TransformVector(ref Vector3 vector)
		{
			double x = vector.X1, y = vector.X2, z = vector.X3;
			vector = new Vector3(x * M11 + y * M21 + z * M31, x * M12 + y * M22 + z * M32, x * M13 + y * M23 + z * M33);
		}

		public Vector3 TransformPoint(Vector3 point) { TransformPoint(ref point); return point; }

		public Vector3 TransformVector(Vector3 vector) { TransformVector(ref vector); return vector; }

		public void TransformLine(ref Vector3 point, ref Vector3 vector)
		{
			if (IsAffine)
			{
				TransformPointWithAffineMatrix(ref point);
				TransformVector(ref vector);
				return;
			}

			// Under a perspective divide directions don't map linearly, so both endpoints are
			// projected and the new vector runs between their images.
			var end = point + vector;
			TransformPoint(ref point);
			TransformPoint(ref end);
			vector = end - point;
		}

		public void TransformPoints(IList<Vector3> points)
		{
			for (int i = 0; i < points.Count; i++)
				points[i] = TransformPoint(points[i]);
		}

		public void AddBytes(List<byte> buffer)
		{
			// Appends 128 bytes: the sixteen values in row-major order, in BitConverter's machine
			// byte order.
			for (int i = 0; i < 16; i++)
				buffer.AddRange(BitConverter.GetBytes(this[i / 4, i % 4]));
		}

		/// <summary>
		/// Writes the 16 values into the start of <paramref name="buffer"/>.
		/// </summary>
		public void AddBytes(byte[] buffer)
		{
			// Value i goes to bytes i·8 to i·8+7, so buffer must hold at least 128 bytes and any
			// bytes past that stay as they were.
			for (int i = 0; i < 16; i++)
				Buffer.BlockCopy(BitConverter.GetBytes(this[i / 4, i % 4]), 0, buffer, i * 8, 8);
		}

		/// <summary>
		/// Returns a boxed copy of the struct.
		/// </summary>
		public object Clone() { return this; }

		public bool Equals(MatrixD3 m)
		{
			// double.Equals treats NaN as equal to NaN, so two NaN matrices are equal here.
			for (int i = 0; i < 16; i++)
				if (!this[i / 4, i % 4].Equals(m[i / 4, i % 4]))
					return false;
			return true;
		}

		public override bool Equals(object o) { return o is MatrixD3 && Equals((MatrixD3)o); }

		/// <summary>
		/// Only Offset, M11, M22 and M33 feed the hash, so matrices that differ only in other
		/// entries share a hash code.
		/// </summary>
		public override int GetHashCode() { return Offset.GetHashCode() ^ (M11.GetHashCode() * 31) ^ (M22.GetHashCode() * 17) ^ M33.GetHashCode(); }

		public override string ToString()
		{
			return string.Format("{0}; {1}; {2}; {3}", R1, R2, R3, R4);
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
				var v = (MatrixD3)item;
				// Writes the sixteen entries row-major; XmlParser reads them back by index in that
				// same order.
				DoublesXml.Write(writer, xmlWriter, v.M11, v.M12, v.M13, v.M14, v.M21, v.M22, v.M23, v.M24, v.M31, v.M32, v.M33, v.M34, v.M41, v.M42, v.M43, v.M44);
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
				return new MatrixD3(d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7], d[8], d[9], d[10], d[11], d[12], d[13], d[14], d[15]);
			}
		}
	}
}
