/*
 * Property definitions that expose the full width, height and depth of a geometry storing
 * three-dimensional half sizes. Reading doubles the stored half value and writing halves it. The
 * abstract base resolves the owner as IGeometryWithHalfSize3 and does the read-modify-write of
 * HalfSize, while each subclass picks one component and sets its display name and meter quality.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  public abstract class HalfSize3DimensionProperty : PropertyBase
  {
    private Type _ownerType;

    public HalfSize3DimensionProperty(String name)
      : base(new MetadataCollection(), name)
    {
      _ownerType = typeof(IGeometryWithHalfSize3);
    }

    public override Boolean IsValidOwner(Object owner)
    {
      return base.IsValidOwner(owner);
    }

    /// <summary>
    /// Refreshes only when the last sub-argument names exactly "HalfSize", and this is the same
    /// test for all three components.
    /// </summary>
    public override Boolean ShouldUpdateItemPropertyValue(EventArgs e)
    {
      e = e.LastSubArguments();
      return e.SinglePropertyName() == "HalfSize";
    }

    protected override Object GetDefaultValue(Object owner)
    {
      return 0d;
    }

    protected override Boolean GetIsReadOnly(Object owner)
    {
      return false;
    }

    protected override Type GetOwnerType()
    {
      return _ownerType;
    }

    protected sealed override Boolean GetValue(Object owner, out Object value, Boolean throwExceptionIfNotFound)
    {
      var geometry = owner as IGeometryWithHalfSize3;

      // For an owner that does not match, this throws if asked to, and otherwise yields 0 and
      // returns false.
      if (geometry == null)
      {
        if (throwExceptionIfNotFound)
        {
          throw new Exception();
        }

        value = 0d;
        return false;
      }

      value = GetValue(geometry.HalfSize);
      return true;
    }

    protected override Type GetValueType(Object owner)
    {
      return typeof(Double);
    }

    protected sealed override void SetValue(Object owner, Object value)
    {
      // Requires an IGeometryWithHalfSize3 owner and a boxed Double. The HalfSize is copied to a
      // local, adjusted through ref and assigned back whole, so the other two components keep
      // their values.
      var geometry = owner as IGeometryWithHalfSize3;
      var halfSize = geometry.HalfSize;
      SetValue((Double)value, ref halfSize);
      geometry.HalfSize = halfSize;
    }

    protected abstract Double GetValue(Size3 halfSize);
    protected abstract void SetValue(Double value, ref Size3 halfSize);
  }

  public class HalfSize3WidthProperty : HalfSize3DimensionProperty
  {
    public HalfSize3WidthProperty()
      : base("HalfSize3Width")
    {
      LorsaRa.Common.Metadata.Name.SetValue(Metadata, new ResourceValue<String>("Width"));
      LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
    }

    protected override Double GetValue(Size3 halfSize)
    {
      // A half width of 2 reads as a width of 4.
      return halfSize.Width * 2d;
    }

    protected override void SetValue(Double value, ref Size3 halfSize)
    {
      halfSize.Width = value * 0.5d;
    }
  }

  public class HalfSize3HeightProperty : HalfSize3DimensionProperty
  {
    public HalfSize3HeightProperty()
      : base("HalfSize3Height")
    {
      LorsaRa.Common.Metadata.Name.SetValue(Metadata, new ResourceValue<String>("Height"));
      LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
    }

    protected override Double GetValue(Size3 halfSize)
    {
      return halfSize.Height * 2d;
    }

    protected override void SetValue(Double value, ref Size3 halfSize)
    {
      // Writing a height of 5 stores 2.5.
      halfSize.Height = value * 0.5d;
    }
  }

  public class HalfSize3DepthProperty : HalfSize3DimensionProperty
  {
    public HalfSize3DepthProperty()
      : base("HalfSize3Depth")
    {
      // Display name resource "Depth", with meters as the quality.
      LorsaRa.Common.Metadata.Name.SetValue(Metadata, new ResourceValue<String>("Depth"));
      LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
    }

    protected override Double GetValue(Size3 halfSize)
    {
      // A half depth of 0.25 reads as a depth of 0.5.
      return halfSize.Depth * 2d;
    }

    protected override void SetValue(Double value, ref Size3 halfSize)
    {
      // Writing a depth of 1 stores 0.5, and any input is stored halved with no range check.
      halfSize.Depth = value * 0.5d;
    }
  }
}
