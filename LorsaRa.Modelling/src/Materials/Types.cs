using System;

namespace LorsaRa.Modelling.Materials
{
    /// <summary>
    /// The numbers follow the usual 100 to 950 weight scale, so values can be compared and ordered.
    /// </summary>
    public enum FontWeights : UInt16
    {
        /// <summary>
        /// Specifies a thin font weight.
        /// </summary>
        Thin = 100,

        /// <summary>
        /// Specifies an extra-light font weight.
        /// </summary>
        ExtraLight = 200,

        /// <summary>
        /// Specifies a light font weight.
        /// </summary>
        Light = 300,

        /// <summary>
        /// Specifies a normal font weight.
        /// </summary>
        Normal = 400,

        /// <summary>
        /// Specifies a medium font weight.
        /// </summary>
        Medium = 500,

        /// <summary>
        /// Specifies a semi-bold font weight.
        /// </summary>
        SemiBold = 600,

        /// <summary>
        /// Specifies a bold font weight.
        /// </summary>
        Bold = 700,

        /// <summary>
        /// Specifies an extra-bold font weight.
        /// </summary>
        ExtraBold = 800,

        /// <summary>
        /// Specifies a black font weight.
        /// </summary>
        Black = 900,

        /// <summary>
        /// Specifies an extra-black font weight.
        /// </summary>
        ExtraBlack = 950,
    }

    /// <summary>
    /// The values are stored as a byte; 0 is the upright default.
    /// </summary>
    public enum FontStyles : byte
    {
        /// <summary>
        /// Specifies an upright font style.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Specifies a cursive font style.
        /// </summary>
        Italic = 1,

        /// <summary>
        /// Specifies a slanted font style.
        /// </summary>
        Oblique = 2,
    }

    /// <summary>
    /// The scale starts at 1, so a default 0 does not match any named member. 5 is normal.
    /// </summary>
    public enum FontStretches : byte
    {
        /// <summary>
        /// Specifies an ultra-condensed font stretch.
        /// </summary>
        UltraCondensed = 1,

        /// <summary>
        /// Specifies an extra-condensed font stretch.
        /// </summary>
        ExtraCondensed = 2,

        /// <summary>
        /// Specifies a condensed font stretch.
        /// </summary>
        Condensed = 3,

        /// <summary>
        /// Specifies a semi-condensed font stretch.
        /// </summary>
        SemiCondensed = 4,

        /// <summary>
        /// Specifies a normal font stretch.
        /// </summary>
        Normal = 5,

        /// <summary>
        /// Specifies a semi-expanded font stretch.
        /// </summary>
        SemiExpanded = 6,

        /// <summary>
        /// Specifies an expanded font stretch.
        /// </summary>
        Expanded = 7,

        /// <summary>
        /// Specifies an extra-expanded font stretch.
        /// </summary>
        ExtraExpanded = 8,

        /// <summary>
        /// Specifies an ultra-expanded font stretch.
        /// </summary>
        UltraExpanded = 9,
    }

    /// <summary>
    /// Members can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum TextDecorations : byte
    {
        /// <summary>
        /// All sets every bit of the byte, which includes bits that have no named member, so a
        /// check for equality with All fails on a combination of only the named members.
        /// </summary>
        All = 0xFF,

        /// <summary>
        /// Specifies no text decoration.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specifies the text decoration starting from the baseline
        /// (underline), at the baseline, or above the baseline (above the
        /// line).
        /// </summary>
        Baseline = 1 << 0,

        /// <summary>
        /// Specifies the text appears above (for above) the text decoration.
        /// This text decoration is also known as "above the line".
        /// </summary>
        OverLine = 1 << 1,

        /// <summary>
        /// Specifies the text appears at a distance after (for right-to-left
        /// text decoration) the text decoration or at a distance before
        /// (for left-to-right text decoration).
        /// </summary>
        Strikethrough = 1 << 2,

        /// <summary>
        /// Specifies the text appears below (for underline or baseline) the
        /// text decoration. This text decoration is also known as "below the
        /// line".
        /// </summary>
        Underline = 1 << 3,
    }

    /// <summary>
    /// Describes how the open ends of a stroked curve are drawn.
    /// </summary>
    public enum CurveCaps : byte
    {
        None,
        Square,
        Round,
        Triangle
    }

    /// <summary>
    /// Describes how the corners between curve segments are drawn.
    /// </summary>
    public enum CurveJoins : byte
    {
        Miter,
        Bevel,
        Round
    }

    public interface IBrush
    {
        #region Properties

        /// <summary>
        /// How transparent the brush is when applied.
        /// </summary>
        double Opacity
        {
            get;
        }

        /// <summary>
        /// When false, items drawn with this brush are not hidden behind nearer geometry.
        /// </summary>
        bool EnableDepthTest
        {
            get;
        }

        #endregion Properties
    }

    /// <summary>
    /// Selects between filled surfaces, wireframe, or both. HiddenWires is a separate wire mode.
    /// </summary>
    public enum SurfaceModes : byte
    {
        Filled,
        FilledWithWires,
        Wires,
        HiddenWires,
        Undefined,

        Fill = Filled,
        Solid = Filled,
        Front = Filled,
        Normal = Filled,
        Mesh = Filled,
        TwoSidedMesh = Filled,
        Both = FilledWithWires,
        SurfaceWire = FilledWithWires,
        Wire = Wires,
        FillAndWire = Wires,
        Wireframe = Wires,
        WireFrame = Wires,
        Line = Wires,
        Outline = Wires,
        Border = Wires,
        WireNoDepth = HiddenWires
    }
}
