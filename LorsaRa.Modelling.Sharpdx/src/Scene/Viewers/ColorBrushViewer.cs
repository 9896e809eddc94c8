/*
 * Shared logic for viewers that draw filled surfaces in a single opaque colour. A view is accepted
 * only if its material is a filled SurfaceMaterial whose fill is a ColorBrush with opacity of at
 * least 1. Update copies that colour into a ColorBrushEffect. SetData and UnsetData must be called
 * in pairs around drawing: they load the view and projection matrices and, when multiple render
 * targets are on, bind and then unbind the depth surface as render target 1.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class ColorBrushViewer<V> : BrushViewer<V>
        where V : struct, IVector<V, double>
    {
        public override int SortOrder
        {
            get { return 0; }
        }

        public override bool IsCompatible(Modelling.Scene.Views.IGeometryView<V> geometryView)
        {
            if (base.IsCompatible(geometryView))
            {
                var surfaceMaterial = geometryView.Material as SurfaceMaterial<V>;
                if (surfaceMaterial == null ||
                    !Modelling.Materials.Helper.IsFilled(surfaceMaterial.Mode))
                    return false;
                // A fill that is not a ColorBrush falls through to the final false.
                if (surfaceMaterial.Fill is Modelling.Materials.ColorBrush)
                    return (surfaceMaterial.Fill as Modelling.Materials.ColorBrush).Opacity >= 1;
            }
            return false;
        }

        public override bool Update(IGeometryView<V> view, Modelling.Scene.Materials.IMaterial<V> material, Modelling.Sharpdx.Views.Effect<V> brushView)
        {
            var sdxbrushView = brushView as ColorBrushEffect<V>;
            if (sdxbrushView == null) return false;
            var bcolor = Modelling.Scene.Materials.Helper.Brush(material) as Modelling.Materials.ColorBrush;
            if (bcolor == null) return false;
            var sharpColor = Helper.ToSharpDXColor(bcolor.Color);
            // Semi-transparent colours are rejected, so nothing is written and the effect keeps
            // its previous colour.
            if (bcolor.Opacity < 1) return false;
            sdxbrushView.Color = sharpColor;
            sdxbrushView.NeedsUpdateParametersBlock = true;
            return true;
        }

        public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
        {
            base.SetData(effect, sceneViewer);
            // Temporary handles are made by name on every call and disposed straight after the
            // values are set.
            var sviewHandle = new SharpDX.Direct3D9.EffectHandle("g_View");
            var sprojHandle = new SharpDX.Direct3D9.EffectHandle("g_Projection");
            effect.SetValue(sviewHandle, sceneViewer.SharpDXView);
            effect.SetValue(sprojHandle, sceneViewer.SharpDXProjection);
            sviewHandle.Dispose();
            sprojHandle.Dispose();
            var device = sceneViewer.SharpDXControl.Device;
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
            }
        }

        public override void UnsetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);
            var device = sceneViewer.SharpDXControl.Device;
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                // Clearing target 1 undoes the binding made in SetData, so later passes draw only
                // to the main target.
                device.SetRenderTarget(1, null);
            }
	    }

    }
}
