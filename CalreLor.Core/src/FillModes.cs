/*
 * Area drawing modes, plus line directions used by the hatch mode.
 */
namespace CalreLor.Core
{
    public enum FillMode
    {
        Border,
        Fill,
        Hatch,
    }

    public enum HatchPattern
    {
        HorizontalLines,
        VerticalLines,
        TiltedLines,
    }
}
