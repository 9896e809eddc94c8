/*
 * Byte-backed choice between meshing by a fixed step or by a fixed count.
 */
using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public enum MeshingMethod : byte
	{
		FixedStep = 0,
		FixedCount = 1
	}
}
