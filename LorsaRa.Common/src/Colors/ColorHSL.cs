/*
 * Stores a color as hue, saturation and lightness doubles and converts it to and from scRGB. Hue
 * is held as a fraction of a full turn, as the ±1/3 offsets and the wrap at 1 in the scRGB getter
 * show. HDeg and the byte properties offer other scales through the components' Convert methods.
 * Every setter validates against its component, and the indexer maps a component object from
 * ColorComponents to the matching property.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Colors
{
	/// <summary>
	/// http://en.wikipedia.org/wiki/HSL_and_HSV
	/// </summary>
	public struct ColorHSL : IColorScRGBWritable, IColor
	{
		public static readonly DoubleColorComponent HComponent = new DoubleColorComponent("H", Collections.ResourceValue<string>.GetValue("ColorComponent_H"));
		public static readonly DoubleColorComponent SComponent = new DoubleColorComponent("S", Collections.ResourceValue<string>.GetValue("ColorComponent_SC"));
		public static readonly DoubleColorComponent LComponent = new DoubleColorComponent("L", Collections.ResourceValue<string>.GetValue("ColorComponent_L"));

		public static readonly DoubleColorComponent HDegComponent = new DoubleColorComponent("H", (Collections.ResourceValue<string>.GetValue("ColorComponent_H")) + " °", 0, 360, 1);

		public static readonly ByteColorComponent HByteComponent = new ByteColorComponent("H", Collections.ResourceValue<string>.GetValue("ColorComponent_H"));
		public static readonly ByteColorComponent SByteComponent = new ByteColorComponent("S", Collections.ResourceValue<string>.GetValue("ColorComponent_SC"));
		public static readonly ByteColorComponent LByteComponent = new ByteColorComponent("L", Collections.ResourceValue<string>.GetValue("ColorComponent_L"));

		/// <summary>
		/// Shared by all instances; the indexer rejects any component not in this list.
		/// </summary>
		private static IList<IColorComponent> _colorComponents;

		static ColorHSL()
		{
			_colorComponents = new IColorComponent[]
			{
				HComponent,
				SComponent,
				LComponent,
				HDegComponent,
				HByteComponent,
				SByteComponent,
				LByteComponent
			};
		}


		private double _h;
		private double _s;
		private double _l;

		public ColorHSL(double h, double s, double l)
		{
			// A struct constructor must assign every field before it may call the property
			// setters.
			_h = _s = _l = 0;

			H = h;
			S = s;
			L = l;
		}

		public ColorHSL(ColorScRGB colorScRGB)
			: this(0, 0, 0)
		{
			ColorScRGB = colorScRGB;
		}

		public double H
		{
			get { return _h; }
			set
			{
				HComponent.ValidateValue(value);
				_h = value;
			}
		}

		public byte HByte
		{
			get { return HComponent.Convert(H, HByteComponent); }
			set { H = HByteComponent.Convert(value, HComponent); }
		}

		public double HDeg
		{
			get { return HComponent.Convert(H, HDegComponent); }
			set { H = HDegComponent.Convert(value, HComponent); }
		}

		public double S
		{
			get { return _s; }
			set
			{
				SComponent.ValidateValue(value);
				_s = value;
			}
		}

		public byte SByte
		{
			get { return SComponent.Convert(S, SByteComponent); }
			set { S = SByteComponent.Convert(value, SComponent); }
		}

		public double L
		{
			get { return _l; }
			set
			{
				LComponent.ValidateValue(value);
				_l = value;
			}
		}

		public byte LByte
		{
			get { return LComponent.Convert(L, LByteComponent); }
			set { L = LByteComponent.Convert(value, LComponent); }
		}


		#region IColorScRGBWritable Members

		public ColorScRGB ColorScRGB
		{
			get
			{
				double r = 0;
				double g = 0;
				double b = 0;

				// Lightness at or below 0 leaves all three channels at 0, which is black.
				if (L > 0)
				{
					if (S == 0)
					{
						r = g = b = L;
					}
					else
					{
						double q = (L <= 0.5) ? L * (1 + S) : L + S - L * S;
						double p = 2 * L - q;

						// Shifting the hue by +1/3, 0 and -1/3 gives the sampling points for red,
						// green and blue.
						double[] t = new double[] { H + 0.3333333333333333, H, H - 0.3333333333333333 };
						double[] c = new double[3];

						for (int i = 0; i < 3; i++)
						{
							if (t[i] < 0)
							{
								t[i] += 1.0;
							}
							if (t[i] > 1)
							{
								t[i] -= 1.0;
							}

							// Piecewise ramp: rises from p to q over the first sixth, stays at q
							// until one half, falls back to p by two thirds, then stays at p.
							// Example: H 0, S 1, L 0.5 give q 1, p 0 and t {1/3, 0, 2/3}, so red
							// takes q while green and blue take p, giving (1, 0, 0).
							if ((6 * t[i]) < 1)
							{
								c[i] = p + ((q - p) * t[i] * 6);
							}
							else if ((2 * t[i]) < 1)
							{
								c[i] = q;
							}
							else if ((3 * t[i]) < 2)
							{
								c[i] = p + (q - p) * (0.6666666666666666 - t[i]) * 6;
							}
							else
							{
								c[i] = p;
							}
						}

						r = c[0];
						g = c[1];
						b = c[2];
					}
				}

				return new ColorScRGB((float)r, (float)g, (float)b);
			}
			set
			{
				double r = value.R;
				double g = value.G;
				double b = value.B;

				double min = Math.Min(Math.Min(r, g), b);
				double max = Math.Max(Math.Max(r, g), b);

				double delta = max - min;
				double sum = max + min;

				double l = sum / 2;
				// scRGB channels may lie outside 0..1, so lightness is clamped according to the
				// global ColorConversionOutOfRangeMode before the validating setter sees it.
				LComponent.FixValue(ref l, ColorHelper.ColorConversionOutOfRangeMode);
				L = l;

				// Equal channels mean a gray, so hue and saturation are both set to 0.
				if (delta == 0)
				{
					HDeg = 0;
					S = 0;
				}
				else
				{
					if (max == r)
					{
						double b2 = 0;

						// Adding 360 when green is below blue keeps the hue non-negative. Example:
						// r 1, g 0, b 0.5 give delta 1 and 60 * -0.5 + 360 = 330.
						if (g < b)
						{
							b2 = 360;
						}

						HDeg = 60 * (g - b) / delta + b2;
					}
					else if (max == g)
					{
						HDeg = 60 * (b - r) / delta + 120;
					}
					else if (max == b)
					{
						HDeg = 60 * (r - g) / delta + 240;
					}

					double s;
					// Saturation is delta over sum at or below half lightness, and delta over (2 -
					// sum) above it. For pure red the sum is 1, so s = 1.
					if (L <= 0.5)
					{
						s = delta / sum;
					}
					else
					{
						s = delta / (2 - sum);
					}

					SComponent.FixValue(ref s, ColorHelper.ColorConversionOutOfRangeMode);
					S = s;
				}
			}
		}

		#endregion

		#region IColor Members

		public object this[IColorComponent colorComponent]
		{
			get
			{
				ColorHelper.Validate(colorComponent, ColorComponents);

				if (colorComponent == HComponent)
				{
					return H;
				}
				else if (colorComponent == SComponent)
				{
					return S;
				}
				else if (colorComponent == LComponent)
				{
					return L;
				}
				else if (colorComponent == HDegComponent)
				{
					return HDeg;
				}
				else if (colorComponent == HByteComponent)
				{
					return HByte;
				}
				else if (colorComponent == SByteComponent)
				{
					return SByte;
				}

				// Validate has already confirmed membership, so the only component left at this
				// point is LByteComponent.
				return LByte;
			}
			set
			{
				ColorHelper.Validate(colorComponent, ColorComponents);
				// The component's own type and range check runs before the casts, so the unboxing
				// below matches the component's value type.
				colorComponent.ValidateValue(value);

				if (colorComponent == HComponent)
				{
					H = (double)value;
				}
				else if (colorComponent == SComponent)
				{
					S = (double)value;
				}
				else if (colorComponent == LComponent)
				{
					L = (double)value;
				}
				else if (colorComponent == HDegComponent)
				{
					HDeg = (double)value;
				}
				else if (colorComponent == HByteComponent)
				{
					HByte = (byte)value;
				}
				else if (colorComponent == SByteComponent)
				{
					SByte = (byte)value;
				}
				else
				{
					LByte = (byte)value;
				}
			}
		}

		public System.Collections.Generic.IList<IColorComponent> ColorComponents
		{
			get { return _colorComponents; }
		}

		#endregion
	}
}
