// Stand-in for SharpDX.Direct3D9: a font that measures its text with GDI+ and draws nothing.
using System;
using System.Drawing;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
    public struct FontDescription
    {
        public int Height;
        public FontWeight Weight;
        public bool Italic;
        public string FaceName;
    }

    public class Sprite : ComObject { }

    public class Font : ComObject
    {
        public Font(Device device, FontDescription fontDescription) { Description = fontDescription; }

        public Font(Device device, int height, int width, FontWeight weight, int mipLevels, bool isItalic, FontCharacterSet characterSet, FontPrecision precision, FontQuality quality, FontPitchAndFamily pitchAndFamily, string faceName)
            : this(device, new FontDescription { Height = height, Weight = weight, Italic = isItalic, FaceName = faceName })
        { }

        public Font(Device device, System.Drawing.Font font)
            : this(device, new FontDescription { Height = (int)Math.Round(font.GetHeight(96f)), Weight = font.Bold ? FontWeight.Bold : FontWeight.Normal, Italic = font.Italic, FaceName = font.Name })
        { }

        public FontDescription Description { get; }

        /// <summary>
        /// Ignores the sprite and the flags and treats Semibold and heavier as bold, the rest as
        /// regular, where D3DX uses the exact weight.
        /// </summary>
        public RawRectangle MeasureText(Sprite sprite, string text, FontDrawFlags drawFlags)
        {
            var style = (Description.Weight >= FontWeight.Semibold ? FontStyle.Bold : FontStyle.Regular) | (Description.Italic ? FontStyle.Italic : FontStyle.Regular);
            using (var font = new System.Drawing.Font(Description.FaceName, Math.Max(Description.Height, 1), style, GraphicsUnit.Pixel))
            using (var image = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(image))
            {
                var size = graphics.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                return new RawRectangle(0, 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }

        /// <summary>
        /// Draws nothing; returns the measured height, as D3DX returns the height of the text.
        /// </summary>
        public int DrawText(Sprite sprite, string text, int x, int y, RawColorBGRA color) => MeasureText(sprite, text, FontDrawFlags.None).Bottom;

        public void OnLostDevice() { }
        public void OnResetDevice() { }
    }
}
