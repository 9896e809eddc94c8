/*
 * Extension methods that find the containment a material interval holds for one dynamic property,
 * retype it to T, and narrow it to an interval or tolerance form; ToMaterialContainment wraps a
 * typed containment back under a property.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using System.Linq;

namespace LorsaRa.Physics.Materials.Intervals
{
    /// <summary>
    /// Provides helper methods for working with the <see cref="IMaterialInterval"/>.
    /// </summary>
    public static class Helper
    {
        public static IContainment<T> FirstOrDefault<T>(this IMaterialInterval interval, DynamicProperty property)
        {
            // The lookup runs over the DynamicProperties domain, and Unwrap then converts the
            // match into a containment over T.
            return LorsaRa.Common.Containments.Helper.FirstOrDefault<DynamicProperties>(interval, property)
                .Unwrap<DynamicProperties, T>();
        }

        public static IInterval<T> Interval<T>(this IMaterialInterval interval, DynamicProperty property)
        {
            // Interval, IntervalWritable, ValueInterval and Tolerance share this lookup and differ
            // only in the cast; `as` gives null instead of throwing when the match is of another
            // kind.
            return FirstOrDefault<T>(interval, property) as IInterval<T>;
        }

        public static IIntervalWritable<T> IntervalWritable<T>(this IMaterialInterval interval, DynamicProperty property)
        {
            return FirstOrDefault<T>(interval, property) as IIntervalWritable<T>;
        }

        public static IValueInterval<T> ValueInterval<T>(this IMaterialInterval interval, DynamicProperty property)
        {
            return FirstOrDefault<T>(interval, property) as IValueInterval<T>;
        }

        public static IToleranceContainment<T> Tolerance<T>(this IMaterialInterval interval, DynamicProperty property)
        {
            return FirstOrDefault<T>(interval, property) as IToleranceContainment<T>;
        }

        public static IContainment<DynamicProperties> ToMaterialContainment<T>(this DynamicProperty property, IContainment<T> containment)
        {
            // The wrapper stores property.Property together with the containment, not the
            // DynamicProperty itself.
            return new PropertyValueContainment<DynamicProperties, T>(property.Property, containment);
        }
    }
}
