/*
 * Base for pairwise compatibility checks. The public AreCompatible and Clone forward to the
 * protected GetAreCompatible and DoClone, which subclasses override.
 */
namespace LorsaRa.Common.Compatibility
{
    public abstract class Compatibilizer<T> : ICompatibilizer<T>
    {
        public bool AreCompatible(T first, T second)
        {
            return GetAreCompatible(first, second);
        }

        public object Clone()
        {
            return DoClone();
        }

        protected abstract bool GetAreCompatible(T first, T second);

        /// <summary>
        /// The default clone is shallow, so referenced objects are shared with the copy.
        /// </summary>
        protected virtual object DoClone()
        {
            return MemberwiseClone();
        }
    }

}
