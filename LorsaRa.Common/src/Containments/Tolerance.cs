/*
 * A writable pair of lower and upper tolerances, plus an interface combining tolerance with
 * containment.
 */
namespace LorsaRa.Common.Containments
{
    /// <summary>
    /// Lower and upper tolerance; one value sets both.
    /// </summary>
    public class Tolerance<T> : IToleranceWritable<T>
    {
        public Tolerance(T lowerTolerance, T upperTolerance)
        {
            LowerTolerance = lowerTolerance;
            UpperTolerance = upperTolerance;
        }

        public Tolerance(T tolerance) : this(tolerance, tolerance) { }

        public T LowerTolerance { get; set; }
        public T UpperTolerance { get; set; }

        public override string ToString()
        {
            // Example: new Tolerance<int>(2) prints "-2/+2", and new Tolerance<int>(1, 3) prints
            // "-1/+3".
            return $"-{LowerTolerance}/+{UpperTolerance}";
        }
    }

    public interface IToleranceContainment<T> : ITolerance<T>, IContainment<T>
    {
    }
}
