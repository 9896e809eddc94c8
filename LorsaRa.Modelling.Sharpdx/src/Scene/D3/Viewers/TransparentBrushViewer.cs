/*
 * Gives the generic transparent brush viewer its 3D setup: a positions-only vertex layout, the
 * Color_NoLighting.fx shader file, and a ColorBrushEffect for each view. Color and alpha blending
 * come from the base class. ColorBrushEffect receives the fill color there, which is why no
 * per-vertex color element is declared.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

using D3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;
using C = LorsaRa.Modelling.Scene.Viewers;
using E = LorsaRa.Modelling.Sharpdx.Views.Effect<LorsaRa.Math.LinearAlgebra.Vector3>;
using A = LorsaRa.Modelling.Scene.Materials;
using S = LorsaRa.Modelling.Materials;
using B = LorsaRa.Modelling.Materials.Brush;
using G = LorsaRa.Modelling.Scene.Views.IGeometryView<LorsaRa.Math.LinearAlgebra.Vector3>;
using M = LorsaRa.Modelling.Sharpdx.Views.Mesh<LorsaRa.Math.LinearAlgebra.Vector3>;
using T = LorsaRa.Modelling.Sharpdx.Views.Texture<LorsaRa.Math.LinearAlgebra.Vector3>;
using SV = LorsaRa.Modelling.Sharpdx.Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3>;
using GS = LorsaRa.Modelling.Scene.GeometrySource<LorsaRa.Math.LinearAlgebra.Vector3>;
using System.Windows.Media.Media3D;
using LorsaRa.Modelling.Svg;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
	public class TransparentBrushViewer : Scene.Viewers.TransparentBrushViewer<LorsaRa.Math.LinearAlgebra.Vector3>
	{
		/// <summary>
		/// Positions only; the fill color is a per-effect value, not a vertex attribute.
		/// </summary>
		static readonly C.VertexDeclaration _vertexDeclaration = new C.VertexDeclaration(
			Helper.PositionsElement
			);

		public TransparentBrushViewer()
		{
			EffectFileName = "Color_NoLighting.fx";
		}


		public override C.VertexDeclaration VertexDeclaration
		{
			get
			{
				return _vertexDeclaration;
			}
		}


		/// <summary>
		/// The base Update casts the effect back to ColorBrushEffect&lt;V&gt; and rejects any other
		/// type.
		/// </summary>
		protected override E CreateEffect(G view)
		{
			return new ColorBrushEffect(this, view);
		}
	}
}
