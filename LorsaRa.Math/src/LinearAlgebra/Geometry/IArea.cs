/*
 * Area value plus a flag saying whether the shape has one.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface IArea
	{
		bool HasArea { get; }

		double Area { get; }
	}
}
