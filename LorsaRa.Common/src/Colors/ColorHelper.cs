/*
 * Static helpers for colors. It holds the global white-point reference and the out-of-range mode
 * that other color types read. It also provides a contrast-color picker that works in Lab, a
 * component membership check used by the color indexers, and extension methods that pull an alpha
 * and an scRGB or sRGB value out of supported IColor values. The Testing region holds assertions
 * that throw on a mismatch.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Colors
{
	public static class ColorHelper
	{
		/// <summary>
		/// ColorLab reads this for its XYZ conversions and for MaxTristimulus. Because it is a
		/// mutable static field, a change affects all later conversions.
		/// </summary>
		public static XYZTristimulusReference TristimulusReference = XYZTristimulusReference.GetTristimulus(XYZTristimulusReference.Observers.CIE_1931_2Deg, XYZTristimulusReference.Illuminants.D65);
		/// <summary>
		/// ColorHSL's scRGB setter reads this to decide which bounds are clamped before validation.
		/// </summary>
		public static ColorConversionOutOfRangeModes ColorConversionOutOfRangeMode = ColorConversionOutOfRangeModes.FixAll;

		/// <summary>
		/// Each threshold is a fraction in [0, 1) of the reference white's value for that Lab
		/// quantity. A threshold of 0 keeps the source color's own value, and at least one
		/// threshold must be non-zero.
		/// </summary>
		public static ColorScRGB GetContrastColor(ColorScRGB colorFrom, double contrastThresholdCIE_L, double contrastThresholdCIE_Cab, double contrastThresholdCIE_HabDeg)
		{
			if ((contrastThresholdCIE_L < 0) || (contrastThresholdCIE_L >= 1))
			{
				throw new ArgumentOutOfRangeException("contrastThresholdCIE_L", contrastThresholdCIE_L, "Must be from range <0, 1).");
			}

			if ((contrastThresholdCIE_Cab < 0) || (contrastThresholdCIE_Cab >= 1))
			{
				throw new ArgumentOutOfRangeException("contrastThresholdCIE_Cab", contrastThresholdCIE_Cab, "Must be from range <0, 1).");
			}

			if ((contrastThresholdCIE_HabDeg < 0) || (contrastThresholdCIE_HabDeg >= 1))
			{
				throw new ArgumentOutOfRangeException("contrastThresholdCIE_HabDeg", contrastThresholdCIE_HabDeg, "Must be from range <0, 1).");
			}

			if ((contrastThresholdCIE_L == 0) && (contrastThresholdCIE_Cab == 0) && (contrastThresholdCIE_HabDeg == 0))
			{
				throw new ArgumentOutOfRangeException("contrastThresholdCIE_*", "All contrastThresholdCIE_* cannot be 0.");
			}

			ColorLab colorLab = new ColorLab(colorFrom);

			double contrastCIE_L;
			double contrastCIE_C;
			double contrastCIE_Hab;

			if (contrastThresholdCIE_L == 0)
			{
				contrastCIE_L = colorLab.CIE_L;
			}
			else
			{
				// Values at or below the threshold flip to the maximum and all others flip to 0.
				// Example: with threshold 0.7 and a reference lightness of 100, lightness 60 gives
				// 100 and lightness 80 gives 0.
				double thresholdCIE_L = ColorLab.MaxTristimulus.CIE_L * contrastThresholdCIE_L;
				contrastCIE_L = (colorLab.CIE_L <= thresholdCIE_L) ? ColorLab.MaxTristimulus.CIE_L : 0;
			}

			if (contrastThresholdCIE_Cab == 0)
			{
				contrastCIE_C = colorLab.CIE_Cab;
			}
			else
			{
				double thresholdCIE_Cab = ColorLab.MaxTristimulus.CIE_Cab * contrastThresholdCIE_Cab;
				contrastCIE_C = (colorLab.CIE_Cab <= thresholdCIE_Cab) ? ColorLab.MaxTristimulus.CIE_Cab : 0;
			}

			if (contrastThresholdCIE_HabDeg == 0)
			{
				contrastCIE_Hab = colorLab.CIE_HabDeg;
			}
			else
			{
				double thresholdCIE_HabDeg = ColorLab.MaxTristimulus.CIE_HabDeg * contrastThresholdCIE_HabDeg;
				contrastCIE_Hab = (colorLab.CIE_HabDeg <= thresholdCIE_HabDeg) ? ColorLab.MaxTristimulus.CIE_HabDeg : 0;
			}

			// With isLab false, the second and third arguments are read as chroma and hue in
			// degrees.
			ColorLab contrastColorLab = new ColorLab(contrastCIE_L, contrastCIE_C, contrastCIE_Hab, false);

			return contrastColorLab.ColorScRGB;
		}

		public static ColorScRGB GetContrastColor(this ColorScRGB colorFrom)
		{
			return GetContrastColor(colorFrom, 0.7, 0.7, 0.7);
		}


		public static void Validate(IColorComponent colorComponent, IList<IColorComponent> colorComponents)
		{
			ValidationHelper.ValidateNonNullArgument(colorComponent, "colorComponent");
			ValidationHelper.ValidateNonNullArgument(colorComponents, "colorComponents");

			// Membership goes through the list's Contains, so only components held in the color
			// type's own list are accepted.
			if (!colorComponents.Contains(colorComponent))
			{
				throw new ArgumentException("Color component is not from colorComponents.", "colorComponent");
			}
		}


		public static void ToAScRGB(this IColor color, out double a, out ColorScRGB rgb)
		{
			// An AColor wrapper supplies the alpha, and its inner color must itself expose scRGB.
			// A bare IColorScRGB counts as opaque, with alpha 1.
			if (color is AColor)
			{
				AColor aColor = (AColor)color;

				if (aColor.Color is IColorScRGB)
				{
					a = aColor.A;
					rgb = (aColor.Color as IColorScRGB).ColorScRGB;
					return;
				}
				else
				{
					throw new ArgumentException("Color must be IColorScRGB.", "color.Color");
				}
			}

			else if (color is IColorScRGB)
			{
				a = 1;
				rgb = (color as IColorScRGB).ColorScRGB;
				return;
			}

			throw new ArgumentException("Color must be IColorScRGB.", "color");
		}

		public static void ToASRGB(this IColor color, out double a, out ColorSRGB rgb)
		{
			// A ColorSRGB is returned as it is, with no round trip through scRGB. Other colors go
			// through ToAScRGB and then the ColorSRGB scRGB setter.
			if (color is ColorSRGB)
			{
				a = 1;
				rgb = (ColorSRGB)color;
				return;
			}

			ColorScRGB scrgb;
			color.ToAScRGB(out a, out scrgb);
			rgb = new ColorSRGB() { ColorScRGB = scrgb };
		}

		public static ColorScRGB ToScRGB(this IColor color)
		{
			ColorScRGB scrgb;

			double a;

			// The alpha is read but dropped, so a wrapped color yields only its inner scRGB.
			color.ToAScRGB(out a, out scrgb);

			return scrgb;
		}


		#region Testing

		public static void AssertAreEqual(this ColorScRGB expected, ColorScRGB actual, double tolerance)
		{
			// The labels X1, X2 and X3 passed for R, G and B appear as the property in the failure
			// message.
			AssertAreEqual(expected.R, actual.R, tolerance, "X1");
			AssertAreEqual(expected.G, actual.G, tolerance, "X2");
			AssertAreEqual(expected.B, actual.B, tolerance, "X3");
		}

		public static void AssertAreEqual(this ColorSRGB expected, ColorSRGB actual)
		{
			// Without a tolerance the byte overload is chosen, so the channels are compared
			// exactly.
			AssertAreEqual(expected.R, actual.R, "X1");
			AssertAreEqual(expected.G, actual.G, "X2");
			AssertAreEqual(expected.B, actual.B, "X3");
		}

		public static void AssertAreEqual(this ColorSRGB expected, ColorSRGB actual, double tolerance)
		{
			AssertAreEqual(expected.R, actual.R, tolerance, "X1");
			AssertAreEqual(expected.G, actual.G, tolerance, "X2");
			AssertAreEqual(expected.B, actual.B, tolerance, "X3");
		}


		private static void AssertAreEqual(double expected, double actual, double tolerance, string propertyName)
		{
			// DoubleHelper.Equal decides equality within the tolerance; a mismatch throws a plain
			// Exception carrying both values.
			if (!(DoubleHelper.Equal(expected, actual, tolerance)))
			{
				throw new Exception(String.Format("Actual value ({0}) is different then expected value ({1}). Tolerance: {2}, Property: {3}.", actual, expected, tolerance, propertyName));
			}
		}

		private static void AssertAreEqual(byte expected, byte actual, string propertyName)
		{
			if (expected != actual)
			{
				throw new Exception(String.Format("Actual value ({0}) is different then expected value ({1}). Property: {2}.", actual, expected, propertyName));
			}
		}

		#endregion
	}
}
