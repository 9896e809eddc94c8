#region using

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents a rectangle or square.
  /// </summary>
  public abstract class Rectangle<V> : GeometryWithTransformation<V>, IRegion, IGeometryWithBorderCorners<V>, IGeometryWithHalfSize2
    where V : struct, IVector<V, double>
  {
    /// <summary>
    /// HalfSize property.
    /// </summary>
    public static readonly IProperty SizeProperty;
    /// <summary>
    /// OriginLocation property.
    /// </summary>
    public static readonly IProperty OriginLocationProperty;

    /// <summary>
    /// Stores half of the width and height, so a 10 x 4 rectangle keeps 5 x 2 here; the
    /// constructors halve their input and serialization doubles it back.
    /// </summary>
    private Size2 _halfSize;
    private GeometryWithBorderModes _mode;
    private OriginLocation _originLocation;

    /// <summary>
    /// Lazily built by CreateCorners and cleared by InvalidateCachedValues; null means the cache
    /// must be rebuilt.
    /// </summary>
    private V[] _corners;
    /// <summary>
    /// When there is no transformation this holds the same array instance as _corners, so it must
    /// never be written to in place.
    /// </summary>
    private V[] _transformedCorners;

    /// <summary>
    /// Interval of <see cref="IParametrized.T"/> where circumferences are valid.
    /// </summary>
    public static readonly IInterval<double> IntervalT = new Interval<double>(0.0, true, 4.0, false);

    /// <summary>
    /// Interval of <see cref="IParametrized2.U"/> and <see cref="IParametrized2.V"/> where surfaces are valid.
    /// </summary>
    public static readonly IInterval<double> IntervalUV = new Interval<double>(0.0, true, 1.0, true);

    static Rectangle()
    {
      // The property is declared under the name "HalfSize" but labelled with the "Size" resource,
      // so the visible label and the setter name differ.
      SizeProperty = Common.PropertyDefinitions.Helper.PropertyOf<Rectangle<V>>("HalfSize",
        true, false, new ResourceValue<string>("Size"), null);

      OriginLocationProperty = Common.PropertyDefinitions.Helper.PropertyOf<Rectangle<V>>("OriginLocation",
        true, false, new ResourceValue<string>("OriginLocation"), null);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public Rectangle()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="size">Square size.</param>
    /// <param name="originLocation">Origin location.</param>
    /// <param name="mode">Border mode.</param>
    /// <param name="transformation">Optional transformation.</param>
    public Rectangle(double size,
      OriginLocation originLocation = OriginLocation.Center,
      GeometryWithBorderModes mode = GeometryWithBorderModes.All,
      ITransformation<V, double> transformation = null)
      : base(transformation)
    {
      // A square of side 10 becomes a uniform half size of 5.
      _halfSize = new Size2(size / 2);
      _originLocation = originLocation;
      _mode = mode;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="width">Rectangle width.</param>
    /// <param name="height">Rectangle height.</param>
    /// <param name="originLocation">Origin location.</param>
    /// <param name="mode">Border mode.</param>
    /// <param name="transformation">Optional transformation.</param>
    public Rectangle(double width, double height,
      OriginLocation originLocation = OriginLocation.Center,
      GeometryWithBorderModes mode = GeometryWithBorderModes.All,
      ITransformation<V, double> transformation = null)
      : base(transformation)
    {
      _halfSize = new Size2(width / 2, height / 2);
      _originLocation = originLocation;
      _mode = mode;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="size">Rectangle size.</param>
    /// <param name="originLocation">Origin location.</param>
    /// <param name="mode">Border mode.</param>
    /// <param name="transformation">Optional transformation.</param>
    public Rectangle(Size2 size,
      OriginLocation originLocation = OriginLocation.Center,
      GeometryWithBorderModes mode = GeometryWithBorderModes.All,
      ITransformation<V, double> transformation = null)
      : base(transformation)
    {
      // Size2 division halves both dimensions, matching the two-argument constructor.
      _halfSize = size / 2;
      _originLocation = originLocation;
      _mode = mode;
    }

    /// <summary>
    /// Half size.
    /// </summary>
    public Size2 HalfSize
    {
      get { return _halfSize; }
      set
      {
        // Returns early on an equal value so SetValue raises no change for a no-op assignment.
        if (_halfSize == value) return;
        SetValue("HalfSize", value, ref _halfSize);
      }
    }

    /// <summary>
    /// Origin location.
    /// </summary>
    public OriginLocation OriginLocation
    {
      get { return _originLocation; }
      set { SetValue("OriginLocation", value, ref _originLocation); }
    }

    /// <summary>
    /// Geometry name.
    /// </summary>
    public override string Name
    {
      // A uniform half size, where width equals height, is reported as a square.
      get { return HalfSize.IsUniform ? Resources.Rectangle_Square : Resources.Rectangle; }
    }

    /// <summary>
    /// Mode.
    /// </summary>
    public GeometryWithBorderModes Mode
    {
      get { return _mode; }
      // The comparison is passed to SetValue, which unlike the other setters does not compare
      // values itself here.
      set { SetValue("Mode", value != _mode, value, ref _mode); }
    }

    /// <summary>
    /// <see cref="IArea.HasArea"/>
    /// </summary>
    public bool HasArea
    {
      get { return HalfSize.HasArea; }
    }

    /// <summary>
    /// <see cref="IArea.Area"/>
    /// </summary>
    public double Area
    {
      // Half size times four gives the full area: half size 5 x 2 gives 10, times 4 is 40 for a 10
      // x 4 rectangle.
      get { return 4.0 * HalfSize.Area; }
    }

    /// <summary>
    /// <see cref="ICircumference.HasCircumference"/>
    /// </summary>
    public bool HasCircumference
    {
      get { return HalfSize.HasCircumference; }
    }

    /// <summary>
    /// <see cref="ICircumference.Circumference"/>
    /// </summary>
    public double Circumference
    {
      // Doubling the half-size circumference gives the full perimeter, e.g. 28 for a 10 x 4
      // rectangle if the half-size value is 14.
      get { return 2.0 * HalfSize.Circumference; }
    }

    /// <summary>
    /// <see cref="IGeometry.AvailableProperties"/>
    /// </summary>
    public override IEnumerable<IProperty> AvailableProperties
    {
      get { return base.AvailableProperties.Concat(new IProperty[] { SizeProperty, OriginLocationProperty }); }
    }

    /// <summary>
    /// Rectangle corners.
    /// </summary>
    public V[] Corners
    {
      get
      {
        if (_corners == null)
        {
          _corners = CreateCorners();
        }
        return _corners;
      }
    }

    /// <summary>
    /// Transformed corners.
    /// </summary>
    public V[] TransformedCorners
    {
      get
      {
        if (_transformedCorners == null)
        {
          if (HasTransformation)
          {
            // Copies first so that transforming the points leaves the untransformed Corners cache
            // intact.
            _transformedCorners = Corners.ToArray();
            Transformation.TransformPoints(_transformedCorners);
          }
          else
          {
            // Shares the array with Corners, so callers receive the same instance as Corners.
            _transformedCorners = Corners;
          }
        }

        return _transformedCorners;
      }
    }

    /// <summary>
    /// Corners as enumeration in correct order.
    /// </summary>
    public V[] BorderCorners
    {
      // Repeats the TransformedCorners caching but returns a copy, so callers may modify the
      // result without corrupting the cache.
      get
      {
        if (_transformedCorners == null)
        {
          if (HasTransformation)
          {
            _transformedCorners = Corners.ToArray();
            Transformation.TransformPoints(_transformedCorners);
          }
          else
          {
            _transformedCorners = Corners;
          }
        }

        return _transformedCorners.ToArray();
      }
    }

    /// <summary>
    /// Abstracted middle point that is NOT transformed.
    /// </summary>
    public abstract V NonTransformMiddle { get; }

    /// <summary>
    /// <see cref="ISerializable.Serialize"/>
    /// </summary>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      // Writes the full size rather than the half size; the activator divides by two on read to
      // restore it.
      data.AddValueType(HalfSize * 2.0, "Size");
      data.AddValueType(_mode, "Mode");
      data.AddValueType(_originLocation, "OriginLocation");
    }

    /// <summary>
    /// <see cref="GeometryWithTransformation{V}.InvalidateCachedValues"/>
    /// </summary>
    public override void InvalidateCachedValues()
    {
      base.InvalidateCachedValues();
      // Both caches are dropped together because the transformed array is derived from, or is the
      // same as, the untransformed one.
      _corners = null;
      _transformedCorners = null;
    }

    /// <summary>
    /// <see cref="IGeometry{V}.AddSnapData"/>
    /// </summary>
    public override void AddSnapData(SnapData<V> snapData)
    {
      V[] corners = TransformedCorners;

      snapData.Corners.AddRange(corners);

      // The centre comes from the untransformed middle, so it is transformed separately from the
      // corners.
      if (Transformation != null)
        snapData.Center = Transformation.TransformPoint(NonTransformMiddle);
      else
        snapData.Center = NonTransformMiddle;

      // Adds one edge per corner, and the last edge wraps back to corner 0 to close the outline;
      // four corners give four edges.
      for (int i = 0; i < corners.Length; ++i)
      {
        if (i < (corners.Length - 1))
          snapData.Edges.Add(new PointTuple<V>(corners[i], corners[i + 1]));
        else
          snapData.Edges.Add(new PointTuple<V>(corners[i], corners[0]));
      }
    }

    /// <summary>
    /// <see cref="IGeometry.FillGeometryHashCode"/>
    /// </summary>
    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      base.FillGeometryHashCode(hash);
      // Mode and origin are written as single bytes, so hashes depend on both enum values fitting
      // in a byte.
      _halfSize.AddBytes(hash.ValueHashCodes);
      hash.ValueHashCodes.Add((byte)_mode);
      hash.ValueHashCodes.Add((byte)_originLocation);
    }

    /// <summary>
    /// <see cref="IGeometry.ToString"/>
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} : {1} x {2}", Name, HalfSize.Width * 2.0, HalfSize.Height * 2.0);
    }

    /// <summary>
    /// Create corners of rectangle.
    /// </summary>
    protected abstract V[] CreateCorners();

    /// <summary>
    /// <see cref="IGeometry{V}.Equals(object)">IGeometry{V}.Equals(object)</see>
    /// </summary>
    protected override bool DoEquals(IGeometryWithTransformation<V> other, Tolerances tolerances)
    {
      Rectangle<V> r2 = other as Rectangle<V>;
      if (r2 == null)
        return false;

      // The half-size tolerance is half the distance tolerance because a full-size difference is
      // twice the half-size difference.
      return
          _mode == r2._mode
        && _originLocation == r2._originLocation
        && _halfSize.Equals(r2._halfSize, tolerances.DistanceTolerance / 2);
    }

    /// <summary>
    /// <see cref="GeometryWithTransformation{V}.DidMeshChanged"/>
    /// </summary>
    protected override bool DidMeshChanged(string propertyName)
    {
      // Mode is absent here, so changing the border mode alone does not report a mesh change.
      return propertyName == "HalfSize"
        || propertyName == "OriginLocation"
        || base.DidMeshChanged(propertyName);
    }

    /// <summary>
    /// Constrain point to be set inside of rectangle.
    /// </summary>
    /// <param name="point">Point.</param>
    /// <param name="size">Rectangle size.</param>
    protected static Vector2 ConstrainPointAlongSize(Vector2 point, Size2 size)
    {
      if (point.X1 > size.Width)
        point.X1 = size.Width;
      else if (point.X1 < -size.Width)
        point.X1 = -size.Width;

      if (point.X2 > size.Height)
        point.X2 = size.Height;
      else if (point.X2 < -size.Height)
        point.X2 = -size.Height;

      return point;
    }

    #region nested types

    /// <summary>
    /// Base constructor for activator.
    /// </summary>
    public abstract class Activator : GeometryWithTransformation<V>.Activator
    {
      /// <summary>
      /// <see cref="IObjectActivator.FillProperties(IDeserializationData, object)"/>
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        // Fields are assigned directly, so no change notification fires while deserializing.
        base.FillProperties(data, item);

        (item as Rectangle<V>)._halfSize = (Size2)data.GetPropertyValue("Size") / 2;
        (item as Rectangle<V>)._mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
        (item as Rectangle<V>)._originLocation = data.GetPropertyValue<OriginLocation>("OriginLocation", default(OriginLocation));
      }
    }

    #endregion nested types
  }
}
