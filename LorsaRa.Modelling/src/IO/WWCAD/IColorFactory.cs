/*
 * Declares how WW.Cad colors and entity colors become sRGB, so another implementation can supply a
 * different mapping.
 */
using LorsaRa.Common.Colors;
using WW.Cad.Model;

namespace LorsaRa.Modelling.IO.WWCAD
{
    public interface IColorFactory
    {
        ColorSRGB ConvertColor(Color color);
        ColorSRGB ConvertEntityColor(WW.Cad.Model.Entities.EntityColor color);
    }
}
