using System;

namespace LorsaRa.Common
{
    /// <summary>
    /// Dimensions of a two-dimensional size.
    /// </summary>
    [Flags]
    public enum SizeModes : byte
    {
        None = 0,
        Width = 1,
        Height = 2,
        /// <summary>
        /// All is the union of Width and Height (1 | 2 = 3), so it matches either flag test.
        /// </summary>
        All = 3
    }

    /// <summary>
    /// Dimensions of a three-dimensional size.
    /// </summary>
    [Flags]
    public enum SizeModes3D : byte
    {
        None = 0,
        /// <summary>
        /// Fits the whole scene bounding box into the view (2D: width and height; 3D: contained).
        /// </summary>
        SceneboundingBox = All | XY,
        Width = 1,
        Height = 2,
        Depth = 4,
        WidthHeight = 3,
        HeightDepth = 6,
        WidthDepth = 5,
        /// <summary>
        /// Each combined member is the bitwise union of its single flags, for example WidthDepth is
        /// 1 | 4 = 5.
        /// </summary>
        All = 7,
        /// <summary>
        /// Zoom modes: the box is fitted inside the view (Contain) or fills it (Cover); with Swap the
        /// box's proportions pick the fitting axis; Height also fits the depth planes.
        /// </summary>
        Contain = 8,
        Cover = 16,
        Swap = 32,
        XY = Contain | Swap,
        XYZ = Contain | Swap | All,
        Sum = XYZ,
        LARGER = Contain | Swap,
        FROM_SIZE1 = None,
        FROM_SIZE3 = Height
    }
}
