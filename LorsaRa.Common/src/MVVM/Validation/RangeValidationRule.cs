/*
 * Validator that accepts a value only when it is of type T and lies inside an interval built from
 * the two bounds. The bounds are exclusive unless includingFrom or includingTo is set. A null
 * result means valid. Otherwise a localized message is returned, and the out-of-range message
 * includes the interval rendered with the optional qualities in the current culture.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;

namespace LorsaRa.Common.MVVM.Validation
{
    public class RangeValidationRule<T> : IValueValidator
    {
        private Interval<T> _containment;

        public RangeValidationRule(T fromValue, T toValue, bool includingFrom = false, bool includingTo = false, IQuality quality = null, IQuality displayQuality = null)
        {
            _containment = new Interval<T>(fromValue, includingFrom, toValue, includingTo, false);
            Quality = quality;
            DisplayQuality = displayQuality;
        }

        public T FromValue { get { return _containment.FromValue; } }
        public T ToValue { get { return _containment.ToValue; } }
        public bool IncludeFrom { get { return _containment.IncludingFrom; } }
        public bool IncludeTo { get { return _containment.IncludingTo; } }
        public IQuality Quality { get; }
        public IQuality DisplayQuality { get; }

        #region IValueValidator Members

        public string Validate(object value, object owner)
        {
            // The check is on the boxed type, so null, or a boxed int when T is double, gets the
            // invalid-value message instead of a range check.
            if (!(value is T))
                return ResourceValue<string>.GetValue("ValidationError_InvalidValue");

            if (!_containment.Contains((T)value))
                return string.Format(ResourceValue<string>.GetValue("Validation_ValueContainmentFormat2"), GetContainmentText(System.Globalization.CultureInfo.CurrentCulture));

            return null;
        }

        private string GetContainmentText(System.Globalization.CultureInfo cultureInfo)
        {
            if (_containment is null)
                return _containment.ToString();

            return _containment.ToString(Quality, DisplayQuality, cultureInfo);
        }

        #endregion
    }
}
