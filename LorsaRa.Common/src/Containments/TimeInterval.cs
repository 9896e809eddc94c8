/*
 * Defines an interval over double values with both ends marked as included or excluded, plus a
 * nested activator that rebuilds one during deserialization. The activator reads all four
 * constructor arguments by property name in a single constructor call. For that reason it reports
 * CanFillProperties as false and refuses to fill an existing object.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Containments
{
    public class TimeInterval : Interval<double>
    {
        public TimeInterval(double fromValue, bool includingFrom, double toValue, bool includingTo) 
            : base(fromValue, includingFrom, toValue, includingTo)
        {
        }

        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new TimeInterval(data.GetPropertyValue<double>(nameof(FromValue)),
                                        data.GetPropertyValue<bool>(nameof(IncludingFrom)),
                                        data.GetPropertyValue<double>(nameof(ToValue)),
                                        data.GetPropertyValue<bool>(nameof(IncludingTo)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
    }
}
