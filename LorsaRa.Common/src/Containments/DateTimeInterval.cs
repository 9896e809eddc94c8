/*
 * An interval over DateTime values that stores each end in UTC, converting any non-UTC value
 * before the base class sets it.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Containments
{
  public class DateTimeInterval : Interval<DateTime>
  {
    public DateTimeInterval(DateTime fromValue, bool includingFrom, DateTime toValue, bool includingTo) : this(fromValue, includingFrom, toValue, includingTo, false) { }
    public DateTimeInterval(DateTime value) : this(value, true, value, true) { }
    public DateTimeInterval(DateTime value1, bool including1, DateTime value2, bool including2, bool swapIfRequired) : base(value1, including1, value2, including2, swapIfRequired) { }

    /// <summary>
    /// Spans MinValue to MaxValue inclusive, and a new instance is built on each read.
    /// </summary>
    public static DateTimeInterval Full { get { return new DateTimeInterval(DateTime.MinValue, true, DateTime.MaxValue, true); } }

    protected override void SetValue(DateTime value, bool fromValue)
    {
      // ToUniversalTime treats an Unspecified kind as local time.
      if (value.Kind != DateTimeKind.Utc)
      {
        value = value.ToUniversalTime();
      }
      base.SetValue(value, fromValue);
    }
  }
}
