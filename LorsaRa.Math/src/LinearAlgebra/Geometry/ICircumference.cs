/*
 * Circumference value plus a flag saying whether the shape has one.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface ICircumference
	{
		bool HasCircumference { get; }

		double Circumference { get; }
	}
}
