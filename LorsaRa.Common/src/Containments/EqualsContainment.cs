/*
 * Contains exactly the values equal to the stored Value under the default equality comparer, so
 * two nulls count as equal.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Containments
{
  public class EqualsContainment<T> : ValueWritable<T>, IContainment<T>
  {
    public EqualsContainment(T value) : base(value) { }

    public bool Contains(T item)
    {
      return EqualityComparer<T>.Default.Equals(this.Value, item);
    }
  }
}
