using System;

namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Writable interface for an interval containment that also contains a value that falls between the limits of the interval, including a tolerance interval.
    /// </summary>
    /// <typeparam name="V">Type of the limits and value of the interval.</typeparam>
    /// <typeparam name="TV">Type of the tolerance interval.</typeparam>
    public interface IValueToleranceIntervalWritable<V, TV> : IValueIntervalWritable<V>, IValueInterval<V>, IInterval<V>, IContainment<V>, IContainment<IInterval<V>>, IMutable, IValueWritable<V>, ICloneable, IEquatable<IInterval<V>>, IValueToleranceInterval<V, TV>, ITolerance<TV>, IToleranceWritable<TV>
    {
        /// <summary>
        /// Applies the tolerance interval to the current operation, according to the specified value.
        /// </summary>
        /// <param name="value">The value to apply the tolerance.</param>
        void Tolerate(V value);
    }
}
