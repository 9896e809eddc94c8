using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// CIE L*u*v* color
    /// </summary>
    public struct ColorLuv : IColor, IColorScRGBWritable, IColorScRGB
    {
        #region Static members

        /// <summary>
        /// The indexer compares these descriptors by reference, so each must stay a single shared
        /// static instance.
        /// </summary>
        public static readonly DoubleColorComponent CIE_LComponent    = new DoubleColorComponent("lc", ResourceValue<string>.GetValue("ColorComponent_L"), double.MinValue, double.MaxValue, 0.0, 100.0, 1);
        public static readonly DoubleColorComponent CIE_uComponent    = new DoubleColorComponent("u",  ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, -200, 200, 1);
        public static readonly DoubleColorComponent CIE_vComponent    = new DoubleColorComponent("v",  ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, -200, 200, 1);
        public static readonly DoubleColorComponent CIE_CuvComponent  = new DoubleColorComponent("C",  ResourceValue<string>.GetValue("ColorComponent_SC"), 0, double.MaxValue, 0, 200, 1);
        public static readonly DoubleColorComponent CIE_HuvDegComponent  = new DoubleColorComponent("h",  ResourceValue<string>.GetValue("ColorComponent_H ") + " °", 0.0, 360.0, 1);
        private static IList<IColorComponent> _colorComponents = new IColorComponent[] { CIE_LComponent, CIE_uComponent, CIE_vComponent, CIE_CuvComponent, CIE_HuvDegComponent };
        #endregion
        private double _CIE_L;
        private double _CIE_u;
        private double _CIE_v;

        /// <summary>
        /// Create color in CIE L*u*v* color space with L*, u*, v* values.
        /// </summary>
        /// <param name="CIE_L"></param>
        /// <param name="CIE_u"></param>
        /// <param name="CIE_v"></param>
        public ColorLuv(double CIE_L, double CIE_u, double CIE_v, bool isLuv)
        {
            // A struct constructor must assign every field before it can call the property setters
            // below. Zeroing the fields first satisfies that rule.
            _CIE_L = _CIE_u = _CIE_v = 0;
            this.CIE_L = CIE_L;
            // When isLuv is false, the second and third arguments are read as chroma and hue in
            // degrees. SetComponents validates them and converts them to u* and v*.
            if (isLuv)
            {
                this.CIE_u = CIE_u;
                this.CIE_v = CIE_v;
            }
            else
                SetComponents(CIE_u, CIE_v);
        }

        /// <summary>
        /// Create color in CIE L*u*v* color space with color value.
        /// </summary>
        /// <param name="colorScRGB">Color sRGB value.</param>
        public ColorLuv(ColorScRGB colorScRGB)
            : this(0, 0, 0, true)
        {
            // Converts through XYZ against the scRGB reference white, not
            // ColorHelper.TristimulusReference.
            ColorScRGB = colorScRGB;
        }
        /// <summary>
        /// Create color in CIE L*u*v* color space with color value.
        /// </summary>
        /// <param name="colorXYZ">Color XYZ value.</param>
        public ColorLuv(ColorXYZ colorXYZ)
            : this(0, 0, 0, true)
        {
            ColorXYZ = colorXYZ;
        }

        /// <summary>
        /// The reference white of ColorHelper.TristimulusReference expressed in L*u*v*. A new value
        /// is built on every read.
        /// </summary>
        public static ColorLuv MaxTristimulus
        {
            get { return new ColorLuv(ColorHelper.TristimulusReference.Color); }
        }

        /// <summary>
        /// Value 'L' CIE L*u*v* color space (luminance) lcomponent.
        /// </summary>		
        public double CIE_L
        {
            get { return _CIE_L; }
            set
            {
                // Only L* is checked on assignment. The u* and v* setters accept any value.
                CIE_LComponent.ValidateValue(value);
                _CIE_L = value;
            }
        }

        /// <summary>
        /// Value 'u' CIE L*u*v* color space.
        /// </summary>		
        public double CIE_u
        {
            get { return _CIE_u; }
            set
            {
                _CIE_u = value;
            }
        }

        /// <summary>
        /// Value 'v' CIE L*u*v* color space.
        /// </summary>		
        public double CIE_v
        {
            get { return _CIE_v; }
            set
            {
                _CIE_v = value;
            }
        }

        /// <summary>
        /// Chromaticy 'C'.
        /// </summary>
        public double CIE_Cuv
        {
            // Chroma is the length of (u*, v*). For example, u* = 3 and v* = 4 gives 5.
            get { return Math.Sqrt(Math.Pow(CIE_u, 2) + Math.Pow(CIE_v, 2)); }
            // Keeps the current hue. When chroma is 0, Atan2(0, 0) is 0, so the hue restarts at
            // 0°.
            set { SetComponents(value, CIE_HuvDeg); }
        }

        /// <summary>
        /// Hue 'H'.
        /// </summary>
        public double CIE_HuvDeg
        {
            get
            {
                double h = Math.Atan2(CIE_v, CIE_u); //(0..+-PI)
                //https://it.wikipedia.org/wiki/L*u*v*_(spazio_cromatico)
                if (h < 0)
                    h += 2 * Math.PI;
                // Converts radians to degrees after negatives are raised by 2π, giving 0 up to but
                // not including 360. For example, u* = 0 and v* = -1 gives -π/2, then 3π/2, then
                // 270°.
                h *= 360 / 1.0 / (2 * Math.PI);
                return h;
            }
            set { SetComponents(CIE_Cuv, value); }
        }

        /// <summary>
        /// Gets the X, Y and Z components of the color.
        /// </summary>
        public ColorXYZ ColorXYZ
        {
            // ColorXYZ uses ColorHelper.TristimulusReference, while ColorScRGB uses
            // ColorScRGB.TristimulusReference. The two properties can therefore rest on different
            // white points.
            get { return GetColorXYZ(ColorHelper.TristimulusReference); }
            set { SetColorXYZ(value, ColorHelper.TristimulusReference); }
        }

        /// <summary>
        /// Gets the R, G and B components of the color.
        /// </summary>
        public ColorScRGB ColorScRGB
        {
            get { return GetColorXYZ(ColorScRGB.TristimulusReference).ColorScRGB; }
            set { SetColorXYZ(new ColorXYZ(value), ColorScRGB.TristimulusReference); }
        }

        /// <summary>
        /// Gets a specific component of the color by component.
        /// </summary>
        public object this[IColorComponent colorComponent]
        {
            get
            {
                // Anything not in ColorComponents is rejected first, so the final return can
                // assume the hue descriptor.
                ColorHelper.Validate(colorComponent, ColorComponents);
                if (colorComponent == CIE_LComponent)
                    return CIE_L;
                if (colorComponent == CIE_uComponent)
                    return CIE_u;
                if (colorComponent == CIE_vComponent)
                    return CIE_v;
                if (colorComponent == CIE_CuvComponent)
                    return CIE_Cuv;
                return CIE_HuvDeg;
            }
            set
            {
                ColorHelper.Validate(colorComponent, ColorComponents);
                // The casts below unbox, so a value that gets past validation must be a boxed
                // double. A boxed int or float throws InvalidCastException.
                colorComponent.ValidateValue(value);

                // Writing C or h rewrites u* and v* through SetComponents and leaves L* untouched.
                if (colorComponent == CIE_LComponent)
                    CIE_L = (double)value;
                else if (colorComponent == CIE_uComponent)
                    CIE_u = (double)value;
                else if (colorComponent == CIE_vComponent)
                    CIE_v = (double)value;
                else if (colorComponent == CIE_CuvComponent)
                    CIE_Cuv = (double)value;
                else
                    CIE_HuvDeg = (double)value;
            }
        }

        /// <summary>
        /// Gets the components of the color.
        /// </summary>
        public IList<IColorComponent> ColorComponents
        {
            get { return _colorComponents; }
        }

        /// <summary>
        /// Converts polar to Cartesian. For example, C = 10 and h = 90 gives u* ≈ 0 (about 6e-16
        /// from rounding of π) and v* = 10. Both inputs are validated before either coordinate
        /// changes.
        /// </summary>
        public void SetComponents(double CIE_Cuv, double CIE_HuvDeg)
        {
            CIE_CuvComponent.ValidateValue(CIE_Cuv);
            CIE_HuvDegComponent.ValidateValue(CIE_HuvDeg);
            double h = CIE_HuvDeg * Math.PI / 180;
            CIE_u = CIE_Cuv * Math.Cos(h);
            CIE_v = CIE_Cuv * Math.Sin(h);
        }

        /// <summary>
        /// Convert to the LUV values to XYZ values.
        /// </summary>
        /// <param name="reference">The reference Tristimulus.</param>
        /// <returns>Color or value XYZ.</returns>
        public ColorXYZ GetColorXYZ(XYZTristimulusReference reference)
        {
            // Inverts the L* scale. L* = 100 gives 1 and L* = 0 gives 16/116, both before
            // correction.
            double l = (CIE_L + 16.0) / 116.0;
            ColorXYZ.Correct(ref l, true);
            double u0 = CountUV(reference.Color, true);
            double v0 = CountUV(reference.Color, false);
            
            // Undoes the scaling u* = 13·L*·(u′ − u′0). A CIE_L of 0 keeps the reference
            // chromaticity instead of dividing by zero.
            double u = CIE_L == 0 ? u0 : CIE_u / (13 * CIE_L) + u0;
            double v = CIE_L == 0 ? v0 : CIE_v / (13 * CIE_L) + v0;
            // Y on a 0 to 100 scale.
            l = l * 100.0;

            // Algebraically X = 9·Y·u′ / (4·v′), because (u′ − 4)·v′ − u′·v′ reduces to −4·v′. A
            // v′ of 0 divides by zero here and in Z.
            double X = -(9.0 * l * u) / ((u - 4.0) * v - u * v);
            double Z = (9.0 * l - (15.0 * v * l) - (v * X)) / (3.0 * v);

            return new ColorXYZ(X, l, Z, true);
        }

        /// <summary>
        /// Set color with values component XYZ.
        /// </summary>
        /// <param name="color">Color or value XYZ.</param>
        public void SetColorXYZ(ColorXYZ color, XYZTristimulusReference reference)
        {
            double u = CountUV(color, true);
            double v = CountUV(color, false);
            double l = color.Y / 100.0;
            ColorXYZ.Correct(ref l, false);
            double u0 = CountUV(reference.Color, true);
            double v0 = CountUV(reference.Color, false);

            // L* must be stored before u* and v*, because both scale by the new value. The L*
            // setter validates before u* and v* change.
            CIE_L = 116 * l - 16;
            CIE_u = 13 * CIE_L * (u - u0);
            CIE_v = 13 * CIE_L * (v - v0);
        }

        /// <summary>
        /// Computes CIE 1976 chromaticity from XYZ. For example, X = Y = Z = 1 gives a denominator
        /// of 19, u′ = 4/19 ≈ 0.211 and v′ = 9/19 ≈ 0.474. A zero denominator, as for black, yields
        /// 0 instead of dividing.
        /// </summary>
        private double CountUV(ColorXYZ color, bool getU)
        {
            double tot = color.X + 15 * color.Y + 3 * color.Z;
            if (tot == 0)
                return 0;
            if (getU)
                return 4.0 * color.X / tot;
            return 9.0 * color.Y / tot;
        }
    }
}
