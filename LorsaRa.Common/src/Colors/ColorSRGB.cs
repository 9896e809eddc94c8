/*
 * Stores a color as three 8-bit sRGB channels and converts to and from linear ColorScRGB with the
 * sRGB transfer curve. CorrectFrom decodes one byte to a linear value, and CorrectTo encodes a
 * linear value back to a byte after fixing or checking it against a 0 to 1 range. The static R, G
 * and B component objects, built once in the static constructor, are the keys the component
 * indexer accepts. Colors persist two ways: the nested XML writer and parser store the three bytes
 * as Base64, while Serialize and the nested Activator pass them as named values R, G and B.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using LorsaRa.Common.XML;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Colors
{
  /// <summary>
  /// 24bit RGB color with TRC A and TRC B
  /// </summary>
  [DebuggerDisplay("R:{R}, G:{G}, B:{B}")]
  public struct ColorSRGB
    : IColor, IEquatable<ColorSRGB>, IColorSRGB, IColorScRGBWritable, IColorScRGB, ISerializable
  {
    private static IList<IColorComponent> _colorComponents;

    /// <summary>
    /// Built with the 0 to 1 range of the three-argument DoubleColorComponent constructor;
    /// CorrectTo uses it only to check or clamp its result.
    /// </summary>
    private static DoubleColorComponent _helperComponentForCorrection;

    #region PublicFields

    public static readonly ByteColorComponent RComponent;

    public static readonly ByteColorComponent GComponent;

    public static readonly ByteColorComponent BComponent;

    public byte R;

    public byte G;

    public byte B;

    #endregion

    static ColorSRGB()
    {
      _helperComponentForCorrection = new DoubleColorComponent("Helper", "None", 0);

      ColorSRGB.RComponent = new ByteColorComponent("R", ResourceValue<string>.GetValue("ColorComponent_R"));
      ColorSRGB.GComponent = new ByteColorComponent("G", ResourceValue<string>.GetValue("ColorComponent_G"));
      ColorSRGB.BComponent = new ByteColorComponent("B", ResourceValue<string>.GetValue("ColorComponent_B"));
      // The order R, G, B here is the order ColorComponents reports.
      _colorComponents = new IColorComponent[] { ColorSRGB.RComponent, ColorSRGB.GComponent, ColorSRGB.BComponent };
    }

    public ColorSRGB(byte r, byte g, byte b)
    {
      this.R = r;
      this.G = g;
      this.B = b;
    }

    #region IColor Members

    ColorSRGB IColorSRGB.ColorSRGB
    {
      get { return this; }
    }

    public ColorScRGB ColorScRGB
    {
      // Each byte is decoded on its own; for example 188 gives ((188/255 + 0.055) / 1.055) raised
      // to 2.4, about 0.503.
      get { return new ColorScRGB((float)CorrectFrom(R), (float)CorrectFrom(G), (float)CorrectFrom(B)); }
      set
      {
        // Each linear channel is encoded back to a byte with CorrectTo.
        R = CorrectTo(value.R);
        G = CorrectTo(value.G);
        B = CorrectTo(value.B);
      }
    }

    public object this[IColorComponent colorComponent]
    {
      get
      {
        // After validation, any component other than R or G is read as B.
        ColorHelper.Validate(colorComponent, ColorComponents);

        if (colorComponent == RComponent) return this.R;
        if (colorComponent == GComponent) return this.G;
        return this.B;
      }
      set
      {
        ColorHelper.Validate(colorComponent, ColorComponents);
        // The value must be a boxed byte, since it is unboxed to byte below.
        colorComponent.ValidateValue(value);

        if (colorComponent == RComponent) R = (byte)value;
        else if (colorComponent == GComponent) G = (byte)value;
        else B = (byte)value;
      }
    }

    public IList<IColorComponent> ColorComponents
    {
      get { return _colorComponents; }
    }

    #endregion

    #region Xml

    public class BinnaryXmlWriter
      : IXmlWriter
    {
      #region IXmlWriter Members

      public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
      {
        ColorSRGB color = (ColorSRGB)item;
        // Exactly the three channel bytes R, G, B are written, matching the three bytes the parser
        // reads.
        xmlWriter.WriteBase64(color.GetBytes(), 0, 3);
      }

      #endregion
    }

    public class BinnaryXmlParser
      : IXmlParser
    {
      /// <summary>
      /// Reused on every parse by this parser; FromBytes copies the bytes into a new struct, so
      /// later reads do not change colors already returned.
      /// </summary>
      private byte[] _buffer = new byte[3];

      #region IXmlParser Members

      public object ParseXml(IReader reader, XmlReader xmlReader)
      {
        xmlReader.ReadElementContentAsBase64(_buffer, 0, 3);
        return ColorSRGB.FromBytes(_buffer);
      }

      #endregion
    }

    #endregion

    #region IEquatable<Color> Members

    public override int GetHashCode()
    {
      // Colors whose channels add up to the same sum share a hash code; Equals still compares each
      // channel.
      return (this.R + this.G + this.B).GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (obj is ColorSRGB)
      {
        ColorSRGB color = (ColorSRGB)obj;
        return this.Equals(color);
      }
      return false;
    }

    public bool Equals(ColorSRGB other)
    {
      return (this.R == other.R && this.G == other.G && this.B == other.B);
    }

    #endregion

    public static byte CorrectTo(double value)
    {
      // Above 0.0031308 the power curve applies, below it the straight-line part. For 0.5: 1.055 *
      // 0.5^(1/2.4) - 0.055 is about 0.7354, times 255 is about 187.5, and Convert.ToByte rounds
      // that to 188.
      if (value > 0.0031308) value = 1.055 * Math.Pow(value, 1.0 / 2.4) - 0.055;
      else value *= 12.92;
      // The check or clamp happens before scaling, so what reaches Convert.ToByte depends on
      // ColorHelper.ColorConversionOutOfRangeMode.
      _helperComponentForCorrection.FixAndValidateValue(ref value, ColorHelper.ColorConversionOutOfRangeMode);
      return Convert.ToByte(value * 255.0);
    }

    public static double CorrectFrom(byte value)
    {
      double val = value / 255.0;
      // Reverses CorrectTo: 0.04045 is where the straight-line part ends on the encoded scale.
      if (val > 0.04045) val = Math.Pow((val + 0.055) / 1.055, 2.4);
      else val /= 12.92;
      return val;
    }

    private byte[] GetBytes()
    {
      return new byte[] { R, G, B };
    }

    public static ColorSRGB FromBytes(byte[] buffer)
    {
      // Only the first three bytes are read; a shorter buffer throws.
      return new ColorSRGB(buffer[0], buffer[1], buffer[2]);
    }

    public class Activator
      : IObjectActivator
    {
      #region IObjectActivator Members

      public bool CanFillProperties
      {
        get { return false; }
      }

      public object CreateObject(IDeserializationData data)
      {
        // The stored values must be bytes, as Serialize writes them through AddValueType.
        return new ColorSRGB((byte)data.GetPropertyValue("R"),
          (byte)data.GetPropertyValue("G"),
          (byte)data.GetPropertyValue("B"));
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotSupportedException();
      }

      #endregion
    }

    #region ISerializable Members

    public void Serialize(ISerializationData data)
    {
      data.AddValueType(R, "R");
      data.AddValueType(G, "G");
      data.AddValueType(B, "B");
    }

    #endregion
  }
}
