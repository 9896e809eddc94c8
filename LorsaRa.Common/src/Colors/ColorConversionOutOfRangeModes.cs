using System;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Indicates how values out of range are handled during color conversions.
    /// </summary>
    [Flags]
    public enum ColorConversionOutOfRangeModes : byte
    {
        ThrowExceptionAlways = 0,
        FixUnderflow = 1,
        FixOverflow = 2,
        /// <summary>
        /// FixAll is FixUnderflow | FixOverflow (1 | 2 = 3); zero means out-of-range values always
        /// throw.
        /// </summary>
        FixAll = 3
    }
}
