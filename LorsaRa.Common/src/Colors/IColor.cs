using System.Collections.Generic;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Abstracts a generic color.
    /// </summary>
    public interface IColor
    {
        /// <summary>
        /// Gets the value of the specified color component.
        /// </summary>
        object this[IColorComponent colorComponent] { get; set; }

        /// <summary>
        /// Gets the list of color components supported by this color.
        /// </summary>
        IList<IColorComponent> ColorComponents { get; }
    }
}
