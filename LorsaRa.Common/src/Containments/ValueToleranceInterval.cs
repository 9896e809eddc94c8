/*
 * Intervals around a value whose bounds can also be read and written as tolerances. The lower
 * tolerance is the distance from FromValue up to Value, and the upper one is the distance from
 * Value to ToValue. Tolerances are not stored: they are derived from the endpoints on each read,
 * and setting one moves the matching endpoint. Subclasses provide the arithmetic, and the
 * single-type variant reduces it to Add and Subtract.
 */
namespace LorsaRa.Common.Containments
{
    public abstract class ValueToleranceInterval<V, TV> : ValueInterval<V>, IValueToleranceIntervalWritable<V, TV>
    {
        protected abstract TV Subtract(V value1, V value2);

        protected abstract V AddTolerance(V value, TV tolerance);
        protected abstract V SubtractTolerance(V value, TV tolerance);

        public ValueToleranceInterval(V value, V value1, bool including1, V value2, bool including2, bool swapIfRequired = false)
            :
            base(value, value1, including1, value2, including2, swapIfRequired)
        {
        }

        public ValueToleranceInterval(V value, TV lowerTolerance, bool includingFrom, TV upperTolerance, bool includingTo)
            :
            base(value)
        {
            // Starting from the single-point interval, the steps run lower tolerance, from-flag,
            // upper tolerance, then to-flag, and each is validated as it is set.
            LowerTolerance = lowerTolerance;
            IncludingFrom = includingFrom;
            UpperTolerance = upperTolerance;
            IncludingTo = includingTo;
        }

        public ValueToleranceInterval(V value)
            :
            base(value)
        {
        }

        public TV LowerTolerance
        {
            get
            {
                // For value 10, from 8 and to 13, LowerTolerance is 2 and UpperTolerance is 3.
                return Subtract(Value, FromValue);
            }
            set
            {
                SetTolerance(value, true);
            }
        }

        public TV UpperTolerance
        {
            get
            {
                return Subtract(ToValue, Value);
            }
            set
            {
                SetTolerance(value, false);
            }
        }

        public void Tolerate(V value)
        {
            // Tolerances are read before Set because they are derived from the current endpoints;
            // with value 10 and tolerances 2 and 3, Tolerate(20) gives from 18 and to 23.
            var lt = LowerTolerance;
            var ut = UpperTolerance;

            var vFrom = SubtractTolerance(value, lt);
            var vTo = AddTolerance(value, ut);

            Set(value, vFrom, IncludingFrom, vTo, IncludingTo, false);
        }

        public override string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                format = "{4} -{0}{1} +{2}{3}";

            // Value 10, lower 2 included and upper 3 excluded print as "10 -<2 +3)".
            return string.Format(formatProvider, format,
                IncludingFrom ? '<' : '(', LowerTolerance,
                UpperTolerance, IncludingTo ? '>' : ')', Value);
        }

        protected virtual void SetTolerance(TV tolerance, bool lower)
        {
            if (lower)
            {
                FromValue = SubtractTolerance(Value, tolerance);

                OnPropertyChanged("LowerTolerance");
            }
            else
            {
                ToValue = AddTolerance(Value, tolerance);

                OnPropertyChanged("UpperTolerance");
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Endpoint changes also change the derived tolerances, so they are announced under the
            // tolerance names too.
            if (propertyName == "FromValue")
            {
                OnPropertyChanged("LowerTolerance");
            }
            else if (propertyName == "ToValue")
            {
                OnPropertyChanged("UpperTolerance");
            }
        }
    }

    public abstract class ValueToleranceInterval<T> : ValueToleranceInterval<T, T>, IValueToleranceIntervalWritable<T>
    {
        protected abstract T Add(T value1, T value2);

        public ValueToleranceInterval(T value, T value1, bool including1, T value2, bool including2, bool swapIfRequired)
            :
            base(value, value1, including1, value2, including2, swapIfRequired)
        {
        }

        public ValueToleranceInterval(T value, T lowerTolerance, bool includingFrom, T upperTolerance, bool includingTo)
            :
            base(value, lowerTolerance, includingFrom, upperTolerance, includingTo)
        {
        }

        public ValueToleranceInterval(T value)
            :
            base(value)
        {
        }

        /// <summary>
        /// Value and tolerance share one type here, so adding and subtracting a tolerance are plain
        /// Add and Subtract.
        /// </summary>
        protected sealed override T AddTolerance(T value, T tolerance)
        {
            return Add(value, tolerance);
        }

        protected sealed override T SubtractTolerance(T value, T tolerance)
        {
            return Subtract(value, tolerance);
        }
    }
}
