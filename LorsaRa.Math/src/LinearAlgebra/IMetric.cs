/*
 * Metric with identity and orthogonality flags, indexed by one or by two integers.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	public interface IMetric<T>
	{
		bool IsIdentity { get; }

		bool IsOrthogonal { get; }

		T this[int i] { get; }

		T this[int i, int j] { get; }
	}
}
