using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Physics.Flows.Intervals
{
    /// <summary>
    /// Helper for containments
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns unwrapped first or default containment
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="interval">Interval</param>
        /// <param name="property">Property</param>
        /// <returns>Containment or default</returns>
        public static IContainment<T> FirstOrDefault<T>(this IFlowInterval interval, DynamicProperty property)
        {
            // The property containment is unwrapped to the typed inner containment. The result is
            // the default when the interval has no entry for the property.
            return interval.FirstOrDefault(property).Unwrap<Flow, T>();
        }

        /// <summary>
        /// Returns interval of the containment or default
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="interval">Interval</param>
        /// <param name="property">Property</param>
        /// <returns>null or interval</returns>
        public static IInterval<T> Interval<T>(this IFlowInterval interval, DynamicProperty property)
        {
            // Returns null when the property is missing or when its containment is not an interval
            // of T.
            return interval.FirstOrDefault<T>(property) as IInterval<T>;
        }

        /// <summary>
        /// Returns interval writable of the containment or default
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="interval">Interval</param>
        /// <param name="property">Property</param>
        /// <returns>null or writable interval</returns>
        public static IIntervalWritable<T> IntervalWritable<T>(this IFlowInterval interval, DynamicProperty property)
        {
            // Returns null when the property is missing, and also when its containment is a
            // read-only interval.
            return interval.FirstOrDefault<T>(property) as IIntervalWritable<T>;
        }

        /// <summary>
        /// Returns value interval of the containment or default
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="interval">Interval</param>
        /// <param name="property">Property</param>
        /// <returns>null or value interval</returns>
        public static IValueInterval<T> ValueInterval<T>(this IFlowInterval interval, DynamicProperty property)
        {
            // Returns null when the property is missing or when its containment is not a value
            // interval.
            return interval.FirstOrDefault<T>(property) as IValueInterval<T>;
        }


        /// <summary>
        /// Returns tolerance containment of the containment or default
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="interval">Interval</param>
        /// <param name="property">Property</param>
        /// <returns>null or interval</returns>
        public static IToleranceContainment<T> Tolerance<T>(this IFlowInterval interval, DynamicProperty property)
        {
            // Returns null when the property is missing or when its containment is not a tolerance
            // containment.
            return interval.FirstOrDefault<T>(property) as IToleranceContainment<T>;
        }

        /// <summary>
        /// To flow containment
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="property">Property</param>
        /// <param name="containment">Containment</param>
        /// <returns>Containment</returns>
        public static IContainment<Flow> ToFlowContainment<T>(this DynamicProperty property, IContainment<T> containment)
        {
            // Wraps a typed containment so that it can be added as a child of a flow interval.
            return new PropertyValueContainment<Flow, T>(property.Property, containment);
        }
    }
}
