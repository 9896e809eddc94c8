namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Represents an object that has support for sRGB colors.
    /// </summary>
    public interface IColorSRGB
    {
        /// <summary> 
        /// Gets the sRGB color of this object.
        /// </summary>
        ColorSRGB ColorSRGB { get; }
    }

    /// <summary>
    /// Represents an object that has support for sRGB colors.
    /// The color can be set to this instance.
    /// </summary>
    public interface IColorSRGBWritable : IColorSRGB
    {
        /// <summary> 
        /// Sets or gets the sRGB color of this object.
        /// </summary>
        new ColorSRGB ColorSRGB { get; set; }
    }
}
