/*
 * Holds a noise spectrum as an ordered list of octave-band/acoustic-power pairs, tagged with the
 * weighting filter the values were measured with. An indexer reads and writes the power for one
 * band; reads return 0.0 for absent bands, and writes replace an existing entry or append a new
 * one. CreateNonFilteredAcousticData strips the weighting correction to give unweighted values.
 * Changes to the list propagate through RegisterSubChange, which is redone whenever the list is
 * created lazily or replaced in a clone. Files are written by Serialize and read back by the
 * nested Activator in two steps, CreateObject then FillProperties, using the same property keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Materials;
using LorsaRa.Common.Collections;
using System.Runtime.CompilerServices;
using LorsaRa.Physics.Flows.Characteristics;
using LorsaRa.Physics.Flows;

namespace LorsaRa.Physics.Noises
{
  public class AcousticData
    : NotifyPropertyChange, System.ICloneable, LorsaRa.Common.PropertyDefinitions.IHaveAvailableProperties, LorsaRa.Common.XML.ISerializable
  {
    #region Fields
    public static readonly IProperty NoiseDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<AcousticData>("NoiseData", false, true, null);
    public static readonly IProperty CorrectionFilterTypeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<AcousticData>("CorrectionFilterType", true, true, null);


    /// <summary>
    /// The field spelling matches the serialization key "CorrectionFitlerType", which Serialize and
    /// the Activator both use; renaming that key would stop existing files from loading the filter.
    /// </summary>
    private WeightFilter _correctionFitlerType;
    /// <summary>
    /// May be null until first read through NoiseData, which creates it on demand.
    /// </summary>
    private OrderedList<NoiseData> _noiseData;
    #endregion

    #region cTors
    /// <summary>
    /// The list is registered for change notification even when null is passed; the NoiseData
    /// getter registers the list it creates later.
    /// </summary>
    public AcousticData(WeightFilter correctionFilterType, OrderedList<NoiseData> noiseData = null)
    {
      _correctionFitlerType = correctionFilterType;
      _noiseData = noiseData;

      RegisterSubChange(true, _noiseData, "NoiseData");
    }
    #endregion

    #region Properties
    /// <summary>
    /// The getter returns 0.0 for a band with no entry, unlike TryGetAcousticPressure, which
    /// reports NaN and false.
    /// </summary>
    public Double this[Double octaveBandwidth]
    {
      get { return GetAcousticPressure(octaveBandwidth); }
      set { SetAcousticPressure(octaveBandwidth, value); }
    }

    public OrderedList<NoiseData> NoiseData
    {
      get
      {
        // Lazy creation means reading this property always yields a list, and the new list is
        // hooked into change notification straight away.
        if (_noiseData == null)
        {
          _noiseData = new OrderedList<NoiseData>();
          RegisterSubChange(true, _noiseData, "NoiseData");
        }

        return _noiseData;
      }
    }

    public WeightFilter CorrectionFilterType
    {
      get { return _correctionFitlerType; }
    }

    public IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return CorrectionFilterTypeProperty;
        yield return NoiseDataProperty;
      }
    }
    #endregion

    #region AcousticData members
    /// <summary>
    /// With filter None, the existing list instance is returned, not a copy, so changes to the
    /// result change this object. For A to D, a new list is built: entries with power exactly 0.0
    /// are skipped, and each other entry gets the band's weighting value subtracted. The result is
    /// rounded to a whole number by Math.Round, which by default rounds midpoints to even. For
    /// example, power 80.0 with a weighting value of -2.4 gives 82.4, stored as 82. Z and any other
    /// value throw NotSupportedException.
    /// </summary>
    public OrderedList<NoiseData> CreateNonFilteredAcousticData()
    {
      var v_currentCorrectionFilter = CorrectionFilterType;
      var v_noiseData = NoiseData;

      var v_nonFilteredNoise = new OrderedList<NoiseData>();
      switch (v_currentCorrectionFilter)
      {
        case WeightFilter.None: // -> no additional Calculation
          return v_noiseData;
        case WeightFilter.A: // -> substract correction factor
          foreach (var v_item in v_noiseData)
          {
            if (v_item.AcousticPower != 0.0)
            {
              Double v_bandwidth = v_item.OctaveBandwidth;
              v_nonFilteredNoise.Add(new NoiseData(v_bandwidth, System.Math.Round(v_item.AcousticPower - Helper.GetValueOfAWeightingFunction(v_bandwidth))));
            }
          }
          return v_nonFilteredNoise;
        case WeightFilter.B:
          foreach (var v_item in v_noiseData)
          {
            if (v_item.AcousticPower != 0.0)
            {
              Double v_bandwidth = v_item.OctaveBandwidth;
              v_nonFilteredNoise.Add(new NoiseData(v_bandwidth, System.Math.Round(v_item.AcousticPower - Helper.GetValueOfBWeightingFunction(v_bandwidth))));
            }
          }
          return v_nonFilteredNoise;
        case WeightFilter.C:
          foreach (var v_item in v_noiseData)
          {
            if (v_item.AcousticPower != 0.0)
            {
              Double v_bandwidth = v_item.OctaveBandwidth;
              v_nonFilteredNoise.Add(new NoiseData(v_bandwidth, System.Math.Round(v_item.AcousticPower - Helper.GetValueOfCWeightingFunction(v_bandwidth))));
            }
          }
          return v_nonFilteredNoise;
        case WeightFilter.D:
          foreach (var v_item in v_noiseData)
          {
            if (v_item.AcousticPower != 0.0)
            {
              Double v_bandwidth = v_item.OctaveBandwidth;
              v_nonFilteredNoise.Add(new NoiseData(v_bandwidth, System.Math.Round(v_item.AcousticPower - Helper.GetValueOfDWeightingFunction(v_bandwidth))));
            }
          }
          return v_nonFilteredNoise;
        case WeightFilter.Z:
          throw new NotSupportedException("Z weight filter is not supported");
        default:
          throw new NotSupportedException("Current weight filter is invalid");
      }
    }

    /// <summary>
    /// Scans the list linearly and returns the first entry whose band equals the requested one
    /// exactly (double equality). If no entry matches, it outputs NaN and returns false.
    /// </summary>
    public Boolean TryGetAcousticPressure(System.Double octaveBandwidth, out System.Double acousticPressure)
    {
      foreach (var v_item in NoiseData)
      {
        if (v_item.OctaveBandwidth == octaveBandwidth)
        {
          acousticPressure = v_item.AcousticPower;
          return true;
        }
      }

      acousticPressure = System.Double.NaN;
      return false;
    }

    private Double GetAcousticPressure(Double octaveBandwidth)
    {
      foreach (var v_item in NoiseData)
      {
        if (v_item.OctaveBandwidth == octaveBandwidth)
        {
          return v_item.AcousticPower;
        }
      }

      return 0.0;
    }

    private void SetAcousticPressure(Double octaveBandwidth, Double acousticPressure)
    {
      // An existing entry is replaced by a new NoiseData instance rather than changed in place,
      // and the replacement keeps its list position; unknown bands are appended to the end.
      var v_index = LorsaRa.Common.Collections.Helper.IndexOf<NoiseData>(NoiseData, v_item => v_item.OctaveBandwidth == octaveBandwidth, true);
      if (v_index >= 0)
      {
        NoiseData[v_index] = new NoiseData(octaveBandwidth, acousticPressure);
        return;
      }

      NoiseData.Add(new NoiseData(octaveBandwidth, acousticPressure));
    }
    #endregion

    #region ISerializable
    public void Serialize(ISerializationData data)
    {
      // The list field is written directly, so a list that was never accessed is passed on as
      // null.
      data.AddValueType(_correctionFitlerType, "CorrectionFitlerType");
      data.AddArray(_noiseData, "NoiseData", true);
    }
    #endregion

    #region IDotNetCloneable
    protected override object DoClone(object context)
    {
      var v_clone = base.DoClone(context) as AcousticData;
      // The list is cloned separately so the copy does not share entries with the original, and
      // the clone's list is then registered on the clone rather than the source.
      v_clone._noiseData = _noiseData != null ? _noiseData.Clone() as LorsaRa.Common.Collections.OrderedList<NoiseData> : null;
      v_clone.RegisterSubChange(true, v_clone.NoiseData, "NoiseData");

      return v_clone;
    }
    #endregion

    #region Activator
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties
      {
        get { return true; }
      }

      /// <summary>
      /// Only the filter is set at creation; the list is added afterwards in FillProperties.
      /// </summary>
      public object CreateObject(IDeserializationData data)
      {
        return new AcousticData((WeightFilter)data.GetPropertyValue("CorrectionFitlerType"), null);
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        var v_data = data.GetPropertyValue("NoiseData") as IEnumerable<NoiseData>;
        // Nothing is added for missing or empty data, and the list stays unset until first
        // accessed.
        if (!v_data.IsNullOrEmpty())
        {
          var v_acousticData = item as AcousticData;
          // Notifications are suppressed during the bulk add, so loading does not raise a change
          // event for each entry.
          using (v_acousticData.NoiseData.SuppressChangeNotifications())
          {
            LorsaRa.Common.Collections.Helper.Add<NoiseData>(v_acousticData.NoiseData, v_data);
          }
        }
      }
    }
    #endregion

    #region NoiseProperty
    /// <summary>
    /// Exposes one band's power as a read-write Double property of an AcousticData owner.
    /// </summary>
    private class NoiseProperty : Property
    {
      Double _octaveBandwidth;

      public NoiseProperty(Double octaveBandwidth)
        : base("NoiseDataProperty", typeof(AcousticData), new MetadataCollection())
      {
        _octaveBandwidth = octaveBandwidth;
      }

      protected override Type GetValueType(object owner)
      {
        return typeof(Double);
      }

      protected override Boolean GetIsReadOnly(object owner)
      {
        return false;
      }

      protected override Boolean GetValue(object owner, out object value, Boolean throwExceptionIfNotFound)
      {
        var v_data = owner as AcousticData;
        // With throwExceptionIfNotFound set, the indexer is used, which returns 0.0 for a missing
        // band and reports success. Otherwise, TryGetAcousticPressure is used, giving NaN and
        // false.
        if (throwExceptionIfNotFound)
        {
          value = v_data[_octaveBandwidth];
          return true;
        }

        Double v_temp;
        var v_result = v_data.TryGetAcousticPressure(_octaveBandwidth, out v_temp);
        value = v_temp;
        return v_result;
      }

      protected override object GetDefaultValue(object owner)
      {
        return Double.NaN;
      }

      /// <summary>
      /// The value must be a boxed Double, or the cast throws; the indexer then replaces or appends
      /// that band's entry.
      /// </summary>
      protected override void SetValue(object owner, object value)
      {
        (owner as AcousticData)[_octaveBandwidth] = (Double)value;
      }
    }
    #endregion
  }
}
