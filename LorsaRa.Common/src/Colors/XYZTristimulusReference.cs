/*
 * Supplies the reference white for each pair of CIE standard observer and illuminant as a
 * ColorXYZ, with Y fixed at 100 and X and Z given per pair. Instances are built only by
 * GetTristimulus, since the constructor is private, and they carry the observer and illuminant
 * they were made for. GetTristimulus creates a new object on each call.
 */
namespace LorsaRa.Common.Colors
{
  public sealed class XYZTristimulusReference
  {
    /// <summary>
    /// Standard observers with 2 and 10 degree fields of view; their underlying byte values are 0
    /// and 1 in declaration order.
    /// </summary>
    public enum Observers : byte
    {
      CIE_1931_2Deg,
      CIE_1964_10Deg
    }

    /// <summary>
    /// Nine illuminants with byte values 0 to 8 in declaration order; each has one entry per
    /// observer below.
    /// </summary>
    public enum Illuminants : byte
    {
      A,
      C,
      D50,
      D55,
      D65,
      D75,
      F2,
      F7,
      F11
    }

    /// <summary>
    /// Created with isXYZ true, so the three table numbers are stored unchanged as X, Y and Z.
    /// </summary>
    private ColorXYZ _color;

    private Observers _observer;

    private Illuminants _illuminant;

    private XYZTristimulusReference(ColorXYZ color, Observers observer, Illuminants illuminant)
    {
      _color = color;
      _observer = observer;
      _illuminant = illuminant;
    }

    public ColorXYZ Color
    {
      get { return _color; }
    }

    public Observers Observer
    {
      get { return _observer; }
    }

    public Illuminants Illuminant
    {
      get { return _illuminant; }
    }

    /// <summary>
    /// A nested switch picks the entry, the outer one on observer and the inner one on illuminant.
    /// An observer or illuminant outside the declared members matches no case, and the method then
    /// returns null, so callers should check the result. For the 2 degree D65 entry, ChromaticityX
    /// on the returned color is 95.047 / (95.047 + 100 + 108.883), about 0.3127.
    /// </summary>
    public static XYZTristimulusReference GetTristimulus(Observers observer, Illuminants illuminant)
    {
      XYZTristimulusReference result = null;
      switch (observer)
      {
        case Observers.CIE_1931_2Deg:
          switch (illuminant)
          {
            case Illuminants.A:
              // Every table row keeps Y at 100.000, so X and Z are relative to a luminance of 100.
              result = new XYZTristimulusReference(new ColorXYZ(109.850, 100.000, 35.585, true), observer, illuminant);
              break;
            case Illuminants.C:
              result = new XYZTristimulusReference(new ColorXYZ(98.074, 100.000, 118.232, true), observer, illuminant);
              break;
            case Illuminants.D50:
              result = new XYZTristimulusReference(new ColorXYZ(96.422, 100.000, 82.521, true), observer, illuminant);
              break;
            case Illuminants.D55:
              result = new XYZTristimulusReference(new ColorXYZ(95.682, 100.000, 92.149, true), observer, illuminant);
              break;
            case Illuminants.D65:
              result = new XYZTristimulusReference(new ColorXYZ(95.047, 100.000, 108.883, true), observer, illuminant);
              break;
            case Illuminants.D75:
              result = new XYZTristimulusReference(new ColorXYZ(94.972, 100.000, 122.638, true), observer, illuminant);
              break;
            case Illuminants.F2:
              result = new XYZTristimulusReference(new ColorXYZ(99.187, 100.000, 67.395, true), observer, illuminant);
              break;
            case Illuminants.F7:
              result = new XYZTristimulusReference(new ColorXYZ(95.044, 100.000, 108.755, true), observer, illuminant);
              break;
            case Illuminants.F11:
              result = new XYZTristimulusReference(new ColorXYZ(100.966, 100.000, 64.370, true), observer, illuminant);
              break;
          }
          // C# forbids falling from one case section into the next, so each outer case ends with a
          // break.
          break;
        case Observers.CIE_1964_10Deg:
          switch (illuminant)
          {
            case Illuminants.A:
              result = new XYZTristimulusReference(new ColorXYZ(111.144, 100.000, 35.200, true), observer, illuminant);
              break;
            case Illuminants.C:
              result = new XYZTristimulusReference(new ColorXYZ(97.285, 100.000, 116.145, true), observer, illuminant);
              break;
            case Illuminants.D50:
              result = new XYZTristimulusReference(new ColorXYZ(96.720, 100.000, 81.427, true), observer, illuminant);
              break;
            case Illuminants.D55:
              result = new XYZTristimulusReference(new ColorXYZ(95.799, 100.000, 90.926, true), observer, illuminant);
              break;
            case Illuminants.D65:
              result = new XYZTristimulusReference(new ColorXYZ(94.811, 100.000, 107.304, true), observer, illuminant);
              break;
            case Illuminants.D75:
              result = new XYZTristimulusReference(new ColorXYZ(94.416, 100.000, 120.641, true), observer, illuminant);
              break;
            case Illuminants.F2:
              result = new XYZTristimulusReference(new ColorXYZ(103.280, 100.000, 69.026, true), observer, illuminant);
              break;
            case Illuminants.F7:
              result = new XYZTristimulusReference(new ColorXYZ(95.792, 100.000, 107.687, true), observer, illuminant);
              break;
            case Illuminants.F11:
              result = new XYZTristimulusReference(new ColorXYZ(103.866, 100.000, 65.627, true), observer, illuminant);
              break;
          }
          break;
      }
      return result;
    }
  }
}
