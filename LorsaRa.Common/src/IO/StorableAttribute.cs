/*
 * Parameterless marker attribute that may only be applied to properties.
 */
using System;

namespace LorsaRa.Common.IO
{
  [AttributeUsage(AttributeTargets.Property)]
  public class StorableAttribute : Attribute
  {
    public StorableAttribute()
    { }
  }
}
