/*
 * Interval interfaces combined with a value and a tolerance; the single-parameter writable form is
 * shorthand for two equal type arguments.
 */
namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Interval holding a value.
    /// </summary>
    public interface IValueInterval<T> : IInterval<T>, IValue<T>
    {
    }

    public interface IValueToleranceInterval<V, TV> : IValueInterval<V>, ITolerance<TV>
    {
    }

    public interface IValueToleranceIntervalWritable<T> : IValueToleranceIntervalWritable<T, T>
    {
    }
}
