/*
 * Byte-backed choice of arc closure: by center, by ends, or open.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public enum ArcModes : byte
	{
		ClosedByCenter = 0,
		ClosedByEnds = 1,
		Open = 2
	}
}
