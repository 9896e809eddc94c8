/*
 * Byte-backed kind of line: unbounded line, ray, or segment.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public enum LineTypes : byte
	{
		Line = 0,
		Ray = 1,
		Segment = 2
	}
}
