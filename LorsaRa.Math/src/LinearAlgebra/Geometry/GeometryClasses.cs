using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Specifies the available geometry classes.
    /// </summary>
    [Flags]
    public enum GeometryClasses : byte
    {
        None = 0,
        Point = 1,
        Curve = 2,
        Surface = 4,
        Solid = 8,
        All = 15
    }
}
