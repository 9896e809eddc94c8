/*
 * Sets up the 3D colored-stroke viewer. It uses a seven-element vertex layout, the line shader
 * file, and one of two dash techniques chosen by multiple-render-target mode. For each draw,
 * SetData passes the control's depth texture and a perspective flag to the shader, then disposes
 * the handles it created. CreateEffect wraps each geometry view in a ColorStrokeEffect.
 */
using System;
using System.Text;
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
using ChannelBind = LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind;
using LorsaRa.Modelling.Svg;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
	public class ColorStrokeViewer : Scene.Viewers.ColorStrokeViewer<LorsaRa.Math.LinearAlgebra.Vector3>
	{
		/// <summary>
		/// Elements in order: two positions, three unnamed float texture coordinates bound per
		/// vertex, and two "PolygonNormals" normals bound to ChildrenChannel rather than to
		/// vertices.
		/// </summary>
		static readonly C.VertexDeclaration _vertexDeclaration = new C.VertexDeclaration(
			Helper.PositionsElement, 
			Helper.PositionsElement, 
			new C.VertexElement<float, float>(string.Empty, C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes), 
			new C.VertexElement<float, float>(string.Empty, C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes), 
			new C.VertexElement<float, float>(string.Empty, C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes), 
			new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector3, SharpDX.Vector3>("PolygonNormals", C.ElementUsage.Normal, ChannelBind.Children, Helper.GetBytes), 
			new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector3, SharpDX.Vector3>("PolygonNormals", C.ElementUsage.Normal, ChannelBind.Children, Helper.GetBytes));

		#region Constructor
		public ColorStrokeViewer()
		{
			EffectFileName = "ColorLine_NoLighting.fx";
		}
		#endregion

		public override C.VertexDeclaration VertexDeclaration
		{
			get
			{
				return _vertexDeclaration;
			}
		}

		/// <summary>
		/// Runs after the base SetData so these two parameters are added on top of whatever the
		/// base sets.
		/// </summary>
		public override void SetData(SharpDX.Direct3D9.Effect effect, Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3> sceneViewer)
		{
			base.SetData(effect, sceneViewer);
			// The handles are created on each call and disposed once the values are set.
			var isPerspective = new EffectHandle("g_IsPerspective");
			var depthTexture = new EffectHandle("g_DepthTexture");

			effect.SetTexture(depthTexture, sceneViewer.SharpDXControl.DepthTexture);
			// A perspective projection matrix has M44 = 0 and an orthographic one has M44 = 1. A
			// perspective camera therefore sends 1 and an orthographic camera sends 0.
			effect.SetValue(isPerspective, (sceneViewer.SharpDXProjection.M44 == 0.0f) ? 1 : 0);

			depthTexture.Dispose();
			isPerspective.Dispose();
		}
		/// <summary>
		/// The old technique handle is disposed before being replaced, as in the mesh viewer.
		/// </summary>
		protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
		{
			if (effect.Technique != null)
			{
				if (!effect.Technique.IsDisposed) effect.Technique.Dispose();
			}

			// This is the same mode in which ColorMeshViewer binds the depth surface to render
			// target 1. In that mode the "SmoothInvisibility" technique is chosen; otherwise the
			// "SimpleVisibility" one is used.
			if (sharpDXControl.UseMultipleRenderTargets)
			{
				effect.Technique = new EffectHandle("ColorLineSmoothInvisibilityDash_NoLighting");
			}
			else
			{
				effect.Technique = new EffectHandle("ColorLineSimpleVisibilityDash_NoLighting");
			}
		}

		protected override E CreateEffect(G view)
		{
			return new ColorStrokeEffect(this, view);
		}
	}
}
