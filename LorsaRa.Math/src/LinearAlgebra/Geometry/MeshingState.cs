/*
 * Int-backed meshing progress stages, with None as zero.
 */
using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public enum MeshingState : int
	{
		None = 0,
		//For meshes
		CreatingPoints = 1,
		MeshingPolygon = 2,
		MeshingPolylineHorizontal = 3,
		MeshingPolylineVertical = 4,
	}
}
