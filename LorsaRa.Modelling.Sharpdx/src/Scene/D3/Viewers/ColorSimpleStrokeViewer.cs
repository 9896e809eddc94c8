/*
 * A 3D stroke viewer that draws lines with the ColorSimpleLine.fx effect using the
 * ColorVisibilityDash technique. Its vertex layout is shared by all instances. SetData tells the
 * shader whether the projection is perspective. It also saves the device viewport and installs a
 * copy whose depth range is shifted slightly lower, which in Direct3D moves strokes nearer to the
 * camera so they win over surfaces they lie on. UnsetData puts the saved viewport back, so every
 * SetData must be followed by UnsetData before the next SetData overwrites the saved value.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using System;
using Effect = SharpDX.Direct3D9.Effect;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using Vector2 = SharpDX.Vector2;
using Vector3D = SharpDX.Vector3;
using EffectHandle = SharpDX.Direct3D9.EffectHandle;
using SharpDev3D9 = SharpDX.Direct3D9;
using Direct3DDevice = SharpDX.Direct3D9.Device;
using Viewport = SharpDX.Viewport;
using BaseEffect = SharpDX.Direct3D9.BaseEffect;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class ColorSimpleStrokeViewer : ColorStrokeViewer<Vector3>
    {
        /// <summary>
        /// The layout is a position, an unnamed float ordinate not bound to a channel, and two
        /// normal elements read from the polygon-bound "PolygonNormals" channel.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(new IVertexElement[] { Helper.PositionsElement, new VertexElement<float, float>(string.Empty, ElementUsage.Ordinate, ChannelBind.None, new Action<float, byte[]>(Helper.GetBytes)), new VertexElement<Vector3, Vector3D>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, new Action<Vector3, byte[]>(Helper.GetBytes)), new VertexElement<Vector3, Vector3D>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, new Action<Vector3, byte[]>(Helper.GetBytes)) });
        /// <summary>
        /// Holds the device viewport between SetData and UnsetData.
        /// </summary>
        private Viewport _viewport;

        public ColorSimpleStrokeViewer()
        {
            EffectFileName = "ColorSimpleLine.fx";
        }

        public override VertexDeclaration VertexDeclaration
        {
            get { return ColorSimpleStrokeViewer._vertexDeclaration; }
        }

        public override void SetData(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            base.SetData(effect, sceneViewer);
            EffectHandle effectHandle = new EffectHandle("g_IsPerspective");
            // A standard perspective projection has M44 equal to 0, while an orthographic one has
            // 1, so the flag becomes 1 only for perspective.
            effect.SetValue(effectHandle, sceneViewer.SharpDXProjection.M44 == 0.0 ? 1 : 0);
            effectHandle.Dispose();
            SharpDXControl sceneViewerHost = sceneViewer.SceneViewerHost as SharpDXControl;
            _viewport = sceneViewerHost.Device.Viewport;
            float depthOffset = 1.52588E-05f;
            // Both ends of the depth range are lowered by the same small amount. A MinDepth that
            // would fall below 0 is clamped to 0, so with the default range 0 to 1 only the far
            // end moves.
            float minDepth = _viewport.MinDepth - depthOffset;
            float maxDepth = _viewport.MaxDepth - depthOffset;
            if ((double)minDepth < 0.0)
                minDepth = 0.0f;
            sceneViewerHost.Device.Viewport = new Viewport(_viewport.X, _viewport.Y, _viewport.Width, _viewport.Height, minDepth, maxDepth);
        }

        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, Effect effect)
        {
            effect.Technique = new EffectHandle("ColorVisibilityDash");
        }

        public override void UnsetData(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);
            SharpDXControl sceneViewerHost = sceneViewer.SceneViewerHost as SharpDXControl;
            // Restores the viewport captured in SetData, undoing the depth shift for later
            // drawing.
            sceneViewerHost.Device.Viewport = _viewport;
        }

        protected override LorsaRa.Modelling.Sharpdx.Views.Effect<Vector3> CreateEffect(IGeometryView<Vector3> view)
        {
            // Each geometry view gets its own ColorStrokeEffect bound to this viewer.
            return (Effect<Vector3>)new ColorStrokeEffect(this, view);
        }
    }
}
