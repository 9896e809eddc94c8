/*
 * Tolerances tied to a quality, converted to another quality by applying the converter to the
 * lower and upper tolerance separately.
 */
using System;

using LorsaRa.Common.Qualities;

namespace LorsaRa.Common.Containments
{
    public abstract class QualifiedTolerance<I, V> : QualifiedValueWritable<I, V>
        where I : ITolerance<V>
    {
        protected abstract I Transform(Func<V, V> transform, bool inPlace);

        public QualifiedTolerance(I value, IQuality<V> quality)
            :
            base(value, quality)
        {
        }

        protected override void DoValidate(I value)
        {
            // Only non-null is checked; the tolerances themselves are not validated against the
            // quality.
            ValidationHelper.ValidateNonNullArgument(value, "Value");
        }

        protected override I Convert(IQuality<V> target, IConverter<V> converter, bool inPlace)
        {
            return Transform(v => converter.Convert(v, Quality, target), inPlace);
        }
    }

    public class QualifiedTolerance<T> : QualifiedTolerance<ITolerance<T>, T>
    {
        public QualifiedTolerance(ITolerance<T> value, IQuality<T> quality)
            :
            base(value, quality)
        {
        }

        protected override ITolerance<T> Transform(Func<T, T> transform, bool inPlace)
        {
            var result = Value;

            // A writable tolerance is changed in place, lower then upper; for example, a transform
            // v => v * 10 turns lower 0.1 and upper 0.2 into 1 and 2. Anything else yields a new
            // Tolerance.
            if (inPlace && (result is IToleranceWritable<T>))
            {
                var tol = (result as IToleranceWritable<T>);
                tol.LowerTolerance = transform(tol.LowerTolerance);
                tol.UpperTolerance = transform(tol.UpperTolerance);
            }
            else
            {
                result = new Tolerance<T>(transform(result.LowerTolerance), transform(result.UpperTolerance));
            }

            return result;
        }
    }
}
