/*
 * Sets up the 3D colored-mesh viewer: a vertex layout of positions plus colors, a shader file, and
 * a technique chosen by whether the control uses multiple render targets. SetData and UnsetData
 * bracket drawing. When multiple render targets are on, SetData binds the control's depth surface
 * to render target slot 1 and UnsetData unbinds it afterwards. The technique is therefore picked
 * to match that mode. CreateEffect wraps each geometry view in a ColorMeshEffect.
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
	public class ColorMeshViewer : Scene.Viewers.ColorMeshViewer<LorsaRa.Math.LinearAlgebra.Vector3>
	{
		/// <summary>
		/// One instance is shared by all viewers of this type and handed out by VertexDeclaration.
		/// </summary>
		static readonly C.VertexDeclaration _vertexDeclaration = new C.VertexDeclaration(
			Helper.PositionsElement, 
			Helper.ColorsElement
			);

		public ColorMeshViewer()
		{
			EffectFileName = "ColorMesh_NoLighting.fx";
		}

		/// <summary>
		/// A fixed rank compared with the other viewers' SortOrder values; the transparent brush
		/// viewer uses 99.
		/// </summary>
		public override int SortOrder
		{
			get
			{
				return 10;
			}
		}



		public override C.VertexDeclaration VertexDeclaration
		{
			get
			{
				return _vertexDeclaration;
			}
		}

		public override void SetData(SharpDX.Direct3D9.Effect effect, Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3> sceneViewer)
		{
			base.SetData(effect, sceneViewer);

			var device = sceneViewer.SharpDXControl.Device;
			// Slot 1 is bound only in multiple-render-target mode, where SetupSharpDXEffect picks
			// the "ColorDepth" technique.
			if(sceneViewer.SharpDXControl.UseMultipleRenderTargets)
			{
				device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
			}
		}
		public override void UnsetData(SharpDX.Direct3D9.Effect effect, Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3> sceneViewer)
		{
			base.UnsetData(effect, sceneViewer);

			var device = sceneViewer.SharpDXControl.Device;
			// Unbinds slot 1 so the depth surface does not stay attached for the viewers that draw
			// next.
			if(sceneViewer.SharpDXControl.UseMultipleRenderTargets)
			{
				device.SetRenderTarget(1, null);
			}
		}
		/// <summary>
		/// Any earlier technique handle is disposed before a new one is assigned, so calling setup
		/// again does not pile up live handles.
		/// </summary>
		protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
		{
			if (effect.Technique != null)
			{
				if (!effect.Technique.IsDisposed)
					effect.Technique.Dispose();
			}
			// The technique name must exist in ColorMesh_NoLighting.fx.
			if (sharpDXControl.UseMultipleRenderTargets)
			{
				effect.Technique = new EffectHandle("ColorDepth_NoLighting");
			}
			else
			{
				effect.Technique = new EffectHandle("Color_NoLighting");
			}
		}
		protected override E CreateEffect(G view)
		{
			return new ColorMeshEffect(this, view);
		}
	}
}
