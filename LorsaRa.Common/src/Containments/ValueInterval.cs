/*
 * Interval that also carries a Value of its own and keeps it consistent with the endpoints by
 * validating after every change and rolling back on failure. Endpoint and inclusion changes from
 * the base go through the overridden SetValue and SetIncluding, which re-check Value against the
 * new bounds. A new Value is checked through Validate before it is stored and announced. Static
 * Transform methods map the value and both endpoints through a function, either into a new
 * interval or into a writable one.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common.Events;

namespace LorsaRa.Common.Containments
{
    public class ValueInterval<T> : Interval<T>, IValueIntervalWritable<T>
    {
        private T _value;

        public ValueInterval(T value, T value1, bool including1, T value2, bool including2, bool swapIfRequired = false)
            :
            base()
        {
            Set(value, value1, including1, value2, including2, swapIfRequired);
        }

        public ValueInterval(T value)
            :
            base()
        {
            // A single value gives the interval from that value to itself, with both ends
            // included.
            Set(value, value, true, value, true, false);
        }

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                SetValue(value);
            }
        }

        public static IValueInterval<T> Transform(IValueInterval<T> interval, Func<T, T> transform)
        {
            var from = transform(interval.FromValue);
            var to = transform(interval.ToValue);

            // swapIfRequired is true so that an order-reversing function, such as negation turning
            // 1..5 into -1..-5, still yields a valid interval.
            return new ValueInterval<T>(transform(interval.Value), from, interval.IncludingFrom, to, interval.IncludingTo, true);
        }

        public static void Transform(IValueIntervalWritable<T> interval, Func<T, T> transform)
        {
            var from = transform(interval.FromValue);
            var to = transform(interval.ToValue);
            // All three results are computed before Set, so each one reads the interval's original
            // values.
            var value = transform(interval.Value);

            interval.Set(value, from, interval.IncludingFrom, to, interval.IncludingTo, true);
        }

        public virtual void Set(T value, T value1, bool including1, T value2, bool including2, bool swapIfRequired)
        {
            var valueOld = _value;

            try
            {
                // The new value is put in place first so that the validation run by the base Set
                // checks the new bounds against the value being set, not the old one.
                _value = value;

                Set(value1, including1, value2, including2, swapIfRequired);

                // Restoring the old value and then assigning through Value means the change is
                // validated and announced only when the value really differs.
                _value = valueOld;

                Value = value;                
            }
            catch
            {
                _value = valueOld;
                throw;
            }
        }

        public override bool? SetFrom(object value)
        {
            if (value is IValueInterval<T>)
            {
                SetFrom(value as IValueInterval<T>);
                return true;
            }

            if (value is IInterval<T>)
            {
                base.SetFrom(value);
                return null;
            }

            return false;
        }

        public void SetFrom(IValueInterval<T> interval)
        {
            if (interval == null)
                throw new ArgumentNullException("interval");

            Set(interval.Value, interval.FromValue, interval.IncludingFrom,
                interval.ToValue, interval.IncludingTo, false);

            // Set is called without swapping, so the source's swap state is copied explicitly
            // afterwards.
            IsSwapped = interval.IsSwapped;
        }

        public T GetValue(T defaultValue)
        {
            return _value;
        }

        public bool ClearValue()
        {
            // Clearing goes through validation like any assignment, so it can throw if default(T)
            // is rejected.
            Value = default(T);

            return true;
        }

        public override string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                format = "{0}{1}; {4}; {2}{3}";

            // With the default format, from 1 included, to 5 excluded and value 3 print as "<1; 3;
            // 5)".
            return string.Format(formatProvider, format,
                IncludingFrom ? '<' : '(', FromValue,
                ToValue, IncludingTo ? '>' : ')', Value);
        }

        protected virtual void Validate(T value)
        {
            ValidationHelper.ValidateArgument(value, this, "Value");
        }

        protected override void SetValue(T value, bool from)
        {
            // The previous endpoint is kept so the change can be undone when Value no longer
            // validates against the new bounds.
            var oldValue = from ? FromValue : ToValue;

            base.SetValue(value, from);

            try
            {
                Validate(Value);
            }
            catch
            {
                base.SetValue(oldValue, from);
                throw;
            }
        }

        protected override void SetIncluding(bool value, bool from)
        {
            var includingOld = from ? IncludingFrom : IncludingTo;

            base.SetIncluding(value, from);

            try
            {
                Validate(Value);
            }
            catch
            {
                base.SetIncluding(includingOld, from);
                throw;
            }
        }

        protected virtual void SetValue(T value)
        {
            Validate(value);
            DoSetValue(value);
        }

        protected void DoSetValue(T value)
        {
            this.SetValue("Value", value, ref _value, true);
        }
    }
}
