/*
 * Draws points as sprites in the color of the mesh's brush, recording the world matrix and that
 * color into the parameter block. The color is read from the material each time the block is
 * rebuilt rather than stored on the effect. The effect always reports transparent.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    using LorsaRa.Common.Colors;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Materials;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Views;
    using SharpDX.Direct3D9;
   

    /// <summary>
    /// Noktaları fırça rengiyle sprite olarak çizer
    /// </summary>
    public class PointSpriteEffect : Effect<Vector3>
    {
        EffectHandle _worldHandle; 
        EffectHandle _colorHandle;

        public PointSpriteEffect(IBrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView)
            : base(viewer, geometryView)
        {
            _worldHandle = new EffectHandle("g_World");
            _colorHandle = new EffectHandle("g_Color");
        }

        public override bool IsTransparent
        {
            get { return true; }
        }

        public override void Dispose()
        {
            base.Dispose();
            _worldHandle.Dispose();
            _worldHandle = null;
            _colorHandle.Dispose();
            _colorHandle = null;          
        }

        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            // The material's brush must be a ColorBrush; for any other brush the as-cast gives
            // null and reading Color fails. The IColor is converted to a SharpDX color before it
            // is set.
            IColor color = ((Modelling.Scene.Materials.Helper.Brush(GeometryView.Material) as ColorBrush)).Color;
            effect.SetValue(_worldHandle, GeometryView.Transformation);
           effect.SetValue(_colorHandle, Helper.ToSharpDXColor(color));
        }
    }
}
