/*
 * Sets up the 3D color brush viewer, whose vertices carry only positions and whose effect file is
 * Color_NoLighting.fx, choosing the technique per control.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using FX = SharpDX.Direct3D9.Effect;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class ColorBrushViewer : LorsaRa.Modelling.Sharpdx.Scene.Viewers.ColorBrushViewer<Vector3>
    {
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            Helper.PositionsElement
            );

        public ColorBrushViewer()
        {
            EffectFileName = "Color_NoLighting.fx";
        }

        public override LorsaRa.Modelling.Scene.Viewers.VertexDeclaration VertexDeclaration
        {
            get
            {
                return _vertexDeclaration;
            }
        }

        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            // Releases the previously chosen technique handle before replacing it, so repeated
            // setup does not keep old handles alive.
            if (effect.Technique != null && !effect.Technique.IsDisposed)
            {
                effect.Technique.Dispose();
            }

            // With multiple render targets enabled, ColorDepth_NoLighting is selected; otherwise
            // Color_NoLighting is used.
            if (sharpDXControl.UseMultipleRenderTargets)
            {
                effect.Technique = new SharpDX.Direct3D9.EffectHandle("ColorDepth_NoLighting");
                return;
            };

            effect.Technique = new SharpDX.Direct3D9.EffectHandle("Color_NoLighting");
        }

        /// <summary>
        /// Each view gets its own ColorBrushEffect bound to this viewer.
        /// </summary>
        protected override LorsaRa.Modelling.Sharpdx.Views.Effect<Vector3> CreateEffect(IGeometryView<Vector3> view)
        {
            return new ColorBrushEffect(this, view);
        }
    }
}
