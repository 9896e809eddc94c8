/*
 * Measures how large a text string renders in WPF and returns the size in meters. Measure turns
 * the font size into an em size with a helper and clamps it to a maximum. It then resolves a font
 * family, reusing the last one it resolved when the requested name matches case-insensitively, and
 * otherwise falls back to a family loaded once from the constructor's fallback name. A Typeface
 * and FormattedText are built, and their width and height are scaled by a points-to-meter factor.
 * Any exception is logged and gives a zero size.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using System.Windows;
using System.Windows.Media;
using AMhelper = LorsaRa.Math.Helper;
using FontStyles = LorsaRa.Modelling.Materials.FontStyles;
using FontWeights = LorsaRa.Modelling.Materials.FontWeights;

namespace LorsaRa.Modelling.WPF.Scene
{
	public class TextMeasurement : ITextMeasurement
	{
		/// <summary>
		/// Ceiling for the em size passed to FormattedText; larger computed values are clamped to
		/// it and logged.
		/// </summary>
		private const double MaxEmSize = 35791.0;

		private FontFamily _lastUsedFontFamily;
		private FontFamily _fallbackFontFamily;
		private string _fallbackFont;

		public TextMeasurement(string fallbackFont)
		{
			_fallbackFont = fallbackFont;
		}

        public Size2 Measure(string text, string fontFamily, double fontSize, FontWeights fontWeight, FontStyles fontStyle, double dpi = 0.0, double fontRatio = 1.0)
		{
			// Empty or null text, or a size of zero or less, returns a zero size without touching
			// WPF.
			if (string.IsNullOrEmpty(text) || fontSize <= 0)
				return Size2.Zero;

			try
			{
                double emSize = WPF.Helper.ComputeEmSize(fontSize);
                if (emSize > MaxEmSize)
                {
                    emSize = MaxEmSize;
					ApplicationLog.Instance.AddEntry(string.Format("Em size is too big:{0}.", emSize));
				}

				FontFamily fontFamilyWPF;
				// Cache hit only when the requested name equals the cached family's Source,
				// ignoring case; otherwise the helper resolves it again.
				if (_lastUsedFontFamily != null && string.Equals(_lastUsedFontFamily.Source, fontFamily, System.StringComparison.InvariantCultureIgnoreCase))
					fontFamilyWPF = _lastUsedFontFamily;
				else
					fontFamilyWPF = WPF.Helper.GetFontFamily(fontFamily);
                if (fontFamilyWPF == null)
                {
					// The fallback family is resolved on first need; if resolving gives null, the
					// field stays null and is retried on the next call.
					if (_fallbackFontFamily == null)
						_fallbackFontFamily = WPF.Helper.GetFontFamily(_fallbackFont);

					fontFamilyWPF = _fallbackFontFamily;
                    if (fontFamilyWPF == null)
						return Size2.Zero;
				}
				else
					_lastUsedFontFamily = fontFamilyWPF;

                var fontStretch = System.Windows.FontStretches.Normal;
                Typeface typefaceWPF = new Typeface(fontFamilyWPF, WPF.Helper.Convert(fontStyle), WPF.Helper.Convert(fontWeight), fontStretch);
                // Pixels per dip is fixed at 1.0, so Width and Height are in device-independent
                // units before conversion.
                FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typefaceWPF, emSize, Brushes.Black, 1.0);

                double textWidth = formattedText.Width;
                double textHeight = formattedText.Height;
                
				var textWidthMeter = textWidth * Common.Helper.WPFPointToMeter;
				var textHeightMeter =textHeight * Common.Helper.WPFPointToMeter;

				return new Size2(textWidthMeter, textHeightMeter);
			}
			catch(System.Exception e)
            {
				ApplicationLog.Instance.AddException(e);
				return Size2.Zero;
			}
		}
	}
}
