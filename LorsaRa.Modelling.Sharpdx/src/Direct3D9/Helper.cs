/*
 * Static glue between the modelling library's types and SharpDX Direct3D9. It holds shared effect
 * parameter handles and converts font weights. It builds FontData objects for FontProvider's cache
 * and loads effects, choosing between precompiled and source form. It packs many text items into
 * one render-target texture and records where each item landed. It also creates textures with a
 * format fallback and builds cached one-row dash textures for lines. Most creation helpers log
 * failures and return null, so callers must handle a null result; GetShaderPath yields .fxo names
 * that LoadEffectFromFile treats as precompiled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9;

public static class Helper
{
    /// <summary>
    /// Handles are created once as static fields and name effect parameters, so every effect that
    /// declares these parameter names can be addressed through the same handle objects.
    /// </summary>
    public static EffectHandle ViewHandle = new EffectHandle("g_View");
    public static EffectHandle ProjectionHandle = new EffectHandle("g_Projection");
    public static EffectHandle ViewProjectionHandle = new EffectHandle("g_ViewProjection");
    public static EffectHandle WorldHandle = new EffectHandle("g_World");
    public static EffectHandle ColorHandle = new EffectHandle("g_Color");
    public static EffectHandle IsPerspectiveHandle = new EffectHandle("g_IsPerspective");
    public static EffectHandle DashTextureHandle = new EffectHandle("g_DashTexture");
    public static EffectHandle DashLengthRatioHandle = new EffectHandle("g_DashLengthRatio");
    public static EffectHandle PatternLengthHandle = new EffectHandle("g_PatternLength");
    public static EffectHandle HalfLineWidthHandle = new EffectHandle("g_HalfLineWidth");
    public static EffectHandle MinValueHandle = new EffectHandle("g_minValue");
    public static EffectHandle MaxValueHandle = new EffectHandle("g_maxValue");
    public static EffectHandle MinV3ValueHandle = new EffectHandle("g_v3minValue");
    public static EffectHandle MaxV3ValueHandle = new EffectHandle("g_v3maxValue");
    public static EffectHandle ViewScaleHandle = new EffectHandle("g_ViewScale");
    public static EffectHandle TextureHandle = new EffectHandle("g_Texture");
    public static EffectHandle OpacityHandle = new EffectHandle("g_Opacity");
    public static EffectHandle SizeHandle = new EffectHandle("g_Size");
    public static EffectHandle AmbientColorHandle = new EffectHandle("g_LightAmbient");
    public static EffectHandle DiffuseColorHandle = new EffectHandle("g_LightDiffuse");

    /// <summary>
    /// Black and ExtraBlack both map to Heavy, and any other value throws NotSupportedException.
    /// FontData.Equals uses this mapping to compare a cached font's weight.
    /// </summary>
    public static FontWeight Convert(FontWeights weight)
    {
        switch (weight)
        {
            case FontWeights.Thin:
                return FontWeight.Thin;
            case FontWeights.ExtraLight:
                return FontWeight.Extralight;
            case FontWeights.Light:
                return FontWeight.Light;
            case FontWeights.Normal:
                return FontWeight.Normal;
            case FontWeights.Medium:
                return FontWeight.Medium;
            case FontWeights.SemiBold:
                return FontWeight.Semibold;
            case FontWeights.Bold:
                return FontWeight.Bold;
            case FontWeights.ExtraBold:
                return FontWeight.Ultrabold;
            case FontWeights.Black:
            case FontWeights.ExtraBlack:
                return FontWeight.Heavy;
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns null when there is no device or when font creation throws, and GetFont then falls
    /// back to the Default font. The pixel height is Ceiling(size * dpi * ratio * 16/9 / 96); for
    /// size 12, dpi 96 and ratio 1 this gives 12 * 16/9 = 21.33, rounded up to 22.
    /// </summary>
    public static FontProvider.FontData CreateFont(string fontFamily, double size, FontWeights weight, FontStyles style, Device device, double dpi, double ratio)
    {
        if (device == null)
        {
            return null;
        }
        // The stored FontData Dpi is this scaled value, so FontData.Equals must compare dpi *
        // ratio against it for a cache hit.
        dpi *= ratio;
        double widthRatio = 16d / 9d;
        try
        {
            return new FontProvider.FontData(
                new SharpDX.Direct3D9.Font(device,
                    System.Convert.ToInt32(System.Math.Ceiling(size * dpi * widthRatio / 96d)),
                    0, //int width,
                    Convert(weight), //FontWeight weight,
                    0, //int mipLevels,
                    style == FontStyles.Italic, //bool italic,
                    FontCharacterSet.Default, //FontCharacterSet characterSet,
                    FontPrecision.TrueType, //FontPrecision precision,
                    FontQuality.Antialiased, //FontQuality quality,
                    FontPitchAndFamily.Default, //FontPitchAndFamily pitchAndFamily,
                    fontFamily), //string faceName
                System.Convert.ToInt32(size),
                fontFamily,
                dpi);
        }
        catch (Exception ex)
        {
            ApplicationLog.Instance.AddException(ex);
            return null;
        }
    }

    /// <summary>
    /// A missing file throws FileNotFoundException. A path ending in fxo, matched case-sensitively,
    /// is read as precompiled bytecode; any other path goes to Effect.FromFile, which compiles the
    /// source.
    /// </summary>
    public static SharpDX.Direct3D9.Effect LoadEffectFromFile(Device device, string path)
    {
        if (File.Exists(path) == false)
        {
            throw new FileNotFoundException("File does not exist. File: " + path + ".", path);
        }

        SharpDX.Direct3D9.Effect e;
        // Depending on the path, determine the compilation function used
        if (path.EndsWith("fxo"))
        {
            // Load a pre-compiled effect
            using (SharpDX.Direct3D9.ShaderBytecode compiledEffect = SharpDX.Direct3D9.ShaderBytecode.FromFile(path))
            {
                // The bytecode object is disposed by the using block once the effect has been
                // built from its data.
                e = SharpDX.Direct3D9.Effect.FromStream(device, compiledEffect.Data, ShaderFlags.None);
            }
        }
        else
        {
            return SharpDX.Direct3D9.Effect.FromFile(device, path, SharpDX.Direct3D9.ShaderFlags.None);
        }

        return e;
    }

    /// <summary>
    /// Makes two passes over the items. The first pass measures each item in pixels and lays the
    /// items out left to right, wrapping at the device's maximum texture width, to size the
    /// texture. The second pass draws each item at the same positions and stores its texture
    /// coordinates. Returns null when there is nothing to draw or no texture could be made, and
    /// throws when the rows exceed the maximum texture height.
    /// </summary>
    public static Texture CreateTextTexture<V>(IList<TextsMesh<V>.TextItem> texts, Viewers.SceneViewer<V> sceneViewer, double fontRatio) where V : struct, IVector<V, double>
    {
        int width = 0;
        int height = 0;
        int maxTextWidth = 0;
        int maxTextHeight = 0;
        int tx = 0;
        int ty = 0;
        int maxLineHeight = 0;
        Device device = sceneViewer.SharpDXControl.Device;
        var deviceCaps = device.Capabilities;
        int maxTextureHeight = deviceCaps.MaxTextureHeight;
        int maxTextureWidth = deviceCaps.MaxTextureWidth;
        foreach (TextsMesh<V>.TextItem item in texts)
        {
            Size2 textSize = TextNode<V>.TextMeasurement.Measure(item.Value,
                                                                    item.Material.Family,
                                                                    item.Material.Size,
                                                                    item.Material.Weight,
                                                                    item.Material.Style,
                                                                    item.DPI,
                                                                    fontRatio) * sceneViewer.MeterToPixelRatio;
            int w = System.Convert.ToInt32(textSize.Width);
            int h = System.Convert.ToInt32(textSize.Height);

            // Example with a maximum width of 1024 and items of width/height 600/20, 500/30 and
            // 300/10. The second item wraps: width becomes 600 and ty becomes 20. The third fits
            // at tx 500, so width ends at 800 and height at 20 + 30 = 50.
            if (tx + w > maxTextureWidth)
            {
                if (tx > width)
                {
                    width = tx;
                }
                tx = 0;
                // maxLineHeight is never reset per row, so each wrap advances by the tallest item
                // seen so far, not just the tallest in the finished row.
                ty += maxLineHeight;
            }
            if (w > maxTextWidth)
            {
                maxTextWidth = w;
            }
            if (h > maxLineHeight)
            {
                maxLineHeight = h;
            }

            if (h > maxTextHeight)
            {
                maxTextHeight = h;
            }

            tx += w;
        }
        if (tx > width)
        {
            width = tx;
        }
        height = ty + maxLineHeight;
        if (height > maxTextureHeight)
        {
            throw new NotSupportedException("Too many or too large text items. Can't fit into one texture.");
        }
        // A zero-sized layout returns null, which happens for an empty list or items that all
        // measure zero.
        if (width <= 0 || height <= 0)
        {
            return null;
        }
        // A render-target texture in the Default pool. The formats are tried in order and the
        // first that succeeds is used.
        Texture tex = CreateTexture(device,
                                    width,
                                    height,
                                    Usage.RenderTarget,
                                    Pool.Default,
                                    Format.A2R10G10B10,
                                    Format.A2B10G10R10,
                                    Format.A4R4G4B4,
                                    Format.A8B8G8R8,
                                    Format.A8R8G8B8,
                                    Format.X8B8G8R8,
                                    Format.X8R8G8B8);
        if (tex == null)
        {
            return null;
        }
        // The current render target, viewport and, only with auto depth-stencil enabled, the
        // depth-stencil surface are saved here and restored after drawing. The depth-stencil is
        // cleared so drawing into the texture uses none.
        using (Surface backBuffer = tex.GetSurfaceLevel(0))
        {
            RawViewport oldViewPort = device.Viewport;
            using (Surface oldBuffer = device.GetRenderTarget(0))
            using (Surface oldStencilBuffer = sceneViewer.SharpDXControl.PresentParameters.EnableAutoDepthStencil == true ? device.DepthStencilSurface : null)
            {
                device.SetRenderTarget(0, backBuffer);
                device.DepthStencilSurface = null;

                tx = 0;
                ty = 0;
                maxLineHeight = 0;
                RawColorBGRA previousColor = new RawColorBGRA();
                for (int i = 0; i < texts.Count; i++)
                {
                    TextsMesh<V>.TextItem item = texts[i];
                    Size2 textSize = TextNode<V>.TextMeasurement.Measure(item.Value,
                                                                            item.Material.Family,
                                                                            item.Material.Size,
                                                                            item.Material.Weight,
                                                                            item.Material.Style,
                                                                            item.DPI,
                                                                            fontRatio);
                    // Passing 0 makes FontProvider use its own DPI, while the measurement above
                    // uses the item's DPI.
                    SharpDX.Direct3D9.Font font = sceneViewer.SharpDXControl.FontProvider.GetFont(item.Material.Family,
                                                                                                    item.Material.Size,
                                                                                                    item.Material.Weight,
                                                                                                    item.Material.Style,
                                                                                                    0d,
                                                                                                    fontRatio);

                    RawColorBGRA color = item.Material.Color.ToSharpDXColorBGRA();
                    int w = System.Convert.ToInt32(textSize.Width * sceneViewer.MeterToPixelRatio);
                    int h = System.Convert.ToInt32(textSize.Height * sceneViewer.MeterToPixelRatio);

                    // Wraps at the measured width found in the first pass instead of the device
                    // limit, by the height seen before this item, as the first pass does.
                    if (tx + w > width)
                    {
                        tx = 0;
                        ty += maxLineHeight;
                    }
                    if (h > maxLineHeight)
                    {
                        maxLineHeight = h;
                    }

                    // The first item's background clears the whole texture. previousColor is never
                    // updated afterwards, so each later item clears only its own rectangle, and
                    // only when its background differs from the first item's.
                    if (i == 0)
                    {
                        previousColor = item.Material.GetBackgroundColor<V>().ToSharpDXColorBGRA();
                        device.Viewport = new RawViewport { Width = width, Height = height };
                        device.Clear(ClearFlags.Target, previousColor, 1f, 0);
                    }
                    else
                    {
                        RawColorBGRA itemBackGroundColor = item.Material.GetBackgroundColor<V>().ToSharpDXColorBGRA();
                        if (previousColor.Equals(itemBackGroundColor) == false)
                        {
                            device.Viewport = new RawViewport { X = tx, Y = ty, Width = w, Height = h };
                            device.Clear(ClearFlags.Target, itemBackGroundColor, 1f, 0);
                        }
                    }

                    if (string.IsNullOrEmpty(item.Value) == false)
                    {
                        // Only non-empty text is drawn. A DrawText return of 0 is treated as
                        // failure and throws.
                        if (font.DrawText(null,
                                            item.Value,
                                            tx,
                                            ty,
                                            color) == 0)
                        {
                            throw new Exception();
                        }
                    }

                    // Offsets and parts are fractions of the texture size; an item at tx 600 and
                    // 200 wide in an 800-wide texture gets offset 0.75 and part 0.25.
                    item.TextureOffset = new Vector2((double)tx / width, (double)ty / height);
                    item.TexturePart = new Vector2((double)w / width, (double)h / height);


                    tx += w;
                }
                backBuffer.Dispose();
                device.SetRenderTarget(0, oldBuffer);
                device.DepthStencilSurface = oldStencilBuffer;
                device.Viewport = oldViewPort;
            }
        }
        return tex;
    }

    /// <summary>
    /// Tries each format in order, logging every failure, and returns the first texture created
    /// with one mip level. An empty list or all failures give null.
    /// </summary>
    public static Texture CreateTexture(Device device, int width, int height, Usage usage, Pool pool, params Format[] formats)
    {
        foreach (var format in formats)
        {
            try
            {
                return new Texture(device, width, height, 1, usage, format, pool);
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
            }
        }

        return null;
    }

    /// <summary>
    /// The single-format variant follows the same rule: it logs the exception and returns null.
    /// </summary>
    public static Texture CreateTexture(Device device, int width, int height, Usage usage, Pool pool, Format format)
    {
        try
        {
            return new Texture(device, width, height, 1, usage, format, pool);
        }
        catch (Exception ex)
        {
            ApplicationLog.Instance.AddException(ex);
        }

        return null;
    }

    public static string GetShaderPath(string fileName)
    {
        // With an ApplicationInfo instance the path points into its Folder's Shaders subfolder;
        // without one it is the bare file name with .fxo appended.
        if (ApplicationInfo.Instance == null)
            return fileName + ".fxo";
        else
            return Path.Combine(ApplicationInfo.Instance.Folder, "Shaders", fileName + ".fxo");
    }

    /// <summary>
    /// Function for translating the application usages into an D3DX equivalent.
    /// </summary>
    /// <param name="usage"><see paramref="Usages"/> being converted.</param>
    /// <returns>The equivalent DXDX usage.</returns>
    public static DeclarationUsage BradazaUsageToSharpDXUsage(ElementUsage usage)
    {
        // Relies on the two enums sharing numeric values; the byte cast keeps only the low eight
        // bits of the usage value.
        return (DeclarationUsage)(byte)usage;
    }

    /// <summary>
    /// Function for retrieving the equivalent enumerated type for a given Type.
    /// </summary>
    /// <param name="type">Type to retrieve the equivalent for.</param>
    /// <returns>A <see cref="DeclarationType"/>.</returns>
    public static DeclarationType TypeToSharpDXEnum(Type type)
    {
        // Only the four vector and float types are mapped; any other type throws
        // NotImplementedException.
        if (type == typeof(RawVector4))
            return DeclarationType.Float4;
        if (type == typeof(RawVector3))
            return DeclarationType.Float3;
        if (type == typeof(RawVector2))
            return DeclarationType.Float2;
        if (type == typeof(float))
            return DeclarationType.Float1;

        throw new NotImplementedException();
    }
    public static bool IsThickWire<V>(this ISceneNodeView<V> view, out bool containsDash, double thicknessLevel = 1d)
        where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
    {
        // Only GeometryNodeView views can be thick wires; any other view returns false with
        // containsDash false. A GeometryNodeView is passed on with its ActualMaterial.
        if (view is not GeometryNodeView<V> nodeView)
        {
            containsDash = false;
            return false;
        }
        return Sharpdx.Helper.IsThickWire<V>(view, nodeView.ActualMaterial, out containsDash, thicknessLevel);
    }

    public static Texture GetLineDashTexture(SharpDXControl sharpDXControl, CurveDashStyle curveStyle)
    {
        // A width of zero or less, or one wider than the device's maximum texture width, means no
        // texture and a null result.
        int width = Sharpdx.Helper.GetTextureWidth(curveStyle, out var lineDash);
        if (width <= 0)
        {
            return null;
        }

        DeviceContainer deviceContainer = sharpDXControl.DeviceContainer;
        if (deviceContainer.Device.Capabilities.MaxTextureWidth < width)
        {
            return null;
        }
        // Textures are cached per dash style in the device container. A failed creation stores
        // null under the style, so later calls return null from the cache without trying again.
        if (deviceContainer.TextureCache.TryGetValue(curveStyle, out Texture st) == false)
        {
            byte[] buffer = Sharpdx.Helper.CreateDashBuffer(curveStyle, width, lineDash);
            // The texture is one texel high and as wide as the dash pattern. It uses Dynamic usage
            // and the control's pool, which follows Direct3DContainer's interface choice.
            st = Helper.CreateTexture(deviceContainer.Device,
                                        width,
                                        1,
                                        Usage.Dynamic,
                                        sharpDXControl.Pool,
                                        Format.A8R8G8B8);
            if (st != null)
            {
                using (Surface surface = st.GetSurfaceLevel(0))
                {
                    // The dash bytes are copied into the locked single row, and the stream is
                    // disposed before unlocking.
                    surface.LockRectangle(LockFlags.None, out var stream);
                    stream.WriteRange(buffer);
                    stream.Dispose();
                    surface.UnlockRectangle();
                }
            }
            deviceContainer.TextureCache[curveStyle] = st;
        }
        return st;
    }
}
