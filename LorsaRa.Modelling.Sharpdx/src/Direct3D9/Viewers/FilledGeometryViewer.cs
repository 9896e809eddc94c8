/*
 * Draws filled surfaces with a flat per-mesh colour and no lighting. Each instance serves either
 * opaque or transparent fills, as chosen by UseWithTransparency. IsCompatible routes each surface
 * to the instance whose flag matches whether its fill opacity is below one. SetData turns on alpha
 * blending and turns off depth writes for the transparent case, and UnsetData switches them back.
 * UpdateParametersBlock feeds each mesh's world matrix and colour into the effect.
 */
using System;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;


public abstract class FilledGeometryViewer<V> : GeometryViewer<V>  where V : struct, IVector<V,Double> {
	public FilledGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration) :
		base(vertexDeclaration, effectPath, sortOrder, useWithTransparency) {
	}

	public FilledGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, params IVertexElement[] elements) :
		base(effectPath, sortOrder, useWithTransparency, elements) {
	}

	/// <summary>
	/// Only a ColorBrush material is handled; any other brush returns before the world and colour
	/// parameters are touched. The colour's alpha is replaced by the brush Opacity, so a red brush
	/// at opacity 0.25 is sent with A = 0.25.
	/// </summary>
	public override void UpdateParametersBlock(Mesh<V> mesh, Effect effect) {
		var colorAbrush = mesh.Material.Brush() as ColorBrush;
		if(colorAbrush == null)
			return;
		var color4  = colorAbrush.Color.ToSharpDXColor();
		color4.A = (Single)colorAbrush.Opacity;
		effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
		effect.SetValue(Helper.ColorHandle, color4);
	}

	public override void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, Int32 pass) {
		base.SetData(device, effect, sceneViewer, pass);

		// View and projection come from the scene viewer and are set here for the whole pass,
		// while world and colour are set per mesh in UpdateParametersBlock.
		effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
		effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);

		// Colour is blended as source * alpha + destination * (1 - alpha), and the alpha-channel
		// factors are set to Zero. Depth writes are switched off so a transparent surface does not
		// hide others drawn after it, while the depth test set by the base still applies.
		if(UseWithTransparency) {
			device.SetRenderState(RenderState.AlphaBlendEnable, true);
			device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
			device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
			device.SetRenderState(RenderState.BlendOperationAlpha, BlendOperation.Add);
			device.SetRenderState(RenderState.SourceBlendAlpha, Blend.Zero);
			device.SetRenderState(RenderState.DestinationBlendAlpha, Blend.Zero);
			device.SetRenderState(RenderState.ZWriteEnable, false);
		}
	}

	public override void UnsetData(Device device, Effect effect, SceneViewer<V> sceneViewer) {
		base.UnsetData(device, effect, sceneViewer);
		// Restores blending off and depth writes on; the blend factors and operations stay as
		// SetData left them, which has no effect while blending is disabled.
		if(UseWithTransparency) {
			device.SetRenderState(RenderState.AlphaBlendEnable, false);
			device.SetRenderState(RenderState.ZWriteEnable, true);
		}
	}

	/// <summary>
	/// An opaque viewer on a control with multiple render targets uses the technique that also
	/// writes depth, while a transparent viewer always gets the colour-only technique.
	/// </summary>
	protected override String GetTechniqueName(SharpDXControl sharpDXControl) {
		if(sharpDXControl.UseMultipleRenderTargets && !UseWithTransparency)
			return "ColorDepth_NoLighting";
		return "Color_NoLighting";
	}

	/// <summary>
	/// Geometry and material come from either a property-backed node view or a plain geometry node
	/// view, and mesh parameters are derived from the material, or are null when it is. Any other
	/// view yields all nulls, which makes the base Create and Update stop early.
	/// </summary>
	protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry geometry, out IMaterial<V> material, out IMeshParameters<V> meshParameters) {
		if(view is GeometryPropertyNodeView<V> geometryPropertyNodeView) {
			material = geometryPropertyNodeView.ActualMaterial;
			meshParameters = material?.MeshParameters();
			geometry = geometryPropertyNodeView.GeometryMesh;
		}
		else if(view is GeometryNodeView<Mesh<V>,V> geometryNodeView) {
			geometry = geometryNodeView.Geometry;
			material = geometryNodeView.ActualMaterial;
			meshParameters = material?.MeshParameters();
		} else {
			geometry = null;
			meshParameters = null;
			material = null;
		}
	}

	/// <summary>
	/// A surface is accepted only when the base check passes, it is a valid surface, any border
	/// mode is interior, and its material is a filled SurfaceMaterial; every other case falls
	/// through to false. The last test matches transparency to this viewer: fill opacity 0.6 gives
	/// true, so only a transparent viewer accepts it, while 1.0 gives false, so only an opaque one
	/// does.
	/// </summary>
	protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material) {
		if(base.IsCompatible(geometry, material)) {
			if(geometry is ISurface<V> surface) {
				if(!surface.IsValidSurface)
					return false;
				if(geometry is IGeometryWithBorderMode geometryWithBorderMode && !geometryWithBorderMode.Mode.IsInterior())
					return false;
				if(material is SurfaceMaterial<V> surfaceMaterial) {
					if(!surfaceMaterial.Mode.IsFilled())
						return false;
					return surfaceMaterial.Fill.Opacity < 1.0 == UseWithTransparency;
				}
			}
		}
		return false;
	}
}
