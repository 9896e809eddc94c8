/*
 * Handles semi-transparent solid fills. IsCompatible accepts only filled surface materials whose
 * ColorBrush has an opacity below 1. Update copies that brush color into the ColorBrushEffect,
 * using the opacity as its alpha. While these views draw, SetData turns on source-alpha blending
 * and turns off depth writes. UnsetData turns depth writes back on and blending off. SortOrder
 * returns 99, compared with 10 for the color mesh viewer.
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
using G = LorsaRa.Modelling.Scene.Views.ISceneNodeView<LorsaRa.Math.LinearAlgebra.Vector3>;
using M = LorsaRa.Modelling.Sharpdx.Views.Mesh<LorsaRa.Math.LinearAlgebra.Vector3>;
using T = LorsaRa.Modelling.Sharpdx.Views.Texture<LorsaRa.Math.LinearAlgebra.Vector3>;
using SV = LorsaRa.Modelling.Sharpdx.Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3>;
using GS = LorsaRa.Modelling.Scene.GeometrySource<LorsaRa.Math.LinearAlgebra.Vector3>;
using System.Windows.Media.Media3D;
using LorsaRa.Modelling.Svg;
using LorsaRa.Modelling.Materials;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
	public abstract class TransparentBrushViewer<V> : BrushViewer<V>
		where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
	{
		/// <summary>
		/// A fixed rank, higher than ColorMeshViewer's 10.
		/// </summary>
		public override int SortOrder
		{
			get
			{
				return 99;
			}
		}

		/// <summary>
		/// The view must pass the base check, have a SurfaceMaterial in a filled mode, and have a
		/// ColorBrush fill. Other brushes and non-surface materials are refused.
		/// </summary>
		public override bool IsCompatible(Modelling.Scene.Views.IGeometryView<V> geometryView)
		{
			if (base.IsCompatible(geometryView))
			{
				var surfaceMaterial = geometryView.Material as Modelling.Scene.Materials.SurfaceMaterial<V>;
				if (surfaceMaterial == null || !surfaceMaterial.Mode.IsFilled()) return false;

				if (surfaceMaterial.Fill is LorsaRa.Modelling.Materials.ColorBrush)
				{
					// For example, opacity 0.5 is accepted and 1.0 is refused, so opaque color
					// fills go to other viewers.
					return (surfaceMaterial.Fill as LorsaRa.Modelling.Materials.ColorBrush).Opacity < 1.0;
				}
			}

			return false;
		}
		public override bool Update(Modelling.Scene.Views.IGeometryView<V> view, Modelling.Scene.Materials.IMaterial<V> material, Views.Effect<V> brushView)
		{
			#region Validation
			// Any effect that is not a ColorBrushEffect<V> is refused.
			var triangleView = brushView as ColorBrushEffect<V>;
			if (triangleView == null) return false;

			// A brush of any other kind becomes null and is refused on the next line.
			Brush brush = A.Helper.Brush(material) as LorsaRa.Modelling.Materials.ColorBrush;
			if (brush == null) return false;
			var fillColor = Helper.ToSharpDXColor((brush as LorsaRa.Modelling.Materials.ColorBrush).Color);
			// Opaque brushes are refused, matching the rule in IsCompatible.
			if (brush.Opacity >= 1.0) return false;
			#endregion

			// The converted color's alpha is overwritten. For example, a brush at opacity 0.4
			// gives an alpha of 0.4.
			fillColor.Alpha = (float)brush.Opacity;
			triangleView.Color = fillColor;
			triangleView.NeedsUpdateParametersBlock = true;
			return true;
		}

		public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
		{
			base.SetData(effect, sceneViewer);

			var device = sceneViewer.SharpDXControl.Device;
			// Depth writes are off, so a transparent surface does not block what is drawn after
			// it; the depth test itself is not changed here.
			device.SetRenderState(SharpDX.Direct3D9.RenderState.ZWriteEnable, false);
			device.SetRenderState(SharpDX.Direct3D9.RenderState.AlphaBlendEnable, true);
			device.SetRenderState(SharpDX.Direct3D9.RenderState.BlendOperation, BlendOperation.Add);
			// The output is source × alpha + destination × (1 − alpha). At alpha 0.4 that is 40%
			// surface and 60% of what is already drawn.
			device.SetRenderState(SharpDX.Direct3D9.RenderState.SourceBlend, SharpDX.Direct3D9.Blend.SourceAlpha);
			device.SetRenderState(SharpDX.Direct3D9.RenderState.DestinationBlend, SharpDX.Direct3D9.Blend.InverseSourceAlpha);

			var view = new EffectHandle("g_View");
			var projection = new EffectHandle("g_Projection");
			effect.SetValue(view, sceneViewer.SharpDXView);
			effect.SetValue(projection, sceneViewer.SharpDXProjection);
			view.Dispose();
			projection.Dispose();
		}

		public override void UnsetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
		{
			base.UnsetData(effect, sceneViewer);

			var device = sceneViewer.SharpDXControl.Device;
			// Restores depth writes and turns blending off for the viewers that draw next. The
			// source and destination blend factors are left as SetData set them.
			device.SetRenderState(SharpDX.Direct3D9.RenderState.ZWriteEnable, true);
			device.SetRenderState(SharpDX.Direct3D9.RenderState.BlendOperation, BlendOperation.Add);
			device.SetRenderState(SharpDX.Direct3D9.RenderState.AlphaBlendEnable, false);
		}
	}
}
