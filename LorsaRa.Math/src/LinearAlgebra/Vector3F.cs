/*
 * Holds three floats with a length and a dot product; Norm sums the squares through DotProduct in
 * float, takes the root in double and casts back.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 3D vector of single precision.
	/// </summary>
	[Serializable]
	public struct Vector3F
	{
		public Vector3F(float x1, float x2, float x3)
		{
			X1 = x1;
			X2 = x2;
			X3 = x3;
		}

		public float X1 { get; set; }
		public float X2 { get; set; }
		public float X3 { get; set; }

		public float Norm { get { return (float)System.Math.Sqrt(DotProduct(this)); } }

		public float DotProduct(Vector3F v) { return X1 * v.X1 + X2 * v.X2 + X3 * v.X3; }

		public override string ToString() { return string.Format("{0}; {1}; {2}", X1, X2, X3); }
	}
}
