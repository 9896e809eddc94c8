/*
 * Converts WW.Cad colors to sRGB values. Indexed colors are looked up in the black-background
 * palette, with the color's Rgb value as the index. Direct colors pass their R, G and B through
 * unchanged. Every other color type becomes white.
 */
using LorsaRa.Common.Colors;
using WW.Cad.Base;
using WW.Cad.Model;

namespace LorsaRa.Modelling.IO.WWCAD
{
    public class DefaultColorFactory : IColorFactory
    {
        public ColorSRGB ConvertColor(Color color)
        {
            if (color.ColorType is ColorType.ByColorIndex)
            {
                var wwColor = DxfIndexedColorSet.AcadBlackBackgroundIndexedColors[color.Rgb];
                return new ColorSRGB(wwColor.R, wwColor.G, wwColor.B);
            }
            if (color.ColorType is ColorType.ByColor)
            {
                return new ColorSRGB(color.R, color.G, color.B);
            }
            return new ColorSRGB(255, 255, 255);
        }

        /// <summary>
        /// Entity colors follow the same three-way rule, so a change to one method's mapping should
        /// be mirrored in the other.
        /// </summary>
        public ColorSRGB ConvertEntityColor(WW.Cad.Model.Entities.EntityColor color)
        {
            if (color.ColorType is ColorType.ByColorIndex)
            {
                var wwColor = DxfIndexedColorSet.AcadBlackBackgroundIndexedColors[color.Rgb];
                return new ColorSRGB(wwColor.R, wwColor.G, wwColor.B);
            }
            if (color.ColorType is ColorType.ByColor)
            {
                return new ColorSRGB(color.R, color.G, color.B);
            }
            return new ColorSRGB(255, 255, 255);
        }
    }
}
