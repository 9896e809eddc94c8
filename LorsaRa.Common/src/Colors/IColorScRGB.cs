namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Represents an object that has support for scRGB colors.
    /// </summary>
    public interface IColorScRGB
    {
        /// <summary> 
        /// Gets the scRGB color of this object.
        /// </summary>
        ColorScRGB ColorScRGB { get; }
    }

    /// <summary>
    /// Represents an object that has support for scRGB colors.
    /// The color can be set to this instance.
    /// </summary>
    public interface IColorScRGBWritable : IColorScRGB
    {
        /// <summary> 
        /// Sets or gets the scRGB color of this object.
        /// </summary>
        new ColorScRGB ColorScRGB { get; set; }
    }
}
