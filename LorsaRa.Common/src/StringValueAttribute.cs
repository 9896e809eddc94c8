/*
 * Attribute holding one string, set through its constructor.
 */
using System;

namespace LorsaRa.Common
{
  public class StringValueAttribute : Attribute
  {
    public string StringValue
    {
      get;
      protected set;
    }

    public StringValueAttribute(string value)
    {
      this.StringValue = value;
    }
  }
}
