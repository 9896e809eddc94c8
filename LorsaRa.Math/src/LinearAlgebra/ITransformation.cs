/*
 * Transformation of V vectors with an inverse, composition through Append or Prepend, and separate
 * point and vector mapping in returning, ref, try and batch forms; AddBytes writes it into a byte
 * buffer.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	public interface ITransformation<V, T> : ICloneable where V : struct, IVector<V, T>
	{
		bool IsIdentity { get; }
		ITransformation<V, T> Inverse { get; }

		ITransformation<V, T> Append(ITransformation<V, T> transformation);
		ITransformation<V, T> Prepend(ITransformation<V, T> transformation);

		bool TryTransformVector(ref V vector);
		bool TryTransformPoint(ref V point);

		V TransformVector(V vector);
		V TransformPoint(V point);

		void TransformPoint(ref V point);

		void TransformVector(ref V vector);

		void TransformLine(ref V point, ref V vector);

		void AddBytes(List<byte> buffer);

		void TransformPoints(IList<V> points);
	}
}
