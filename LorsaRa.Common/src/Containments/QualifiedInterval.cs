/*
 * Intervals tied to a quality, so endpoints can be converted between qualities and compared with
 * values of another quality. The abstract class validates endpoints against its quality and
 * exposes them as qualified values. It converts by handing a per-value conversion to the
 * subclass's Transform. QualifiedInterval<T> wraps a plain interval, and QualifiedValueInterval<T>
 * wraps an interval that carries an inner value.
 */
using System;

using LorsaRa.Common.Qualities;

namespace LorsaRa.Common.Containments
{
    public abstract class QualifiedInterval<I, V> : QualifiedValueWritable<I, V>, IInterval<IQualifiedValue<V>>
        where I : IInterval<V>
    {
        protected abstract I Transform(Func<V, V> transform, bool inPlace);

        public QualifiedInterval(I value, IQuality<V> quality)
            :
            base(value, quality)
        {
        }

        protected override void DoValidate(I value)
        {
            ValidationHelper.ValidateNonNullArgument(value, "Value");

            // Only the endpoint values are checked against the quality; the inclusion flags are
            // not.
            Quality.Validate(value.FromValue);
            Quality.Validate(value.ToValue);
        }

        protected override I Convert(IQuality<V> target, IConverter<V> converter, bool inPlace)
        {
            // Each value is converted from the current Quality to target; inPlace decides whether
            // the wrapped interval may be changed or a new one must be built.
            return Transform(v => converter.Convert(v, Quality, target), inPlace);
        }

        public IQualifiedValue<V> FromValue
        {
            get
            {
                // A new QualifiedValue is created on every read, pairing the endpoint with this
                // interval's quality.
                return new QualifiedValue<V>(Value.FromValue, Quality);
            }
        }

        public IQualifiedValue<V> ToValue
        {
            get
            {
                return new QualifiedValue<V>(Value.ToValue, Quality);
            }
        }

        public bool IncludingFrom
        {
            get
            {
                return Value.IncludingFrom;
            }
        }

        public bool IncludingTo
        {
            get
            {
                return Value.IncludingTo;
            }
        }

        public bool IsSwapped
        {
            get
            {
                return Value.IsSwapped;
            }
        }

        public bool Equals(IInterval<IQualifiedValue<V>> other)
        {
            throw new NotSupportedException();
        }

        public bool Contains(IQualifiedValue<V> item)
        {
            // The item is first converted from its own quality into this one, so values of
            // different qualities are compared on the same scale.
            var value = item.Value.Convert(item.Quality, Quality);
            return Value.Contains(value);
        }

        public bool Contains(IInterval<IQualifiedValue<V>> item)
        {
            // Only the two endpoint values are tested; the argument's inclusion flags are not
            // consulted.
            return Contains(item.FromValue) && Contains(item.ToValue);
        }
    }

    public class QualifiedInterval<T> : QualifiedInterval<IInterval<T>, T>
    {
        public QualifiedInterval(IInterval<T> value, IQuality<T> quality)
            :
            base(value, quality)
        {
        }

        protected override IInterval<T> Transform(Func<T, T> transform, bool inPlace)
        {
            var result = Value;

            // In-place change needs a writable interval; otherwise a new interval is returned even
            // when inPlace was requested.
            if (inPlace && result is IIntervalWritable<T>)
            {
                Interval<T>.Transform(result as IIntervalWritable<T>, transform);
            }
            else
            {
                result = Interval<T>.Transform(result, transform);
            }

            return result;
        }
    }

    public class QualifiedValueInterval<T> : QualifiedInterval<IValueInterval<T>, T>
    {
        public QualifiedValueInterval(IValueInterval<T> value, IQuality<T> quality)
            :
            base(value, quality)
        {
        }

        protected override void DoValidate(IValueInterval<T> value)
        {
            base.DoValidate(value);

            Quality.Validate(value.Value);
        }

        protected override IValueInterval<T> Transform(Func<T, T> transform, bool inPlace)
        {
            var result = Value;

            // A writable interval asked for a copy is cloned, and the clone is then changed in
            // place, leaving the wrapped original untouched.
            if ((result is IValueIntervalWritable<T>) && (!inPlace) && (result != null))
            {
                inPlace = true;
                result = result.Clone() as IValueInterval<T>;
            }

            if (inPlace && (result is IValueIntervalWritable<T>))
            {
                ValueInterval<T>.Transform(result as IValueIntervalWritable<T>, transform);
            }
            else
            {
                result = ValueInterval<T>.Transform(result, transform);
            }

            return result;
        }
    }
}
