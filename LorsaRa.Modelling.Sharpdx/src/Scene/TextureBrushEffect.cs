/*
 * Wraps a textured brush for one geometry view and reports itself as always transparent. Handles
 * to the shader's g_World, g_ViewProjection and g_Texture parameters are created once in the
 * constructor and released in Dispose. DoUpdateParametersBlock sends the current Texture, the
 * view's transformation and the scene viewer's view-projection matrix to the effect through those
 * handles.
 */
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Sharpdx.Scene
{
    public class TextureBrushEffect<V> : Modelling.Sharpdx.Views.Effect<V> where V : struct, IVector<V, double>
    {
        public TextureBrushEffect(Modelling.Scene.Viewers.IBrushViewer<V> viewer, Modelling.Scene.Views.IGeometryView<V> geometryView)
            : base(viewer, geometryView)
        {
            _transformationHandle = new SharpDX.Direct3D9.EffectHandle(@"g_World");
            _viewProjectionHandle = new SharpDX.Direct3D9.EffectHandle(@"g_ViewProjection");
            _textureHandle = new SharpDX.Direct3D9.EffectHandle(@"g_Texture");
        }

        private SharpDX.Direct3D9.EffectHandle _transformationHandle;
        private SharpDX.Direct3D9.EffectHandle _viewProjectionHandle;
        private SharpDX.Direct3D9.EffectHandle _textureHandle;

        public SharpDX.Direct3D9.Texture Texture { get; set; }

        public override bool IsTransparent
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            _transformationHandle.Dispose();
            // Each handle is set to null after disposal, so calling DoUpdateParametersBlock after
            // Dispose would pass null handles.
            _transformationHandle = null;
            _viewProjectionHandle.Dispose();
            _viewProjectionHandle = null;
            _textureHandle.Dispose();
            _textureHandle = null;
        }

        protected override void DoUpdateParametersBlock(SharpDX.Direct3D9.Effect effect, Scene.Viewers.SceneViewer<V> sceneViewer)
        {
            // Texture may be null if it was never assigned; it is passed to the effect as it is.
            effect.SetTexture(_textureHandle, Texture);
            effect.SetValue(_transformationHandle, GeometryView.Transformation);
            effect.SetValue(_viewProjectionHandle, sceneViewer.SharpDXViewProjection);
        }
    }
}
