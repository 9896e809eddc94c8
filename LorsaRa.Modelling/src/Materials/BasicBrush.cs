/*
 * Adds an emissive flag and a specular power to Brush and saves both under the names "IsEmissive"
 * and "SpecularPower". The setters store a value only when it differs from the current one.
 * Serialize writes the two fields after the base data. The nested Activator reads them back
 * straight into the fields after the base properties are filled, bypassing the setters.
 */
using System;
using LorsaRa.Common.Colors;
using LorsaRa.Common.XML;

namespace LorsaRa.Modelling.Materials
{
  public abstract class BasicBrush : Brush
  {
    public bool IsEmissive
    {
      get
      {
        return _isEmissive;
      }
      set
      {
        SetValue("IsEmissive", value != _isEmissive, value, _isEmissive, () => _isEmissive = value);
      }
    }

    public double SpecularPower
    {
      get
      {
        return _specularPower;
      }
      set
      {
        SetValue("SpecularPower", value != _specularPower, value, _specularPower, () => _specularPower = value);
      }
    }

    /// <summary>
    /// Brushes raise no change events, so a changed value is only stored.
    /// </summary>
    private static void SetValue<T>(string propertyName, bool valueChanged, T newValue, T oldValue, System.Action set)
    {
      if (valueChanged)
        set();
    }

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.AddValueType<bool>(_isEmissive, "IsEmissive");
      data.AddValueType<double>(_specularPower, "SpecularPower");
    }

    bool _isEmissive;
    double _specularPower;

    protected BasicBrush()
    {
    }

    public abstract class Activator : Brush.Activator
    {
      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);
        var brush = item as BasicBrush;
        // The casts unbox the stored objects, so a saved value that is not exactly a bool or a
        // double throws InvalidCastException here.
        brush._isEmissive = (bool)data.GetPropertyValue("IsEmissive");
        brush._specularPower = (double)data.GetPropertyValue("SpecularPower");
      }

      protected Activator()
      {
      }
    }
  }
}
