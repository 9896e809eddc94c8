/*
 * Draws geometry of any vector type V with the texture held by its material's TextureBrush,
 * recording the world matrix and that texture into the parameter block. The effect reports
 * transparent regardless of the texture's content.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Materials;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX.Direct3D9;
  
namespace LorsaRa.Modelling.Sharpdx.Scene
{
    public class TextSpriteEffect<V> : Effect<V>
        where V : struct, IVector<V, double>
    {
        EffectHandle _transformationHandle;
        EffectHandle _textureHandle;

        public TextSpriteEffect(IBrushViewer<V> viewer, IGeometryView<V> geometryView)
            : base(viewer, geometryView)
        {
            _transformationHandle = new EffectHandle("g_World");
            _textureHandle = new EffectHandle("g_Texture");
        }

        public override bool IsTransparent
        {
            get { return true; }
        }

        public override void Dispose()
        {
            base.Dispose();
            _transformationHandle.Dispose();
            _transformationHandle = null;
            _textureHandle.Dispose();
            _textureHandle = null;
        }

        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<V> sceneViewer)
        {
            Device device = sceneViewer.SharpDXControl.Device;
            // The brush must be a TextureBrush; otherwise the as-cast gives null and reading
            // Texture fails. The texture is looked up again on every rebuild, so the block records
            // whatever the brush holds at that time.
            Texture t = ((Modelling.Scene.Materials.Helper.Brush(GeometryView.Material) as TextureBrush)).Texture;
            effect.SetValue(_transformationHandle, GeometryView.Transformation);
            effect.SetTexture(_textureHandle, t);
        }
    }
}
