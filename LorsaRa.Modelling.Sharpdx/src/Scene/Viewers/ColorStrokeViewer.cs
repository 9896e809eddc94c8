/*
 * Draws curves, and wire-mode surfaces that are also curve materials, with a ColorBrush stroke,
 * keeping the brush opacity as alpha. Dash patterns are turned into one-row textures, one texel
 * per dash unit, where dash entries alternate between opaque white and transparent. These textures
 * are cached per scene viewer and style, and DisposeCache releases a viewer's textures along with
 * its effect. SetData passes the view, the projection and the back-buffer size in pixels to the
 * shader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Modelling.Geometries;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Math.LinearAlgebra;
using SharpDX.Direct3D9;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using Device = SharpDX.Direct3D9.Device;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class ColorStrokeViewer<V> : BrushViewer<V> 
        where V : struct, IVector<V, double>
    {
        public ColorStrokeViewer()
        { }

        private struct TextureFiller
        {
            /// <summary>
            /// Never assigned, so it keeps the default Color4 with every component, alpha included,
            /// at zero, which makes it fully transparent.
            /// </summary>
            static SharpDX.Color4 _transparent;

            public TextureFiller(CurveDashStyle curveStyle)
            {
                _curveStyle = curveStyle;
                _segmentsLenght = curveStyle.Dashes.Sum();
            }

            /// <summary>
            /// Turns the texel's horizontal coordinate into a distance along the pattern and finds
            /// the dash that covers it. Take dashes {3,1}: the sum is 4, so the texture is 4 texels
            /// wide. For texel 1, the centre is 0.375; taking away half a texel (0.125) gives 0.25,
            /// times 4 is 1, which falls in dash 0 and gives white. For texel 3, 0.75 times 4 is 3,
            /// which falls in dash 1 and gives transparent.
            /// </summary>
            public SharpDX.Color4 Fill2DCallback(SharpDX.Vector2 coordinate, SharpDX.Vector2 texelSize)
            {
                double p = (coordinate.X - texelSize.X / 2) * _segmentsLenght;

                double l = 0;
                int dashIndex = -1;
                for (int i = 0; i < _curveStyle.Dashes.Length; i++)
                {
                    var d = _curveStyle.Dashes[i];
                    if (l + d > p)
                    {
                        dashIndex = i;
                        break;
                    }
                    l += d;
                }

                // Even indices are drawn dashes and odd ones are gaps. If no dash covers p,
                // dashIndex stays -1, and -1 % 2 is -1 in C#, so the texel is transparent.
                if (dashIndex % 2 == 0)
                    return SharpDX.Color4.White;
                return _transparent;
            }

            double _segmentsLenght;
            CurveDashStyle _curveStyle;
        }

        public override int SortOrder
        {
            // Higher than the fill viewer's 0.
            get { return 100; }
        }

        Dictionary<Tuple<ISceneViewer<V>, CurveDashStyle>, SharpDX.Direct3D9.Texture> _dashTexturesCache = new Dictionary<Tuple<ISceneViewer<V>, CurveDashStyle>, SharpDX.Direct3D9.Texture>();

        public override bool IsCompatible(Modelling.Scene.Views.IGeometryView<V> geometryView)
        {
            if (base.IsCompatible(geometryView))
            {
                // Surface materials pass this test only in wire mode; the result is true only if
                // the material is also a CurveMaterial with a ColorBrush.
                if (geometryView.Material is SurfaceMaterial<V> && 
                    !Modelling.Materials.Helper.IsWire((geometryView.Material as SurfaceMaterial<V>).Mode))
                    return false;
                if (geometryView.Material is CurveMaterial<V> && Modelling.Scene.Materials.Helper.Brush(geometryView.Material) is Modelling.Materials.ColorBrush)
                    return true;
            }
            return false;
        }

        public override bool Update(IGeometryView<V> view, Modelling.Scene.Materials.IMaterial<V> material, Modelling.Sharpdx.Views.Effect<V> brushView)
        {
            var rgBrushView = brushView as ColorStrokeEffect<V>;
            if (rgBrushView == null) return false;
            var bcolor = Modelling.Scene.Materials.Helper.Brush(material) as Modelling.Materials.ColorBrush;
            if (bcolor == null) return false;
            var sharpColor = Helper.ToSharpDXColor(bcolor.Color);
            // Unlike the fill viewer, opacity below 1 is allowed and is carried as the alpha
            // channel.
            sharpColor.Alpha = (float)bcolor.Opacity;
            rgBrushView.Color = sharpColor;
            var curveMaterial = material as CurveMaterial<V>;
            if (curveMaterial != null)
            {
                // Thickness is stored as a half width; for example, a thickness of 3 becomes 1.5.
                rgBrushView.StrokeHalfWidth = (float)(curveMaterial.Thickness / 2);
                rgBrushView.CurveStyle = curveMaterial.Style;
            }
            brushView.NeedsUpdateParametersBlock = true;
            return true;
        }

        public SharpDX.Direct3D9.Texture GetLineDashTexture(ISceneViewer<V> sceneViewer, CurveDashStyle curveStyle)
        {
            // The texture width is the dash total rounded to an integer; a null style gives a
            // one-texel solid texture. A total that rounds to 0 gives no texture and nothing is
            // cached.
            int p = curveStyle != null ? Convert.ToInt32(curveStyle.Dashes.Sum()) : 1;
            if (p == 0)
                return null;
            var key = Tuple.Create(sceneViewer, curveStyle);
            SharpDX.Direct3D9.Texture texture = null;
            if (!_dashTexturesCache.TryGetValue(key, out texture))
            {
                // A4R4G4B4 keeps four bits per channel, which is enough for texels that are only
                // opaque white or transparent.
                texture = Helper.CreateTexture((sceneViewer.SceneViewerHost as SharpDXControl).Device, p, 1, Usage.None,
                (sceneViewer.SceneViewerHost as SharpDXControl).Pool, Format.A4R4G4B4);
                if (texture != null)
                {
                    if (curveStyle != null)
                    {
                        texture.Fill(new TextureFiller(curveStyle).Fill2DCallback);
                    }
                    else
                    {
                        texture.Fill((a, b) => { return new SharpDX.Color4(1.0f, 1.0f, 1.0f, 1.0f); });
                    }
                }

                // The result is cached even when creation returned null, so a later call with the
                // same key returns null without trying again.
                _dashTexturesCache[key] = texture;
            }
            return texture;
        }

        public override void DisposeCache(ISceneViewer<V> viewer)
        {
            base.DisposeCache(viewer);
            // Keys are gathered into an array first, because entries are removed while these
            // textures are disposed.
            var textureToDispose = _dashTexturesCache.Keys.Where(t => t.Item1 == viewer).ToArray();
            foreach (var tkey in textureToDispose)
            {
                var texture = _dashTexturesCache[tkey];
                texture.Dispose();
                _dashTexturesCache.Remove(tkey);
            }
        }

        public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
        {
            base.SetData(effect, sceneViewer);
            var sviewHandle = new SharpDX.Direct3D9.EffectHandle("g_View");
            var sprojHandle = new SharpDX.Direct3D9.EffectHandle("g_Projection");
            var ssizeHandle = new SharpDX.Direct3D9.EffectHandle("g_Size");
            effect.SetValue(sviewHandle, sceneViewer.SharpDXView);
            effect.SetValue(sprojHandle, sceneViewer.SharpDXProjection);
            // Width and height come from the present parameters' back buffer, so the shader gets
            // the render size in pixels.
            effect.SetValue(ssizeHandle, new SharpDX.Vector2(sceneViewer.SharpDXControl.PresentParameters.BackBufferWidth, sceneViewer.SharpDXControl.PresentParameters.BackBufferHeight));
            sviewHandle.Dispose();
            sprojHandle.Dispose();
            ssizeHandle.Dispose();
        }

    }
}
