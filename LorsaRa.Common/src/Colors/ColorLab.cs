/*
 * Stores a color in CIE L*a*b* as lightness, a and b doubles, with chroma and hue angle derived as
 * the polar form of a and b. Conversion to and from scRGB passes through XYZ and normalizes
 * against the white in ColorHelper.TristimulusReference. The indexer maps components from
 * ColorComponents to properties in the same way ColorHSL does. Setting chroma or hue rewrites a
 * and b through SetComponents while the other polar value is kept.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Colors
{
	public struct ColorLab : IColorScRGBWritable
	{
		public static readonly DoubleColorComponent CIE_LComponent;
		public static readonly DoubleColorComponent CIE_aComponent;
		public static readonly DoubleColorComponent CIE_bComponent;
		public static readonly DoubleColorComponent CIE_CabComponent;
		public static readonly DoubleColorComponent CIE_HabDegComponent;

		private static IList<IColorComponent> _colorComponents;

		static ColorLab()
		{
			// Lightness, a and b accept any double but carry narrower recommended ranges of 0..100
			// and ±200; chroma has 0 as its lower bound.
			byte recommendedDecimals = 1;
			CIE_LComponent = new DoubleColorComponent("lc", Collections.ResourceValue<string>.GetValue("ColorComponent_L"), double.MinValue, double.MaxValue, 0, 100, recommendedDecimals);
			CIE_aComponent = new DoubleColorComponent("a", Collections.ResourceValue<string>.GetValue("ColorComponent_CIE_a"), double.MinValue, double.MaxValue, -200, 200, recommendedDecimals);
			CIE_bComponent = new DoubleColorComponent("b", Collections.ResourceValue<string>.GetValue("ColorComponent_CIE_b"), double.MinValue, double.MaxValue, -200, 200, recommendedDecimals);
			CIE_CabComponent = new DoubleColorComponent("C", Collections.ResourceValue<string>.GetValue("ColorComponent_SC"), 0, double.MaxValue, 0, 200, recommendedDecimals);
			CIE_HabDegComponent = new DoubleColorComponent("h", (Collections.ResourceValue<string>.GetValue("ColorComponent_H")) + " °", 0, 360, recommendedDecimals);

			_colorComponents = new IColorComponent[]
			{
				CIE_LComponent,
				CIE_aComponent,
				CIE_bComponent,
				CIE_CabComponent,
				CIE_HabDegComponent
			};
		}

		private double _CIE_L;
		private double _CIE_a;
		private double _CIE_b;

		public ColorLab(double CIE_L, double CIE_a, double CIE_b, bool isLab)
		{
			// The fields must be assigned before the struct's property setters can run.
			_CIE_L = _CIE_a = _CIE_b = 0;

			this.CIE_L = CIE_L;

			// With isLab false, the two later arguments are chroma and hue in degrees, not a and
			// b.
			if (isLab)
			{
				this.CIE_a = CIE_a;
				this.CIE_b = CIE_b;
			}
			else
			{
				SetComponents(CIE_a, CIE_b);
			}
		}

		public ColorLab(ColorScRGB colorScRGB)
			: this(0, 0, 0, true)
		{
			ColorScRGB = colorScRGB;
		}

		public ColorLab(ColorXYZ colorXYZ)
			: this(0, 0, 0, true)
		{
			ColorXYZ = colorXYZ;
		}

		public static ColorLab MaxTristimulus
		{
			// Built anew on each read from the current reference white's XYZ, so it follows
			// changes to ColorHelper.TristimulusReference.
			get { return new ColorLab(ColorHelper.TristimulusReference.Color); }
		}

		public double CIE_L
		{
			get { return _CIE_L; }
			set
			{
				CIE_LComponent.ValidateValue(value);

				_CIE_L = value;
			}
		}

		public double CIE_a
		{
			get { return _CIE_a; }
			set
			{
				CIE_aComponent.ValidateValue(value);

				_CIE_a = value;
			}
		}

		public double CIE_b
		{
			get { return _CIE_b; }
			set
			{
				CIE_bComponent.ValidateValue(value);

				_CIE_b = value;
			}
		}

		public double CIE_Cab
		{
			// Example: a 3 and b 4 give chroma 5.
			get { return Math.Sqrt(Math.Pow(CIE_a, 2) + Math.Pow(CIE_b, 2)); }
			set { SetComponents(value, CIE_HabDeg); }
		}

		public double CIE_HabDeg
		{
			get
			{
				double rad = Math.Atan2(CIE_b, CIE_a);

				// Atan2 returns a value in (-π, π], and adding 2π maps negatives into [0, 2π). So
				// a 0, b -1 gives 270 degrees rather than -90, and a and b both 0 give 0.
				if (rad < 0)
				{
					rad += 2 * Math.PI;
				}

				double degrees = rad * (180 / Math.PI);

				return degrees;
			}
			set { SetComponents(CIE_Cab, value); }
		}

		public ColorXYZ ColorXYZ
		{
			get { return GetColorXYZ(ColorHelper.TristimulusReference); }
			set { SetColorXYZ(value, ColorHelper.TristimulusReference); }
		}

		public void SetComponents(double CIE_Cab, double CIE_HabDeg)
		{
			CIE_CabComponent.ValidateValue(CIE_Cab);
			CIE_HabDegComponent.ValidateValue(CIE_HabDeg);

			// Example: chroma 5 at 90 degrees gives b 5 and an a near 0, with cosine rounding
			// leaving a tiny non-zero value.
			double CIE_HabRad = CIE_HabDeg * Math.PI / 180.0;

			CIE_a = CIE_Cab * Math.Cos(CIE_HabRad);
			CIE_b = CIE_Cab * Math.Sin(CIE_HabRad);
		}

		public ColorXYZ GetColorXYZ(XYZTristimulusReference reference)
		{
			// Inverts the Lab formulas. For L 100 with a and b at 0, all three f values are 1;
			// Correct then adjusts each one before it is scaled by the matching white-point
			// coordinate.
			double fy = (CIE_L + 16) / 116;
			double fx = (CIE_a / 500) + fy;
			double fz = fy - (CIE_b / 200);

			ColorXYZ.Correct(ref fx, true);
			ColorXYZ.Correct(ref fy, true);
			ColorXYZ.Correct(ref fz, true);

			double CIE_X = fx * ColorHelper.TristimulusReference.Color.X;
			double CIE_Y = fy * ColorHelper.TristimulusReference.Color.Y;
			double CIE_Z = fz * ColorHelper.TristimulusReference.Color.Z;

			return new ColorXYZ(CIE_X, CIE_Y, CIE_Z, true);
		}

		public void SetColorXYZ(ColorXYZ color, XYZTristimulusReference reference)
		{
			// Each coordinate is first taken relative to the reference white, so the white itself
			// gives ratios of 1.
			double fx = color.X / ColorHelper.TristimulusReference.Color.X;
			double fy = color.Y / ColorHelper.TristimulusReference.Color.Y;
			double fz = color.Z / ColorHelper.TristimulusReference.Color.Z;

			ColorXYZ.Correct(ref fx, false);
			ColorXYZ.Correct(ref fy, false);
			ColorXYZ.Correct(ref fz, false);

			// Lab is read from the corrected ratios: L from y alone, a from x against y, and b
			// from y against z.
			CIE_L = 116 * fy - 16;
			CIE_a = 500 * (fx - fy);
			CIE_b = 200 * (fy - fz);
		}


		#region IColorScRGBWritable Members

		public ColorScRGB ColorScRGB
		{
			// Both directions go through XYZ, and ColorXYZ handles the scRGB side.
			get { return GetColorXYZ(ColorScRGB.TristimulusReference).ColorScRGB; }
			set { SetColorXYZ(new ColorXYZ(value), ColorScRGB.TristimulusReference); }
		}

		#endregion

		#region IColor Members

		public object this[IColorComponent colorComponent]
		{
			get
			{
				ColorHelper.Validate(colorComponent, ColorComponents);

				if (colorComponent == CIE_LComponent)
				{
					return CIE_L;
				}
				else if (colorComponent == CIE_aComponent)
				{
					return CIE_a;
				}
				else if (colorComponent == CIE_bComponent)
				{
					return CIE_b;
				}
				else if (colorComponent == CIE_CabComponent)
				{
					return CIE_Cab;
				}

				// Membership was validated above, so the remaining component is the hue.
				return CIE_HabDeg;
			}
			set
			{
				ColorHelper.Validate(colorComponent, ColorComponents);
				// Type and range are checked before the unboxing casts below.
				colorComponent.ValidateValue(value);

				if (colorComponent == CIE_LComponent)
				{
					CIE_L = (double)value;
				}
				else if (colorComponent == CIE_aComponent)
				{
					CIE_a = (double)value;
				}
				else if (colorComponent == CIE_bComponent)
				{
					CIE_b = (double)value;
				}
				else if (colorComponent == CIE_CabComponent)
				{
					CIE_Cab = (double)value;
				}
				else
				{
					CIE_HabDeg = (double)value;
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
