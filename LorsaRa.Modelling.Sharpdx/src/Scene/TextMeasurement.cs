/*
 * Measures text with Direct3D 9 fonts from a FontProvider and converts the pixel size to meters.
 * It owns the provider and disposes it.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using SharpDX.Direct3D9;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Sharpdx.Scene
{
    public class TextMeasurement<V> : ITextMeasurement<V>, IDisposable where V : struct, IVector<V, double>
    {
        #region Fields

        double _pixelToMeterRatio;
        FontProvider _fontProvider;

        #endregion

        #region Constructors

        public TextMeasurement(FontProvider fontProvider)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(fontProvider, "fontProvider");

            _fontProvider = fontProvider;
            // DPI times 100 / 2.54 gives dots per meter, and the ratio is its inverse: at 96 DPI
            // that is about 3779.5 pixels per meter, so one pixel is about 0.000265 m.
            _pixelToMeterRatio = 1.0 / (fontProvider.DPI * 100.0 / 2.54);
        }

        #endregion

        #region ITextMeasurement implementation

        public Size2 Measure(TextNode<V> textNode, double dpi = 0)
        {
            return Measure(textNode.Value, textNode.Material, dpi);
        }

        public Size2 Measure(string text, TextMaterial<V> material, double dpi = 0.0)
        {
            var font = _fontProvider.GetFont(material, dpi);

            // A missing font, or null or empty text, measures as zero.
            if (font == null || string.IsNullOrEmpty(text))
                return Size2.Zero;

            double pixelToMeterRatio = _pixelToMeterRatio;

            // A dpi of 0 keeps the provider's DPI; any other value overrides it for this call
            // only.
            if (dpi != 0.0)
                pixelToMeterRatio = 1.0 / (dpi * 100.0 / 2.54);

            // Measured without a sprite and with FontDrawFlags.None, giving the text's pixel
            // rectangle.
            SharpDX.Rectangle sharpDxSize = font.MeasureText(null, text, FontDrawFlags.None);

            return new Size2(sharpDxSize.Width * pixelToMeterRatio, sharpDxSize.Height * pixelToMeterRatio);
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // Nulling the field makes a second Dispose call do nothing.
            if (_fontProvider != null)
            {
                _fontProvider.Dispose();
                _fontProvider = null;
            }
        }

        #endregion
    }
}
