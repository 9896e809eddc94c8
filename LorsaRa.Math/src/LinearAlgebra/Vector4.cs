/*
 * Holds four doubles with an exact comparison that treats NaN as equal to NaN, a hash and a text
 * form; X123 drops X4.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 4D vector, used for the rows and columns of <see cref="MatrixD3"/>.
	/// </summary>
	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public Vector4(double x1, double x2, double x3, double x4)
		{
			X1 = x1;
			X2 = x2;
			X3 = x3;
			X4 = x4;
		}

		public Vector4(Vector3 vector, double x4) : this(vector.X1, vector.X2, vector.X3, x4)
		{ }

		public double X1 { get; set; }
		public double X2 { get; set; }
		public double X3 { get; set; }
		public double X4 { get; set; }

		public Vector3 X123 { get { return new Vector3(X1, X2, X3); } }

		public bool Equals(Vector4 v) { return X1.Equals(v.X1) && X2.Equals(v.X2) && X3.Equals(v.X3) && X4.Equals(v.X4); }

		public override bool Equals(object o) { return o is Vector4 && Equals((Vector4)o); }

		/// <summary>
		/// Reuses Vector3's hash of the first three components and XORs in X4's hash multiplied by
		/// 7.
		/// </summary>
		public override int GetHashCode() { return X123.GetHashCode() ^ (X4.GetHashCode() * 7); }

		public override string ToString() { return string.Format("{0}; {1}; {2}; {3}", X1, X2, X3, X4); }
	}
}
