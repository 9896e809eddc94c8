/*
 * Holds a CIE XYZ color as three doubles whose recommended range is 0 to 100, and derives
 * chromaticity x, y and z by dividing each value by their sum. Setting a chromaticity goes through
 * SetComponents, which keeps Y and recomputes X and Z. ColorScRGB converts to and from linear sRGB
 * with fixed 3x3 matrices after scaling by 100, and Correct applies the CIE cube-root function in
 * either direction. The component indexer takes the static component objects, which are listed
 * with Y first.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Colors
{
  public struct ColorXYZ
    : IColor, IColorScRGBWritable, IColorScRGB
  {
    private static IList<IColorComponent> _colorComponents;

    public static readonly DoubleColorComponent XComponent;

    public static readonly DoubleColorComponent YComponent;

    public static readonly DoubleColorComponent ZComponent;

    public static readonly DoubleColorComponent ChromaticityXComponent;

    public static readonly DoubleColorComponent ChromaticityYComponent;

    private double _X;

    private double _Y;

    private double _Z;

    static ColorXYZ()
    {
      // X, Y and Z accept any double but recommend 0 to 100 with one decimal; the chromaticity
      // components recommend 0 to 1 with three.
      byte recDecimalDigits = 1;
      ColorXYZ.XComponent = new DoubleColorComponent("X", ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, 0, 100, recDecimalDigits);
      ColorXYZ.YComponent = new DoubleColorComponent("Y", ResourceValue<string>.GetValue("ColorComponent_L"), double.MinValue, double.MaxValue, 0, 100, recDecimalDigits);
      ColorXYZ.ZComponent = new DoubleColorComponent("Z", ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, 0, 100, recDecimalDigits);

      recDecimalDigits = 3;
      ColorXYZ.ChromaticityXComponent = new DoubleColorComponent("x", ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, 0, 1, recDecimalDigits);
      ColorXYZ.ChromaticityYComponent = new DoubleColorComponent("y", ResourceValue<string>.GetValue("ColorComponent_CIE_Chromaticity"), double.MinValue, double.MaxValue, 0, 1, recDecimalDigits);

      _colorComponents = new IColorComponent[] { 
        ColorXYZ.YComponent, 
        ColorXYZ.XComponent, 
        ColorXYZ.ZComponent, 
        ColorXYZ.ChromaticityXComponent, 
        ColorXYZ.ChromaticityYComponent 
      };
    }

    public ColorXYZ(double X, double Y, double Z, bool isXYZ)
    {
      // A struct constructor must assign every field before the property setters below may use
      // this.
      _X = _Y = _Z = 0.0;

      if (isXYZ)
      {
        this.X = X;
        this.Y = Y;
        this.Z = Z;
      }
      else
      {
        // With isXYZ false the arguments mean chromaticity x, chromaticity y and luminance Y. Y is
        // set first because SetComponents scales by it: x 0.3127, y 0.3290 and Y 100 give a factor
        // of about 303.95, so X is about 95.05 and Z is (1 - 0.3127 - 0.3290) * 303.95, about
        // 108.9.
        this.Y = Z;
        this.SetComponents(X, Y);
      }
    }

    public ColorXYZ(ColorScRGB colorScRGB)
      : this(0, 0, 0, true)
    {
      // Starts from black through the chained constructor, then the ColorScRGB setter replaces X,
      // Y and Z.
      this.ColorScRGB = colorScRGB;
    }

    #region CIE Tristimulus Reference

    public static ColorXYZ MaxTristimulus
    {
      get { return ColorHelper.TristimulusReference.Color; }
    }

    #endregion

    #region Components

    public double X
    {
      get { return _X; }
      set { _X = value; }
    }

    public double Y
    {
      get { return _Y; }
      set { _Y = value; }
    }

    public double Z
    {
      get { return _Z; }
      set { _Z = value; }
    }

    public double XYZSum
    {
      get { return X + Y + Z; }
    }

    #endregion

    #region Chromaticity

    public double ChromaticityX
    {
      get
      {
        double sum = XYZSum;
        // A zero sum, as for black, gives 0 instead of dividing by zero.
        if (sum != 0.0) return X / sum;
        return 0.0;
      }
      // Y stays as is; X and Z are recomputed to fit the new x and the current y.
      set { this.SetComponents(value, this.ChromaticityY); }
    }

    public double ChromaticityY
    {
      get
      {
        double sum = XYZSum;
        if (sum != 0.0) return Y / sum;
        return 0.0;
      }
      set { this.SetComponents(this.ChromaticityX, value); }
    }

    public double ChromaticityZ
    {
      get
      {
        double sum = XYZSum;
        if (sum != 0.0) return Z / sum;
        return 0.0;
      }
    }

    #endregion

    public static void Correct(ref double value, bool toXYZ)
    {
      // These are the CIE epsilon and kappa constants of the L* curve.
      double epsilonCIE = 0.008856451679035631, kappaCIE = 903.2962962962963, value3 = Math.Pow(value, 3);
      if (toXYZ)
      {
        // In the toXYZ direction the cube of the value is compared with epsilon; for example 0.5
        // cubes to 0.125, which exceeds it and is returned.
        if (value3 > epsilonCIE) value = value3;
        else value = (116 * value - 16) / kappaCIE;
      }
      else
      {
        // In the other direction the value itself is compared with epsilon; 0.125 gives its cube
        // root 0.5, undoing the example above.
        if (value > epsilonCIE) value = Math.Pow(value, 1.0 / 3.0);
        else value = (kappaCIE * value + 16) / 116;
      }
    }

    public ColorScRGB ColorScRGB
    {
      get
      {
        // Tristimulus values are brought from 0 to 100 down to 0 to 1 first; for a white of
        // 95.047, 100, 108.883 the red row gives about 1.0.
        double X = this.X / 100.0, Y = this.Y / 100.0, Z = this.Z / 100.0;

        //linear XYZ to linear sRGB matrix
        double colRed = (X * 3.24060) + (Y * -1.53720) + (Z * -0.498600);
        double colGreen = (X * -0.968900) + (Y * 1.875800) + (Z * 0.041500);
        double colBlue = (X * 0.055700) + (Y * -0.204000) + (Z * 1.057000);

        return new ColorScRGB((float)colRed, (float)colGreen, (float)colBlue);
      }
      set
      {
        double colRed = value.R, colGreen = value.G, colBlue = value.B;
        // Linear channels are scaled up to the 0 to 100 range first; linear white 1, 1, 1 gives X
        // 95.05, Y 100 and Z 108.9.
        colRed *= 100; colGreen *= 100; colBlue *= 100;
        // linear sRGB to linear XYZ matrix
        X = (colRed * 0.412400) + (colGreen * 0.357600) + (colBlue * 0.180500);
        Y = (colRed * 0.212600) + (colGreen * 0.715200) + (colBlue * 0.072200);
        Z = (colRed * 0.019300) + (colGreen * 0.119200) + (colBlue * 0.950500);
      }
    }

    public object this[IColorComponent colorComponent]
    {
      get
      {
        ColorHelper.Validate(colorComponent, ColorComponents);

        if (colorComponent == XComponent) return this.X;
        if (colorComponent == YComponent) return this.Y;
        if (colorComponent == ZComponent) return this.Z;
        if (colorComponent == ChromaticityXComponent) return this.ChromaticityX;
        // Any other validated component is ChromaticityY.
        return this.ChromaticityY;
      }
      set
      {
        ColorHelper.Validate(colorComponent, ColorComponents);
        // The value must be a boxed double for the casts below.
        colorComponent.ValidateValue(value);

        if (colorComponent == XComponent) this.X = (double)value;
        else if (colorComponent == YComponent) this.Y = (double)value;
        else if (colorComponent == ZComponent) this.Z = (double)value;
        else if (colorComponent == ChromaticityXComponent) this.ChromaticityX = (double)value;
        else this.ChromaticityY = (double)value;
      }
    }

    public IList<IColorComponent> ColorComponents
    {
      get { return _colorComponents; }
    }

    public void SetComponents(double chromaticityX, double chromaticityY)
    {
      double y = 0;
      // The scale factor is Y / y; a zero y leaves it at 0, so X and Z both become 0 while Y is
      // kept.
      if (chromaticityY != 0.0) y = this.Y / chromaticityY;

      double z = (1.0 - chromaticityX - chromaticityY);
      this.X = (chromaticityX * y);
      this.Z = (z * y);
    }
  }
}
