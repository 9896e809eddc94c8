/*
 * Renders two-dimensional meshes that are filled with a plain opaque colour. Only vertex positions
 * are declared. The effect file named in the constructor is loaded by the base viewer, which then
 * calls SetupSharpDXEffect to pick the technique.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class ColorBrushViewer : Sharpdx.Scene.Viewers.ColorBrushViewer<Vector2>
    {
        /// <summary>
        /// Shared by every instance; a mesh is accepted only if its declaration is compatible with
        /// this single position element.
        /// </summary>
        private static readonly Modelling.Scene.Viewers.VertexDeclaration _vertexDeclaration =
            new Modelling.Scene.Viewers.VertexDeclaration(new Modelling.Scene.Viewers.IVertexElement[] { Helper.PositionsElement });

        public ColorBrushViewer()
        {
            EffectFileName = "Color_NoLighting.fx";
        }

        public override Modelling.Scene.Viewers.VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }

        /// <summary>
        /// Any technique handle already on the effect is disposed before it is replaced. When
        /// multiple render targets are on, the depth-writing technique is used, matching the second
        /// render target that the base colour viewer binds in SetData.
        /// </summary>
        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            if (effect.Technique != null && !effect.Technique.IsDisposed)
                effect.Technique.Dispose();
            if (sharpDXControl.UseMultipleRenderTargets)
                effect.Technique = new SharpDX.Direct3D9.EffectHandle("ColorDepth_NoLighting");
            else
                effect.Technique = new SharpDX.Direct3D9.EffectHandle("Color_NoLighting");
        }

        protected override Effect<Vector2> CreateEffect(IGeometryView<Vector2> view)
        {
            return new ColorBrushEffect(this, view);
        }
    }
}
