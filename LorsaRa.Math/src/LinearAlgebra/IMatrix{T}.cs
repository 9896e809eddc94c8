/*
 * Matrix contract with shape checks, an element indexer and void Product, Invert and Transpose;
 * Determinant and Trace are double whatever T is.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// Interface for any matrix.
	/// </summary>
	public interface IMatrix<T> : ICloneable
	{
		bool IsIdentity { get; }
		bool IsSquare { get; }
		bool IsZero { get; }

		int Rows { get; }
		int Columns { get; }
		double Determinant { get; }
		double Trace { get; }

		T this[int row, int column] { get; set; }

		void Product(T value);
		void Invert();
		void Transpose();
	}
}
