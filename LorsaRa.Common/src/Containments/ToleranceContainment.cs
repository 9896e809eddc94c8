/*
 * Tolerance with an abstract Contains test, built either from separate lower and upper tolerances
 * or from a single tolerance value.
 */
namespace LorsaRa.Common.Containments
{
    public abstract class ToleranceContainment<T> : Tolerance<T>, IToleranceContainment<T>
    {
        public abstract bool Contains(T item);

        public ToleranceContainment(T lowerTolerance, T upperTolerance)
            :
            base(lowerTolerance, upperTolerance)
        {
        }

        public ToleranceContainment(T tolerance)
            :
            base(tolerance)
        {
        }
    }
}
