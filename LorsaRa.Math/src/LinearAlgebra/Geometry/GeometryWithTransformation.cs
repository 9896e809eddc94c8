/*
 * Base for geometries that carry an optional transformation together with a lazily computed
 * inverse. Changes made through the Transformation setter or DoTransform go through SetValue and
 * so raise a change. The WithoutNotification methods write the field directly and only invalidate
 * cached values. Equality lets subclasses compare their own shape through DoEquals and then
 * requires matching transformations, and the transformation's bytes feed the geometry value hash.
 */
using LorsaRa.Math.Geometry;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  public abstract class GeometryWithTransformation<V> : Geometry<V>, IGeometryWithTransformation<V> where V : struct, IVector<V, Double>
  {
    public static readonly IProperty TransformationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GeometryWithTransformation<V>>("Transformation", true, false, new ResourceValue<String>("Transformation"));

    private ITransformation<V, Double> _transformation;
    /// <summary>
    /// Cache for Transformation.Inverse. The setter and both WithoutNotification methods reset it
    /// to null, so it is recomputed on the next read.
    /// </summary>
    private ITransformation<V, Double> _inverseTransformation;

    public abstract class Activator : Geometry<V>.Activator
    {
      /// <summary>
      /// Writes the deserialized value straight into the field, bypassing the setter, so no change
      /// is raised.
      /// </summary>
      public override void FillProperties(IDeserializationData data, Object item)
      {
        (item as GeometryWithTransformation<V>)._transformation = (ITransformation<V, Double>)data.GetPropertyValue("Transformation");
      }
    }

    protected GeometryWithTransformation()
      : base()
    {
    }

    protected GeometryWithTransformation(ITransformation<V, Double> transformation)
    {
      _transformation = transformation;
    }

    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        return LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, TransformationProperty);
      }
    }

    public override Boolean IsTransformable
    {
      get
      {
        return true;
      }
    }

    public Boolean HasTransformation
    {
      get
      {
        return _transformation != null;
      }
    }

    public ITransformation<V, Double> Transformation
    {
      get { return _transformation; }
      set
      {
        // The change flag compares references, so assigning the same instance counts as no change.
        // The lambda also drops the cached inverse.
        SetValue("Transformation", !Object.ReferenceEquals(value, _transformation), value, _transformation, v =>
        {
          _transformation = v;
          _inverseTransformation = null;
        }, false);
      }
    }

    public ITransformation<V, Double> InverseTransformation
    {
      get
      {
        if (_inverseTransformation == null &&
          _transformation != null)
        {
          _inverseTransformation = _transformation.Inverse;
        }

        return _inverseTransformation;
      }
    }

    public override Boolean Equals(IGeometry other, Tolerances tolerances)
    {
      var otherGeometry = other as IGeometryWithTransformation<V>;

      if (otherGeometry == null)
      {
        return false;
      }

      var isEqual = DoEquals(otherGeometry, tolerances);

      // Transformations count as equal only when neither side has one, or both have one and they
      // are equal. They are compared with Equals, without the tolerances.
      if (isEqual)
      {
        if (HasTransformation)
        {
          if (otherGeometry.HasTransformation)
          {
            isEqual = Transformation.Equals(otherGeometry.Transformation);
          }
          else
          {
            isEqual = false;
          }
        }
        else if (otherGeometry.HasTransformation)
        {
          isEqual = false;
        }
      }

      return isEqual;
    }

    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      // Without a transformation nothing is appended here.
      if (HasTransformation)
      {
        _transformation.AddBytes(hash.ValueHashCodes);
      }
    }

    public override void Serialize(ISerializationData data)
    {
      data.Add(_transformation, "Transformation", SerializationType.Unknown);
    }

    /// <summary>
    /// Like the Transformation setter, this clears the cached inverse, but raises no notification.
    /// </summary>
    public void SetTransformationWithoutNotification(ITransformation<V, Double> transformation)
    {
      _transformation = transformation;
      _inverseTransformation = null;
      InvalidateCachedValues();
    }

    /// <summary>
    /// A null argument does nothing. Otherwise the new transformation is appended after the
    /// existing one, or becomes the transformation when there is none.
    /// </summary>
    public void TransformWithoutNotification(ITransformation<V, Double> transformation)
    {
      if (transformation == null)
      {
        return;
      }

      if (HasTransformation)
      {
        _transformation = Transformation.Append(transformation);
      }
      else
      {
        _transformation = transformation;
      }

      _inverseTransformation = null;

			InvalidateCachedValues();
		}

    protected override Object DoClone(Object context)
    {
      var geometry = (GeometryWithTransformation<V>)base.DoClone(context);

      // The clone gets its own Clone() of the transformation and, if it is already computed, of
      // the inverse.
      if (HasTransformation)
      {
        geometry._transformation = (ITransformation<V, Double>)_transformation.Clone();

        if (_inverseTransformation != null)
        {
          geometry._inverseTransformation = (ITransformation<V, Double>)_inverseTransformation.Clone();
        }
      }

      return geometry;
    }

    protected sealed override void DoTransform(ITransformation<V, Double> transformation)
    {
      if (HasTransformation)
      {
        // Composes the same way as TransformWithoutNotification, but assigns through the property,
        // so the change is raised and mesh users see a Transformation change.
        transformation = Transformation.Append(transformation);
      }

      Transformation = transformation;
    }

    protected override bool DidMeshChanged(string propertyName)
    {
      // Only a change of the Transformation property counts as a mesh change here.
      return propertyName == nameof(Transformation);
    }

    /// <summary>
    /// Subclasses compare only their own data, because Equals does the transformation check.
    /// </summary>
    protected abstract Boolean DoEquals(IGeometryWithTransformation<V> other, Tolerances tolerances);
  }
}
