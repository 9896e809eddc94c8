/*
 * A mutable struct interval over doubles, with an inclusion flag for each end and an IsSwapped
 * flag recording that the ends were given in reverse order. The setters keep FromValue <= ToValue
 * and allow equal ends only when both are included. Set assigns several fields at once and
 * restores them if validation fails. Static helpers intersect and transform intervals, instance
 * methods test containment and widen the interval, and the nested Activator rebuilds an instance
 * from the five serialized values. Being a struct, it is copied on assignment, so changes made
 * through a copy leave the original alone.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Containments
{
  public struct DoubleInterval : IIntervalWritable<double>, IContainment<IInterval<double>>, ISerializable
  {
    #region Constructors

    /// <summary>
    /// Reversed ends are not swapped here, so value1 &gt; value2 throws.
    /// </summary>
    public DoubleInterval(double fromValue, bool includingFrom, 
      double toValue, bool includingTo)
      : this(fromValue, includingFrom, toValue, includingTo, false)
    { }

    public DoubleInterval(double value)
      : this(value, true, value, true)
    { }

    /// <summary>
    /// With lessThen true the result is [-infinity, value] with including applied to the upper end,
    /// so (5, false, true) gives [-inf, 5). With lessThen false it is [value, +infinity] with
    /// including applied to the lower end.
    /// </summary>
    public DoubleInterval(double value, bool including, bool lessThen)
      : this(lessThen ? Double.NegativeInfinity : value, lessThen ? true : including,
              lessThen ? value : Double.PositiveInfinity, lessThen ? including : true)
    { }
    
    /// <summary>
    /// Fields start zeroed by this(); Set then validates and assigns the ends, swapping them if
    /// asked.
    /// </summary>
    public DoubleInterval(double value1, bool including1, 
      double value2, bool including2, bool swapIfRequired)
      : this()
    {
      _includingFrom = true;
      _includingTo = true;

      Set(value1, including1,
        value2, including2, swapIfRequired);
    }

    /// <summary>
    /// Copies the ends, the flags and IsSwapped through Set&lt;T&gt;.
    /// </summary>
    public DoubleInterval(IInterval<double> interval)
      : this()
    {
      this.Set(interval);
    }

    #endregion

    #region Properties

    public double FromValue
    {
      get { return _fromValue; }
      set { SetValue(value, true); }
    }
    public double ToValue
    {
      get { return _toValue; }
      set { SetValue(value, false); }
    }

    public bool IncludingFrom
    {
      get { return _includingFrom; }
      set
      {
        // A single-point interval must keep both ends included, since [v, v) would contain
        // nothing.
        if (this.FromValue == this.ToValue && (value == false))
        {
          throw new ArgumentException("FromValue must be < ToValue.");
        }
        _includingFrom = value;
      }
    }
    public bool IncludingTo
    {
      get { return _includingTo; }
      set
      {
        if (this.FromValue == this.ToValue && (value == false))
        {
          throw new ArgumentException("FromValue must be < ToValue.");
        }
        _includingTo = value;
      }
    }
    public bool IsSwapped
    {
      get { return _isSwapped; }
      set { _isSwapped = value; }
    }

    /// <summary>
    /// Infinite for Full and zero for a single point.
    /// </summary>
    public double Length { get { return ToValue - FromValue; } }
    static public readonly DoubleInterval Full = new DoubleInterval(double.NegativeInfinity, true,
                                                                    double.PositiveInfinity, true);   
    #endregion

    #region Methods

    /// <summary>
    /// The start is the larger of the two starts and the end is the smaller of the two ends; on a
    /// tie, that end is included only when both intervals include it. For example, [0, 5) and [3,
    /// 8] give [3, 5), while [0, 3) and [3, 8] meet only at an excluded 3 and give null.
    /// </summary>
    public static Nullable<DoubleInterval> Intersect<T>(T i1, T i2)
      where T : IInterval<double>
    {
      double fromValue, toValue;
      bool fromIncluding, toIncluding;

      int compareResult = i1.FromValue.CompareTo(i2.FromValue);
      if (compareResult > 0)
      {
        fromValue = i1.FromValue;
        fromIncluding = i1.IncludingFrom;
      }
      else if (compareResult < 0)
      {
        fromValue = i2.FromValue;
        fromIncluding = i2.IncludingFrom;
      }
      else
      {
        fromValue = i1.FromValue;
        fromIncluding = i1.IncludingFrom && i2.IncludingFrom;
      }

      compareResult = i1.ToValue.CompareTo(i2.ToValue);
      if (compareResult > 0)
      {
        toValue = i2.ToValue;
        toIncluding = i2.IncludingTo;
      }
      else if (compareResult < 0)
      {
        toValue = i1.ToValue;
        toIncluding = i1.IncludingTo;
      }
      else
      {
        toValue = i1.ToValue;
        toIncluding = i1.IncludingTo && i2.IncludingTo;
      }

      compareResult = fromValue.CompareTo(toValue);
      if (compareResult < 0 || (compareResult == 0 && fromIncluding && toIncluding))
      {
        return new DoubleInterval(fromValue, fromIncluding, toValue, toIncluding);
      }
      return null;
    }
    /// <summary>
    /// Each end is mapped separately and swapped if the transform reverses the order, so [1, 2)
    /// under x =&gt; -x gives (-2, -1] with IsSwapped true.
    /// </summary>
    public static DoubleInterval Transform<T>(T interval, Func<double, double> transform)
      where T : IInterval<double>
    {
      double fromValue = transform(interval.FromValue);
      double toValue = transform(interval.ToValue);

      return new DoubleInterval(fromValue, interval.IncludingFrom, toValue, interval.IncludingTo, true);
    }
    public void Set(double value1, bool including1, 
      double value2, bool including2, bool swapIfRequired)
    {
      // Computed from the raw order before any swap, and stored in IsSwapped only if validation
      // passes.
      bool isSwapped = value1 > value2;
      if (swapIfRequired && (isSwapped))
      {
        {
          var tempValue = value1; value1 = value2; value2 = tempValue;
        }
        {
          var tempIncluding = including1; including1 = including2; including2 = tempIncluding;
        }
      }
      // _toValue is not saved because the ToValue setter throws before assigning it.
      double fromValue = _fromValue;
      bool includingFrom = _includingFrom;
      bool includingTo = _includingTo;
      try
      {
        // _fromValue is set directly, so only the ToValue setter checks the order, against the new
        // start and both new flags.
        _fromValue = value1;
        _includingFrom = including1;
        _includingTo = including2;

        ToValue = value2;

        IsSwapped = isSwapped;
      }
      catch
      {
        _fromValue = fromValue;
        _includingFrom = includingFrom;
        _includingTo = includingTo;
        throw;
      }
    }
    public void Set<T>(T interval)
      where T : IInterval<double>
    {
      // IsSwapped is copied after Set because Set derives it from the order of the given ends,
      // which is already ascending here.
      Set(interval.FromValue, interval.IncludingFrom, interval.ToValue, interval.IncludingTo, false);
      IsSwapped = interval.IsSwapped;
    }

    /// <summary>
    /// A value is inside when it lies strictly between the ends or equals an included end.
    /// </summary>
    public bool Contains(double value)
    {
      int compareResult = value.CompareTo(this.FromValue);
      int compare2Result = value.CompareTo(this.ToValue);
      if (compareResult > 0 && compare2Result < 0) { return true; }
      if (this.IncludingFrom && compareResult == 0) { return true; }
      if (this.IncludingTo && compare2Result == 0) { return true; }
      return false;
    }
    public bool Contains(IInterval<double> interval)
    {
      if (interval == null)
      {
        throw new ArgumentNullException("interval");
      }
      return this.Contains<IInterval<double>>(interval);
    }
    /// <summary>
    /// The end side mirrors the start, so an equal end matches when the flags agree or when this
    /// end is included. So [0, 5] contains (0, 5), while (0, 5) does not contain [0, 5].
    /// </summary>
    public bool Contains<T>(T interval) where T : IInterval<double>
    {
      int fromCompareToResult = this.FromValue.CompareTo(interval.FromValue);
      int toCompareToResult = this.ToValue.CompareTo(interval.ToValue);
      // Equal starts match when the flags agree or when this start is included.
      bool fromMatches = fromCompareToResult < 0 ||
        (fromCompareToResult == 0 && (this.IncludingFrom == interval.IncludingFrom || this.IncludingFrom));
      bool toMatches = toCompareToResult > 0 ||
        (toCompareToResult == 0 && (this.IncludingTo == interval.IncludingTo || this.IncludingTo));
      return fromMatches && toMatches;
    }

    /// <summary>
    /// Widens this interval to cover the other one; it never shrinks. Each end takes the other
    /// interval's flag when that end is strictly farther out, and is included when the ends are
    /// equal and the other includes it.
    /// </summary>
    public void Include<T>(T interval, bool mustIntersect) where T : IInterval<double>
    {
      // Intervals that only touch at an excluded point count as not intersecting, so widening [0,
      // 3) with [3, 5] throws.
      if (mustIntersect)
      {
        if (Intersect(this, new DoubleInterval(interval)) == null)
        {
          throw new ArgumentOutOfRangeException("interval", interval, "Must intersect with me.");
        }
      }
      // FromValue is set before its flag. The new start is below the old one and so below ToValue,
      // which lets the setter's order check pass.
      if (interval.FromValue < this.FromValue)
      {
        FromValue = interval.FromValue;
        IncludingFrom = interval.IncludingFrom;
      }
      else if (interval.FromValue == this.FromValue && interval.IncludingFrom)
        IncludingFrom = true;
      if (interval.ToValue > this.ToValue)
      {
        ToValue = interval.ToValue;
        IncludingTo = interval.IncludingTo;
      }
      else if (interval.ToValue == this.ToValue && interval.IncludingTo)
        IncludingTo = true;
    }

    /// <summary>
    /// Ignores the flags and IsSwapped, so intervals that differ only in those share a hash code.
    /// </summary>
    public override int GetHashCode() { return FromValue.GetHashCode() * ToValue.GetHashCode(); }

    /// <summary>
    /// A linear point by ratio, not clamped: [2, 6] with 0.25 gives 3, and with 1.5 gives 8.
    /// </summary>
    public double Bisect(double ratio)
    {
      return this.FromValue + this.Length * ratio;
    }

    public Nullable<DoubleInterval> Intersect(DoubleInterval interval)
    {
      return Intersect(this, interval);
    }

    #endregion

    #region IXmlWritable Members

    /// <summary>
    /// Writes the fields under the names the Activator reads back.
    /// </summary>
    public void Serialize(ISerializationData data)
    {
      data.AddValueType(_fromValue, "FromValue");
      data.AddValueType(_toValue, "ToValue");
      data.AddValueType(_includingFrom, "IncludingFrom");
      data.AddValueType(_includingTo, "IncludingTo");
      data.AddValueType(this._isSwapped, "IsSwapped");
    }

    #endregion

    #region IValueWritable Members

    public Nullable<bool> SetFrom(object value) { throw new NotImplementedException(); }

    #endregion

    #region ICloneable Members

    /// <summary>
    /// Returning this from a struct boxes a copy, so the clone is independent of the original.
    /// </summary>
    object ICloneable.Clone() { return this; }

    #endregion

    #region IEquatable Members

    /// <summary>
    /// IsSwapped takes part in the comparison, so [1, 2] built directly is not equal to one built
    /// by swapping 2 and 1.
    /// </summary>
    public bool Equals(IInterval<double> other)
    {
      if (other == null) { return false; }
      return EqualityComparer<double>.Default.Equals(this.FromValue, other.FromValue) &&
             this.IncludingFrom == other.IncludingFrom &&
             EqualityComparer<double>.Default.Equals(this.ToValue, other.ToValue) &&
             this.IncludingTo == other.IncludingTo &&
             this.IsSwapped == other.IsSwapped;
    }

    #endregion

    #region Object Members

    public override bool Equals(object obj)
    {
      // Accepts any IInterval<double>, so other implementations with the same values compare
      // equal.
      var other = obj as IInterval<double>;
      return other != null && this.Equals(other);
    }

    public override string ToString()
    {
      return Helper.ToString<double>(this, null, null, null);
    }

    #endregion

    /// <summary>
    /// The moving end is checked against the other end: a start above the end or an end below the
    /// start throws, and equal ends need both flags included. For example, with ToValue 5 and
    /// IncludingTo false, setting FromValue to 5 throws.
    /// </summary>
    private void SetValue(double value, bool fromValue)
    {
      if (fromValue == true)
      {
        int compareResult = value.CompareTo(this.ToValue);
        if (compareResult > 0)
        {
          throw new ArgumentOutOfRangeException("FromValue", value, "Must be <= ToValue.");
        }
        if (compareResult == 0)
        {
          if (!IncludingFrom || !IncludingTo)
          {
            throw new ArgumentOutOfRangeException("FromValue", value, "Must be < ToValue.");
          }
        }
        _fromValue = value;
      }
      else
      {
        int compareResult = value.CompareTo(this.FromValue);
        if (compareResult < 0)
        {
          throw new ArgumentOutOfRangeException("ToValue", value, "Must be >= FromValue.");
        }
        if (compareResult == 0)
        {
          if (!IncludingFrom || !IncludingTo)
          {
            throw new ArgumentOutOfRangeException("ToValue", value, "Must be > FromValue.");
          }
        }
        _toValue = value;
      }
    }
    #region Variables

    private double _fromValue;
    private double _toValue;
    private bool _includingFrom;
    private bool _includingTo;
    private bool _isSwapped;

    #endregion

    public class Activator : IObjectActivator
    {
      #region IObjectActivator Members

      /// <summary>
      /// False because CreateObject restores every value.
      /// </summary>
      public bool CanFillProperties { get { return false; } }

      public object CreateObject(IDeserializationData data)
      {
        double fromValue = (double)data.GetPropertyValue("FromValue");
        double toValue = (double)data.GetPropertyValue("ToValue");
        bool includingFrom = (bool)data.GetPropertyValue("IncludingFrom");
        bool includingTo = (bool)data.GetPropertyValue("IncludingTo");
        bool isSwapped = (bool)data.GetPropertyValue("IsSwapped");
        // The stored IsSwapped is passed as swapIfRequired, and then restored after construction,
        // since the constructor takes the flag from the comparison of the stored ends.
        var interval = new DoubleInterval(fromValue, includingFrom, toValue, includingTo, isSwapped);
        interval.IsSwapped = isSwapped;
        return interval;
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotImplementedException();
      }

      #endregion
    }
  }
}
