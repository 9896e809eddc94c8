/*
 * Two-level vector contract. IVector<T> covers size, norms, component extremes, in-place scalar
 * operations and byte output. IVector<V, T> adds operations between two vectors of the same struct
 * type V, such as dot product, distance and in-place sums. The self-referencing V constraint lets
 * implementations take and return their own struct type without boxing.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;
namespace LorsaRa.Math.LinearAlgebra
{
	public interface IVector<T> : IIndexerWritable<int, T>, ICloneable
	{
		int Dimension { get; }

		bool IsZero { get; }

		T Norm { get; }

		T NormSquared { get; }

		int AbsMaxComponentIndex { get; }

		int AbsMinComponentIndex { get; }

		T AbsMaxComponent { get; }

		T AbsMinComponent { get; }

		IEnumerable<T> Values { get; }

		void Negate();

		void Normalize();

		void Invert();

		void Abs();

		T SumComponent();

		void Set(T value);

		void Plus(T value);

		void Minus(T value);

		bool IsNaN();

		//Serialization support
		byte[] GetBytes();

		void GetBytes(byte[] buffer, int offset);
		void AddBytes(List<byte> buffer);
	}

	public interface IVector<V, T> : IVector<T>, IIndexerWritable<int, T>, IEquatable<V>, IComparable<V>, ICloneable
		where V : struct, IVector<T>
	{
		V Normalized { get; }

		T DotProduct(V vector);

		T Distance(V vector);

		T DistanceSquared(V vector);

		void Plus(V vector);

		void Minus(V vector);

		void Product(T value);

		void DivideBy(T value);

		bool IsAxisAligned(T tolerance);
	}
}
