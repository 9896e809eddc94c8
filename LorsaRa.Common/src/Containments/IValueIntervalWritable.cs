using System;

namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Interface for an interval containment that also contains a value that falls between the limits of the interval.
    /// </summary>
    /// <typeparam name="T">Type of the limits and value of the interval.</typeparam>
    public interface IValueIntervalWritable<T> : IValueInterval<T>, IInterval<T>, IIntervalWritable<T>, IContainment<T>, IContainment<IInterval<T>>, IMutable, IValueWritable<T>, ICloneable, IEquatable<IInterval<T>>
    {
        /// <summary>
        /// Sets all the values.
        /// </summary>
        void Set(T value, T value1, bool including1, T value2, bool including2, bool swapIfRequired);
    }
}
