/*
 * Attribute carrying one string, which is given to the constructor and read through StringValue.
 */
using System;

namespace LorsaRa.Data
{
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            this.StringValue = value;
        }

        public string StringValue { get; protected set; }
    }
}
