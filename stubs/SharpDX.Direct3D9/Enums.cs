// Stand-in for SharpDX.Direct3D9: the enumerations and the values the project passes.
using System;

namespace SharpDX.Direct3D9
{
    /// <summary>
    /// Members here are numbered from 0 in declaration order, not with the Direct3D 9 values
    /// (ZEnable is 7 there), so their numbers do not match native ones.
    /// </summary>
    public enum RenderState { ZEnable, ZWriteEnable, ZFunc, CullMode, AlphaBlendEnable, SourceBlend, DestinationBlend, BlendOperation, SourceBlendAlpha, DestinationBlendAlpha, BlendOperationAlpha, ColorWriteEnable, PointSpriteEnable, PointScaleEnable, PointSizeMax, StencilEnable, StencilFail, StencilZFail, StencilPass, StencilFunc, StencilRef, StencilMask, StencilWriteMask }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum Format { Unknown, A8R8G8B8, X8R8G8B8, A4R4G4B4, A2B10G10R10, A8B8G8R8, X8B8G8R8, A2R10G10B10, D24S8, Index16, R32F }
    [Flags] public enum Usage { None = 0, RenderTarget = 1, WriteOnly = 2, Dynamic = 4 }
    public enum Pool { Default, Managed }
    [Flags] public enum LockFlags { None = 0 }
    public enum Cull { None, Clockwise, Counterclockwise }
    public enum Blend { Zero, SourceAlpha, InverseSourceAlpha }
    public enum BlendOperation { Add }
    public enum Compare { Less, Always }
    public enum StencilOperation { Keep, IncrementSaturate, DecrementSaturate }
    [Flags] public enum ColorWriteEnable { None = 0, All = 15 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
    [Flags] public enum CreateFlags { FpuPreserve = 1, Multithreaded = 2, SoftwareVertexProcessing = 4, HardwareVertexProcessing = 8 }
    [Flags] public enum DeviceCaps { HWTransformAndLight = 1 }
    public enum DeviceType { Hardware }
    public enum MultisampleType { None, NonMaskable }
    public enum SwapEffect { Discard }
    /// <summary>
    /// PresentInterval and DeclarationUsage have no members here, unlike SharpDX.
    /// </summary>
    public enum PresentInterval { }
    public enum ImageFileFormat { Png }
    public enum DeclarationType { Float1, Float2, Float3, Float4 }
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage : byte { }
    public enum VertexFormat { None }
    [Flags] public enum ShaderFlags { None = 0 }
    public enum FontWeight { Thin = 100, Extralight = 200, Light = 300, Normal = 400, Medium = 500, Semibold = 600, Bold = 700, Ultrabold = 800, Heavy = 900 }
    public enum FontCharacterSet { Default }
    public enum FontPrecision { TrueType }
    public enum FontQuality { Antialiased }
    public enum FontPitchAndFamily { Default }
    [Flags] public enum FontDrawFlags { None = 0 }
}
