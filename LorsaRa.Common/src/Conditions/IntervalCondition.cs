/*
 * A containment condition over an interval of a value type, using TypeHelper's bounds for T as the
 * full range. Clear widens a writable interval to that closed full range, and IsAlwaysSatisfied
 * recognizes exactly that shape.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{

    public class IntervalCondition<T> : ContainmentCondition<T> where T : struct
    {
        public new class Activator : ContainmentCondition<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new IntervalCondition<T>((IInterval<T>)data.GetPropertyValue(nameof(Containment)));
            }
        }

        /// <summary>
        /// Static per T, set once by the static constructor.
        /// </summary>
        public static T MaxValue;
        public static T MinValue;

        static IntervalCondition()
        {
            MinValue = TypeHelper<T>.GetBound(true);
            MaxValue = TypeHelper<T>.GetBound(false);
        }

        public IntervalCondition(IInterval<T> interval) : base(interval)
        {
            //
        }

        public override void Clear()
        {
            // An interval that cannot be written is left unchanged.
            IIntervalWritable<T> interval = Containment as IIntervalWritable<T>;
            if (interval == null)
            {
                return;
            }
          
            interval.IncludingFrom = true;
            interval.IncludingTo = true;
            interval.FromValue = MinValue;
            interval.ToValue = MaxValue;
        }

        public override bool IsAlwaysSatisfied()
        {
            IInterval<T> interval = Containment as IInterval<T>;
            if (interval == null)
            {
                return false;
            }
            // Only both ends included with FromValue equal to MinValue and ToValue equal to
            // MaxValue returns true. Excluding either end, or a narrower bound, returns false.
            if (interval.IncludingFrom && interval.IncludingTo)
            {
                if (interval.FromValue.Equals(MinValue))
                {
                    return interval.ToValue.Equals(MaxValue);
                }
            }

            return false;
        }
    }
}
