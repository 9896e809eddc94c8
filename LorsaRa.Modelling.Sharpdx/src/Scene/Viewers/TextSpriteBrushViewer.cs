/*
 * Renders textured point sprites for text with the PointSprite.fx effect. Each vertex carries a
 * position, a point size and four 2D values: size ratio, anchor, offset and size. SetData sets
 * point-sprite and alpha-blend render states and uploads the view and projection matrices before a
 * draw. UnsetData restores blending afterwards. The technique writes color, and also depth when
 * multiple render targets are in use.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Materials;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX;
using SharpDX.Direct3D9;
using System.Diagnostics.CodeAnalysis;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public class TextSpriteBrushViewer<V> : BrushViewer<V>
        where V : struct, IVector<V, double>
    {
        #region Constants

        /// <summary>
        /// Static, so all instances share one declaration; the element order defines the vertex
        /// layout, and each Vector2 element becomes a SharpDX.Vector2 texture coordinate.
        /// </summary>
        static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            Helper.PositionsElement,
            new VertexElement<float, float>("PointSizes", ElementUsage.PointSize, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<float>),
            new VertexElement<Vector2, SharpDX.Vector2>("SizeRatios", ElementUsage.TexCoord, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<Vector2>),
            new VertexElement<Vector2, SharpDX.Vector2>("Anchors", ElementUsage.TexCoord, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<Vector2>),
            new VertexElement<Vector2, SharpDX.Vector2>("Offsets", ElementUsage.TexCoord, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<Vector2>),
            new VertexElement<Vector2, SharpDX.Vector2>("Sizes", ElementUsage.TexCoord, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<Vector2>)
            );

        #endregion

        #region Constructors

        public TextSpriteBrushViewer()
        {
            // The techniques named in SetupSharpDXEffect must exist in this effect file.
            EffectFileName = "PointSprite.fx";
        }

        #endregion

        #region Overridden Methods

        public override VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }

        public override int SortOrder
        {
            get { return 101; }
        }

        public override bool IsCompatible(IGeometryView<V> geometryView)
        {
            // Accepts a geometry only when its material's brush is a TextureBrush and the base
            // viewer also accepts it.
            if (Modelling.Scene.Materials.Helper.Brush(geometryView.Material) is TextureBrush && base.IsCompatible(geometryView))
                return true;

            return false;
        }

        public override bool Update(IGeometryView<V> view, IMaterial<V> material, Effect<V> brushView)
        {
            var textSpriteEffect = brushView as TextSpriteEffect<V>;

            // Any effect that is not a TextSpriteEffect, as created by CreateEffect here, is
            // rejected with false.
            if (textSpriteEffect == null)
                return false;

            textSpriteEffect.NeedsUpdateParametersBlock = true;
            return true;
        }

        public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
        {
            base.SetData(effect, sceneViewer);

            var viewHandle = new EffectHandle("g_View");
            var projectionHandle = new EffectHandle("g_Projection");

            var device = sceneViewer.SharpDXControl.Device;

            // Point sprites are on and point scaling is off, so sizes are taken in screen pixels,
            // capped at the device's largest supported point size; source-alpha over
            // inverse-source-alpha blending lets the texture's transparent pixels show what lies
            // behind.
            device.SetRenderState(RenderState.PointSpriteEnable, true);
            device.SetRenderState(RenderState.PointScaleEnable, false);
            device.SetRenderState(RenderState.PointSizeMax, device.Capabilities.MaxPointSize);
            device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            device.SetRenderState(RenderState.AlphaBlendEnable, true);

        
            effect.SetValue<SharpDX.Matrix>(viewHandle, sceneViewer.SharpDXView);
            effect.SetValue<SharpDX.Matrix>(projectionHandle, sceneViewer.SharpDXProjection);

            viewHandle.Dispose();
            projectionHandle.Dispose();

            // Slot 1 gets the depth surface for the Texture_ColorDepth technique; UnsetData
            // releases it again.
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
            }
        }

        public override void UnsetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);

            var device = sceneViewer.SharpDXControl.Device;

            // Restores the Add blend operation and turns alpha blending off so later draws are not
            // blended.
            device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);

            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                device.SetRenderTarget(1, null);
            }
        }

        #endregion

        #region Protected Methods

        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            // The old technique handle is disposed before a new one replaces it.
            if (effect.Technique != null && effect.Technique.IsDisposed == false)
            {
                effect.Technique.Dispose();
            }

            if (sharpDXControl.UseMultipleRenderTargets)
            {
                effect.Technique = new EffectHandle("Texture_ColorDepth");
            }
            else
            {
                effect.Technique = new EffectHandle("Texture_Color");
            }
        }

        protected override Effect<V> CreateEffect(IGeometryView<V> view)
        {
            return new TextSpriteEffect<V>(this, view);
        }

        #endregion
    }
}
