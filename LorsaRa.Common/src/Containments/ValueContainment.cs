/*
 * Two-step membership test: GetValue extracts a value from the item, and ContainsValue is asked
 * only when that extraction succeeds; a failed extraction means not contained.
 */
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Containments
{
    public abstract class ValueContainment<T, V> : NotifyPropertyChange, IContainment<T>
    {
        protected ValueContainment()
        {
        }

        public virtual bool Contains(T item)
        {
            V val;

            return GetValue(item, out val) && ContainsValue(val);
        }

        protected abstract bool GetValue(T item, out V value);
        protected abstract bool ContainsValue(V value);
    }
}
