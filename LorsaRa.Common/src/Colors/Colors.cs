/*
 * Named colors, each exposed as a static IColor property that builds a new ColorSRGB from three
 * integer component values on every read. FromName finds one of these properties by its exact name
 * through reflection and returns its value. Any public static property added here therefore
 * becomes reachable by name without further registration. Several names give the same components:
 * Aqua and Cyan, Fuchsia and Magenta, and LightGrey, which forwards to LightGray.
 */
using System;
using System.Reflection;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Static only: there is no state to initialise, and no call order to keep.
    /// </summary>
    public static class Colors
    {
        public static IColor AliceBlue
        {
            // A read builds a new value each time, so two reads of AliceBlue are separate
            // ColorSRGB values with the same components.
            get { return new ColorSRGB(240, 248, 255); }
        }

        public static IColor AntiqueWhite
        {
            get { return new ColorSRGB(250, 235, 215); }
        }

        public static IColor Aqua
        {
            // Same components as Cyan; the two are declared separately.
            get { return new ColorSRGB(0, 255, 255); }
        }

        public static IColor Aquamarine
        {
            get { return new ColorSRGB(127, 255, 212); }
        }

        public static IColor Azure
        {
            get { return new ColorSRGB(240, 255, 255); }
        }

        public static IColor Beige
        {
            get { return new ColorSRGB(245, 245, 220); }
        }

        public static IColor Bisque
        {
            get { return new ColorSRGB(255, 228, 196); }
        }

        public static IColor Black
        {
            // All three components are 0, the lowest value used in this table.
            get { return new ColorSRGB(0, 0, 0); }
        }

        public static IColor BlanchedAlmond
        {
            get { return new ColorSRGB(255, 235, 205); }
        }

        public static IColor Blue
        {
            // Pure primaries use 0 and 255 only; compare Navy, which uses 128 in the blue channel.
            get { return new ColorSRGB(0, 0, 255); }
        }

        public static IColor BlueViolet
        {
            get { return new ColorSRGB(138, 43, 226); }
        }

        public static IColor Brown
        {
            get { return new ColorSRGB(165, 42, 42); }
        }

        public static IColor BurlyWood
        {
            get { return new ColorSRGB(222, 184, 135); }
        }

        public static IColor CadetBlue
        {
            get { return new ColorSRGB(95, 158, 160); }
        }

        public static IColor Coral
        {
            get { return new ColorSRGB(255, 127, 80); }
        }

        public static IColor CornflowerBlue
        {
            get { return new ColorSRGB(100, 149, 237); }
        }

        public static IColor Cornsilk
        {
            get { return new ColorSRGB(255, 248, 220); }
        }

        public static IColor Crimson
        {
            get { return new ColorSRGB(220, 20, 60); }
        }

        public static IColor Cyan
        {
            get { return new ColorSRGB(0, 255, 255); }
        }

        public static IColor DarkBlue
        {
            get { return new ColorSRGB(0, 0, 139); }
        }

        public static IColor DarkCyan
        {
            get { return new ColorSRGB(0, 139, 139); }
        }

        public static IColor DarkGoldenrod
        {
            get { return new ColorSRGB(184, 134, 11); }
        }

        public static IColor DarkGray
        {
            // DarkGray (169) is lighter than Gray (128), so the "Dark" prefix does not order these
            // grays by value.
            get { return new ColorSRGB(169, 169, 169); }
        }

        public static IColor DarkGreen
        {
            // DarkGreen (0, 100, 0) is darker than Green (0, 128, 0), and both are darker than
            // Lime (0, 255, 0).
            get { return new ColorSRGB(0, 100, 0); }
        }

        public static IColor DarkKhaki
        {
            get { return new ColorSRGB(189, 183, 107); }
        }

        public static IColor DarkMagenta
        {
            get { return new ColorSRGB(139, 0, 139); }
        }

        public static IColor DarkOliveGreen
        {
            get { return new ColorSRGB(85, 107, 47); }
        }

        public static IColor DarkOrange
        {
            get { return new ColorSRGB(255, 140, 0); }
        }

        public static IColor DarkOrchid
        {
            get { return new ColorSRGB(153, 50, 204); }
        }

        public static IColor DarkRed
        {
            get { return new ColorSRGB(139, 0, 0); }
        }

        public static IColor DarkSalmon
        {
            get { return new ColorSRGB(233, 150, 122); }
        }

        public static IColor DarkSeaGreen
        {
            get { return new ColorSRGB(143, 188, 143); }
        }

        public static IColor DarkSlateBlue
        {
            get { return new ColorSRGB(72, 61, 139); }
        }

        public static IColor DarkSlateGray
        {
            get { return new ColorSRGB(47, 79, 79); }
        }

        public static IColor DarkTurquoise
        {
            get { return new ColorSRGB(0, 206, 209); }
        }

        public static IColor DarkViolet
        {
            get { return new ColorSRGB(148, 0, 211); }
        }

        public static IColor DeepPink
        {
            get { return new ColorSRGB(255, 20, 147); }
        }

        public static IColor DeepSkyBlue
        {
            get { return new ColorSRGB(0, 191, 255); }
        }

        public static IColor DimGray
        {
            get { return new ColorSRGB(105, 105, 105); }
        }

        public static IColor DodgerBlue
        {
            get { return new ColorSRGB(30, 144, 255); }
        }

        public static IColor Firebrick
        {
            get { return new ColorSRGB(178, 34, 34); }
        }

        public static IColor FloralWhite
        {
            get { return new ColorSRGB(255, 250, 240); }
        }

        public static IColor ForestGreen
        {
            get { return new ColorSRGB(34, 139, 34); }
        }

        public static IColor Fuchsia
        {
            // Same components as Magenta.
            get { return new ColorSRGB(255, 0, 255); }
        }

        public static IColor Gainsboro
        {
            get { return new ColorSRGB(220, 220, 220); }
        }

        public static IColor GhostWhite
        {
            get { return new ColorSRGB(248, 248, 255); }
        }

        public static IColor Gold
        {
            get { return new ColorSRGB(255, 215, 0); }
        }

        public static IColor Goldenrod
        {
            get { return new ColorSRGB(218, 165, 32); }
        }

        public static IColor Gray
        {
            // Mid-level gray uses 128 in every channel. Silver (192) and DarkGray (169) are
            // lighter, and DimGray (105) is darker.
            get { return new ColorSRGB(128, 128, 128); }
        }

        public static IColor Green
        {
            // Green is half-level (0, 128, 0); the full-level green channel is Lime.
            get { return new ColorSRGB(0, 128, 0); }
        }

        public static IColor GreenYellow
        {
            get { return new ColorSRGB(173, 255, 47); }
        }

        public static IColor Honeydew
        {
            get { return new ColorSRGB(240, 255, 240); }
        }

        public static IColor HotPink
        {
            get { return new ColorSRGB(255, 105, 180); }
        }

        /// <summary>
        /// Chartreuse and Chocolate sit out of alphabetical order. Declaration order has no effect
        /// on FromName, which looks properties up by name.
        /// </summary>
        public static IColor Chartreuse
        {
            get { return new ColorSRGB(127, 255, 0); }
        }

        public static IColor Chocolate
        {
            get { return new ColorSRGB(210, 105, 30); }
        }

        public static IColor IndianRed
        {
            get { return new ColorSRGB(205, 92, 92); }
        }

        public static IColor Indigo
        {
            get { return new ColorSRGB(75, 0, 130); }
        }

        public static IColor Ivory
        {
            get { return new ColorSRGB(255, 255, 240); }
        }

        public static IColor Khaki
        {
            get { return new ColorSRGB(240, 230, 140); }
        }

        public static IColor Lavender
        {
            get { return new ColorSRGB(230, 230, 250); }
        }

        public static IColor LavenderBlush
        {
            get { return new ColorSRGB(255, 240, 245); }
        }

        public static IColor LawnGreen
        {
            get { return new ColorSRGB(124, 252, 0); }
        }

        public static IColor LemonChiffon
        {
            get { return new ColorSRGB(255, 250, 205); }
        }

        public static IColor LightBlue
        {
            get { return new ColorSRGB(173, 216, 230); }
        }

        public static IColor LightCoral
        {
            get { return new ColorSRGB(240, 128, 128); }
        }

        public static IColor LightCyan
        {
            get { return new ColorSRGB(224, 255, 255); }
        }

        public static IColor LightGoldenrodYellow
        {
            get { return new ColorSRGB(250, 250, 210); }
        }

        public static IColor LightGray
        {
            // Components (211, 211, 211); LightGrey below returns this same property.
            get { return new ColorSRGB(211, 211, 211); }
        }

        public static IColor LightGrey
        {
            // Spelling alias: the call goes through the LightGray getter, so the components are
            // defined in one place, and FromName("LightGrey") still resolves to its own property.
            get { return LightGray; }
        }

        public static IColor LightGreen
        {
            get { return new ColorSRGB(144, 238, 144); }
        }

        public static IColor LightPink
        {
            get { return new ColorSRGB(255, 182, 193); }
        }

        public static IColor LightSalmon
        {
            get { return new ColorSRGB(255, 160, 122); }
        }

        public static IColor LightSeaGreen
        {
            get { return new ColorSRGB(32, 178, 170); }
        }

        public static IColor LightSkyBlue
        {
            get { return new ColorSRGB(135, 206, 250); }
        }

        public static IColor LightSlateGray
        {
            get { return new ColorSRGB(119, 136, 153); }
        }

        public static IColor LightSteelBlue
        {
            get { return new ColorSRGB(176, 196, 222); }
        }

        public static IColor LightYellow
        {
            get { return new ColorSRGB(255, 255, 224); }
        }

        public static IColor Lime
        {
            // Full-level green (0, 255, 0), unlike Green.
            get { return new ColorSRGB(0, 255, 0); }
        }

        public static IColor LimeGreen
        {
            get { return new ColorSRGB(50, 205, 50); }
        }

        public static IColor Linen
        {
            get { return new ColorSRGB(250, 240, 230); }
        }

        public static IColor Magenta
        {
            // Magenta (255, 0, 255) matches Fuchsia.
            get { return new ColorSRGB(255, 0, 255); }
        }

        public static IColor Maroon
        {
            get { return new ColorSRGB(128, 0, 0); }
        }

        public static IColor MediumAquamarine
        {
            get { return new ColorSRGB(102, 205, 170); }
        }

        public static IColor MediumBlue
        {
            get { return new ColorSRGB(0, 0, 205); }
        }

        public static IColor MediumOrchid
        {
            get { return new ColorSRGB(186, 85, 211); }
        }

        public static IColor MediumPurple
        {
            get { return new ColorSRGB(147, 112, 219); }
        }

        public static IColor MediumSeaGreen
        {
            get { return new ColorSRGB(60, 179, 113); }
        }

        public static IColor MediumSlateBlue
        {
            get { return new ColorSRGB(123, 104, 238); }
        }

        public static IColor MediumSpringGreen
        {
            get { return new ColorSRGB(0, 250, 154); }
        }

        public static IColor MediumTurquoise
        {
            get { return new ColorSRGB(72, 209, 204); }
        }

        public static IColor MediumVioletRed
        {
            get { return new ColorSRGB(199, 21, 133); }
        }

        public static IColor MidnightBlue
        {
            get { return new ColorSRGB(25, 25, 112); }
        }

        public static IColor MintCream
        {
            get { return new ColorSRGB(245, 255, 250); }
        }

        public static IColor MistyRose
        {
            get { return new ColorSRGB(255, 228, 225); }
        }

        public static IColor Moccasin
        {
            get { return new ColorSRGB(255, 228, 181); }
        }

        public static IColor NavajoWhite
        {
            get { return new ColorSRGB(255, 222, 173); }
        }

        public static IColor Navy
        {
            // Navy (0, 0, 128) uses half the blue level of Blue (0, 0, 255).
            get { return new ColorSRGB(0, 0, 128); }
        }

        public static IColor OldLace
        {
            get { return new ColorSRGB(253, 245, 230); }
        }

        public static IColor Olive
        {
            get { return new ColorSRGB(128, 128, 0); }
        }

        public static IColor OliveDrab
        {
            get { return new ColorSRGB(107, 142, 35); }
        }

        public static IColor Orange
        {
            get { return new ColorSRGB(255, 165, 0); }
        }

        public static IColor OrangeRed
        {
            get { return new ColorSRGB(255, 69, 0); }
        }

        public static IColor Orchid
        {
            get { return new ColorSRGB(218, 112, 214); }
        }

        public static IColor PaleGoldenrod
        {
            get { return new ColorSRGB(238, 232, 170); }
        }

        public static IColor PaleGreen
        {
            get { return new ColorSRGB(152, 251, 152); }
        }

        public static IColor PaleTurquoise
        {
            get { return new ColorSRGB(175, 238, 238); }
        }

        public static IColor PaleVioletRed
        {
            get { return new ColorSRGB(219, 112, 147); }
        }

        public static IColor PapayaWhip
        {
            get { return new ColorSRGB(255, 239, 213); }
        }

        public static IColor PeachPuff
        {
            get { return new ColorSRGB(255, 218, 185); }
        }

        public static IColor Peru
        {
            get { return new ColorSRGB(205, 133, 63); }
        }

        public static IColor Pink
        {
            get { return new ColorSRGB(255, 192, 203); }
        }

        public static IColor Plum
        {
            get { return new ColorSRGB(221, 160, 221); }
        }

        public static IColor PowderBlue
        {
            get { return new ColorSRGB(176, 224, 230); }
        }

        public static IColor Purple
        {
            get { return new ColorSRGB(128, 0, 128); }
        }

        public static IColor Red
        {
            // Red (255, 0, 0) uses the same single-channel pattern as Lime and Blue.
            get { return new ColorSRGB(255, 0, 0); }
        }

        public static IColor RosyBrown
        {
            get { return new ColorSRGB(188, 143, 143); }
        }

        public static IColor RoyalBlue
        {
            get { return new ColorSRGB(65, 105, 225); }
        }

        public static IColor SaddleBrown
        {
            get { return new ColorSRGB(139, 69, 19); }
        }

        public static IColor Salmon
        {
            get { return new ColorSRGB(250, 128, 114); }
        }

        public static IColor SandyBrown
        {
            get { return new ColorSRGB(244, 164, 96); }
        }

        public static IColor SeaGreen
        {
            get { return new ColorSRGB(46, 139, 87); }
        }

        public static IColor SeaShell
        {
            get { return new ColorSRGB(255, 245, 238); }
        }

        public static IColor Sienna
        {
            get { return new ColorSRGB(160, 82, 45); }
        }

        public static IColor Silver
        {
            // Silver (192, 192, 192) is lighter than both Gray (128) and DarkGray (169).
            get { return new ColorSRGB(192, 192, 192); }
        }

        public static IColor SkyBlue
        {
            get { return new ColorSRGB(135, 206, 235); }
        }

        public static IColor SlateBlue
        {
            get { return new ColorSRGB(106, 90, 205); }
        }

        public static IColor SlateGray
        {
            get { return new ColorSRGB(112, 128, 144); }
        }

        public static IColor Snow
        {
            get { return new ColorSRGB(255, 250, 250); }
        }

        public static IColor SpringGreen
        {
            get { return new ColorSRGB(0, 255, 127); }
        }

        public static IColor SteelBlue
        {
            get { return new ColorSRGB(70, 130, 180); }
        }

        public static IColor Tan
        {
            get { return new ColorSRGB(210, 180, 140); }
        }

        public static IColor Teal
        {
            get { return new ColorSRGB(0, 128, 128); }
        }

        public static IColor Thistle
        {
            get { return new ColorSRGB(216, 191, 216); }
        }

        public static IColor Tomato
        {
            get { return new ColorSRGB(255, 99, 71); }
        }

        public static IColor Turquoise
        {
            get { return new ColorSRGB(64, 224, 208); }
        }

        public static IColor Violet
        {
            get { return new ColorSRGB(238, 130, 238); }
        }

        public static IColor Wheat
        {
            get { return new ColorSRGB(245, 222, 179); }
        }

        public static IColor White
        {
            // All three components are 255, the highest value used in this table.
            get { return new ColorSRGB(255, 255, 255); }
        }

        public static IColor WhiteSmoke
        {
            get { return new ColorSRGB(245, 245, 245); }
        }

        public static IColor Yellow
        {
            get { return new ColorSRGB(255, 255, 0); }
        }

        public static IColor YellowGreen
        {
            get { return new ColorSRGB(154, 205, 50); }
        }

        /// <summary>
        /// Resolves a color by its property name. For example, FromName("Gray") finds the Gray
        /// property and invokes its getter with a null target, because it is static, giving (128,
        /// 128, 128). Unknown names throw ArgumentException.
        /// </summary>
        public static IColor FromName(string name)
        {
            // Without BindingFlags.IgnoreCase the match is case-sensitive, so "gray" fails where
            // "Gray" succeeds. A null name makes GetProperty throw ArgumentNullException before
            // the custom exception.
            PropertyInfo p = (typeof(Colors)).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            // FromName is a method, not a property, so passing "FromName" also ends in the
            // ArgumentException. Every property here is typed IColor, so the "as" cast yields the
            // color.
            if (p != null)
                return p.GetValue(null, null) as IColor;

            // Reached only when no public static property has exactly this name.
            throw new System.ArgumentException("Unknown color name.", "name");
        }
    }
}
