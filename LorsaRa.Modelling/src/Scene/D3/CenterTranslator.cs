/*
 * Variant of the alignment tool that moves the selection's centre onto the target's centre and
 * then lifts it off the plane by its half size.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
	public class CenterTranslator : AlignTranslator
	{
		public CenterTranslator()
		{
			DefaultMessage = ResourceValue<String>.GetValue("CenterTranslatorDefaultMessage");
		}

		public override String Name { get { return ResourceValue<String>.GetValue("CenterTranslator"); } }

		protected override ITransformation<Vector3, Double> CreateTransformation(Vector3 selectionPosition, Double selectionHalfSize, Vector3 planePosition, Plane plane)
		{
			// For example, centre (4,1,3), target (0,0,0), normal E3 and half size 2 give a
			// translation of (-4,-1,-3) plus (0,0,2), which is (-4,-1,-1).
			return MatrixD3.Translation(planePosition - selectionPosition) * MatrixD3.Translation(plane.Normal * selectionHalfSize);
		}
	}
}
