/*
 * Converts interval ends between a value type T and a plain representation PlainT, clamping at
 * configured limits. Convert maps a plain value to T through a supplied delegate or IConvertible,
 * adjusts it from the display quality to the quality, and replaces it with the limit when it falls
 * outside. ConvertBack does the reverse and returns the plain limit for values at or beyond the
 * limit. From ends use the From limits and to ends use the To limits.
 */
using LorsaRa.Common.Qualities;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorsaRa.Common.Containments
{
  public class DefaultIntervalValueConverter<T, PlainT> : IIntervalValueConverter<T, PlainT>
  {
	  /// <summary>
	  /// Null comparers fall back to the default comparers, and null conversion delegates leave
	  /// conversion to IConvertible.
	  /// </summary>
	  public DefaultIntervalValueConverter(T limitFrom, T limitTo, PlainT limitPlainFrom, PlainT limitPlainTo,
      IQuality quality = null, IQuality displayQuality = null, 
      IComparer<T> comparer = null, IComparer<PlainT> plainComparer = null,
      Func<PlainT, CultureInfo, T> fromPlainConvert = null, Func<T, CultureInfo, PlainT> toPlainConvert = null)
    {
      _limitFrom = limitFrom;
      _limitPlainFrom = limitPlainFrom;
      _limitPlainTo = limitPlainTo;
      _limitTo = limitTo;
      this.Quality = quality;
      this.DisplayQuality = displayQuality;
      _comparer = comparer ?? Comparer<T>.Default;
      _plainComparer = plainComparer ?? Comparer<PlainT>.Default;
      _fromPlainConvert = fromPlainConvert; _toPlainConvert = toPlainConvert;
    }

    /// <summary>
    /// Generic over its own type parameters, so it builds a converter for any TValue and
    /// TPlainValue regardless of the class's T and PlainT.
    /// </summary>
    public static IIntervalValueConverter<TValue, TPlainValue> Create<TValue, TPlainValue>(TValue limitFrom, TValue limitTo, TPlainValue limitPlainFrom, TPlainValue limitPlainTo, IQuality quality = null, IQuality displayQuality = null)
      where TPlainValue : System.IComparable<TPlainValue>, IConvertible
    {
        return new DefaultIntervalValueConverter<TValue, TPlainValue>(limitFrom, limitTo, limitPlainFrom, limitPlainTo, quality, displayQuality);
    }

    public IQuality DisplayQuality {
        get ;
    }


    public IQuality Quality {
        get ;
    }


    public bool AreEquals(PlainT x, PlainT y) { return _plainComparer.Compare(x, y) == 0; }

    public T Convert(PlainT plainValue, bool isFromValue, bool including, CultureInfo culture)
    {
      T limit = isFromValue ? _limitFrom : _limitTo;
      return DoConvert(plainValue, limit, isFromValue, including, culture);
    }

    public PlainT ConvertBack(T value, bool isFromValue, bool including, CultureInfo culture)
    {
      T limit = isFromValue ? _limitFrom : _limitTo;
      return DoConvertBack(value, limit, isFromValue, including, culture);
    }

    /// <summary>
    /// A plain value equal to the plain limit maps straight to the limit, and any exception during
    /// conversion also yields the limit. Otherwise the result is clamped: with limitFrom 0, a from
    /// value that converts to -5 returns 0.
    /// </summary>
    private T DoConvert(PlainT plainVale, T limit, bool isFromValue, bool including, CultureInfo culture)
    {
      PlainT limitPlain = isFromValue ? _limitPlainFrom : _limitPlainTo;
      if (AreEquals(limitPlain, plainVale)) { return limit; }

      T targetValue = default(T);
      try
      {
        targetValue = DoConvert(plainVale, culture);
        targetValue = DoConvertByQuality(targetValue, this.DisplayQuality, this.Quality);
      }
      catch { return limit; }

      bool isInLimit = false;
      if (isFromValue)
      {
        if (including) { isInLimit = _comparer.Compare(targetValue, limit) < 0; }
        else { isInLimit = _comparer.Compare(targetValue, limit) <= 0; }
      }
      else
      {
        if (including) { isInLimit = _comparer.Compare(targetValue, limit) > 0; }
        else { isInLimit = _comparer.Compare(targetValue, limit) >= 0; }
      }

      return isInLimit ? limit : targetValue;
    }

    /// <summary>
    /// The supplied delegate takes priority over IConvertible. A value that is neither throws, and
    /// the calling DoConvert turns that into the limit.
    /// </summary>
    private T DoConvert(PlainT plainValue, CultureInfo culture)
    {
      if (_fromPlainConvert != null) { return _fromPlainConvert(plainValue, culture); }
      if (plainValue is System.IConvertible) { return (T)(plainValue as IConvertible).ToType(typeof(T), culture); }
      throw new System.InvalidOperationException("Can not convert value from " + typeof(PlainT).Name + " type to " + typeof(T).Name + " type");
    }

    /// <summary>
    /// Values at or beyond the limit, equality included, map to the plain limit whatever the
    /// including flag. For example, with limitTo 100, a to value of 120 returns limitPlainTo. Other
    /// values are converted from quality back to display quality before the plain conversion.
    /// </summary>
    private PlainT DoConvertBack(T value, T limit, bool isFromValue, bool including, CultureInfo culture)
    {
      bool isInLimit = false;
      if (isFromValue)
      {
        isInLimit = _comparer.Compare(value, limit) <= 0;
      }
      else
      {
        isInLimit = _comparer.Compare(value, limit) >= 0;
      }
      if (isInLimit) { return isFromValue ? _limitPlainFrom : _limitPlainTo; }
      
      value = DoConvertByQuality(value, this.Quality, this.DisplayQuality);
      return DoConvertBack(value, culture);
    }

    private PlainT DoConvertBack(T value, CultureInfo culture)
    {
      if (_toPlainConvert != null) { return _toPlainConvert(value, culture); }
      if (value is System.IConvertible) { return (PlainT)(value as IConvertible).ToType(typeof(PlainT), culture); }
      throw new System.InvalidOperationException("Can not convert value from " + typeof(T).Name + " type to " + typeof(PlainT).Name + " type");
    }

    /// <summary>
    /// Quality conversion applies only when both qualities are set; otherwise the value passes
    /// through unchanged.
    /// </summary>
    private static T DoConvertByQuality(T value, IQuality source, IQuality target)
    {
      if (source != null && target != null) { return LorsaRa.Common.Qualities.Helper.Convert(value, source, target); }
      return value;
    }

    #region Variables

    private T _limitFrom;
    private T _limitTo;
    private PlainT _limitPlainFrom;
    private PlainT _limitPlainTo;
    private IComparer<T> _comparer;
    private IComparer<PlainT> _plainComparer;
    private Func<PlainT, CultureInfo, T> _fromPlainConvert;
    private Func<T, CultureInfo, PlainT> _toPlainConvert;

    #endregion
  }
}
