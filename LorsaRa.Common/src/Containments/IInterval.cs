using System;

namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Interface for an interval containment.
    /// </summary>
    /// <typeparam name="T">Type of the limits of the interval.</typeparam>
    public interface IInterval<T> : IContainment<T>, IContainment<IInterval<T>>, ICloneable, IEquatable<IInterval<T>>
    {
        /// <summary>
        /// Gets the lowest limit of the interval.
        /// </summary>
        T FromValue { get; }
        /// <summary>
        /// Gets the highest limit of the interval.
        /// </summary>
        T ToValue { get; }
        /// <summary>
        /// Indicates if the lowest value is included in the interval.
        /// </summary>
        bool IncludingFrom { get; }
        /// <summary>
        /// Indicates if the highest value is included in the interval.
        /// </summary>
        bool IncludingTo { get; }
        /// <summary>
        /// Indicates if the limits have been swapped to be correctly ordered.
        /// </summary>
        bool IsSwapped { get; }
    }

    /// <summary>
    /// Interface for an interval containment.
    /// </summary>
    /// <typeparam name="T">Type of the limits of the interval.</typeparam>
    public interface IIntervalWritable<T> : IInterval<T>, IContainment<T>, IContainment<IInterval<T>>, ICloneable, IEquatable<IInterval<T>>, IMutable
    {
        /// <summary>
        /// Gets or sets the lowest limit of the interval.
        /// </summary>
        new T FromValue { get; set; }
        /// <summary>
        /// Gets or sets the highest limit of the interval.
        /// </summary>
        new T ToValue { get; set; }
        /// <summary>
        /// Gets or sets if the lowest value is included in the interval.
        /// </summary>
        new bool IncludingFrom { get; set; }
        /// <summary>
        /// Gets or sets if the highest value is included in the interval.
        /// </summary>
        new bool IncludingTo { get; set; }
        /// <summary>
        /// Gets or sets if the limits have been swapped to be correctly ordered.
        /// </summary>
        new bool IsSwapped { get; set; }
        /// <summary>
        /// Sets the interval values.
        /// </summary>
        void Set(T value1, bool including1, T value2, bool including2, bool swapIfRequired);
    }
}
