/*
 * Distance between two points, plus a FastDistance variant with the same signature.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	public interface IMetricSpace<T, D>
	{
		D Distance(T p1, T p2);
		D FastDistance(T p1, T p2);
	}
}
