/*
 * Byte-backed selector for a geometry's whole extent, border only, or interior only.
 */
using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public enum GeometryWithBorderModes : byte
	{
		All = 0,
		Border = 1,
		Interior = 2
	}
}
