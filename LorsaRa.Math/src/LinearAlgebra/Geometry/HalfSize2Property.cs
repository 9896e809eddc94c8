/*
 * Property definitions that expose the full width and height of a geometry that stores half sizes.
 * Reading doubles the stored half value and writing halves the given one. The abstract base
 * resolves the owner as IGeometryWithHalfSize2 and does the read-modify-write of its HalfSize,
 * leaving the choice of component to the subclasses.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  public abstract class HalfSize2DimensionProperty : PropertyBase
  {
    private Type _ownerType;

    public HalfSize2DimensionProperty(String name)
      : base(new MetadataCollection(), name)
    {
      _ownerType = typeof(IGeometryWithHalfSize2);
    }

    public override Boolean IsValidOwner(Object owner)
    {
      return base.IsValidOwner(owner);
    }

    /// <summary>
    /// Only an event whose last sub-argument names exactly "HalfSize" triggers a refresh of the
    /// item value.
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
      var geometry = owner as IGeometryWithHalfSize2;

      // An owner without half sizes throws when asked to, and otherwise yields 0 and reports not
      // found.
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
      // The owner must implement IGeometryWithHalfSize2 and the value must be a boxed Double.
      // HalfSize is read into a local, one component is changed through ref, and the whole value
      // is assigned back, so the geometry's HalfSize setter sees the change.
      var geometry = owner as IGeometryWithHalfSize2;
      var halfSize = geometry.HalfSize;
      SetValue((Double)value, ref halfSize);
      geometry.HalfSize = halfSize;
    }

    protected abstract Double GetValue(Size2 halfSize);
    protected abstract void SetValue(Double value, ref Size2 halfSize);
  }

  public class HalfSize2WidthProperty : HalfSize2DimensionProperty
  {
    public HalfSize2WidthProperty()
      : base("HalfSize2Width")
    {
      LorsaRa.Common.Metadata.Name.SetValue(Metadata, new ResourceValue<String>("Width"));
      LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
    }

    protected override Double GetValue(Size2 halfSize)
    {
      // A half width of 1.5 reads as a width of 3.
      return halfSize.Width * 2d;
    }

    protected override void SetValue(Double value, ref Size2 halfSize)
    {
      // Setting a width of 3 stores 1.5.
      halfSize.Width = value * 0.5d;
    }
  }

  public class HalfSize2HeightProperty : HalfSize2DimensionProperty
  {
    public HalfSize2HeightProperty()
      : base("HalfSize2Height")
    {
      LorsaRa.Common.Metadata.Name.SetValue(Metadata, new ResourceValue<String>("Height"));
      LorsaRa.Common.Metadata.Quality[Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
    }

    protected override Double GetValue(Size2 halfSize)
    {
      return halfSize.Height * 2d;
    }

    protected override void SetValue(Double value, ref Size2 halfSize)
    {
      halfSize.Height = value * 0.5d;
    }
  }
}
