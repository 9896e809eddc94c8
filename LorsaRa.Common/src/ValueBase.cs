/*
 * Base for read-only values whose subclasses implement a single try-get. Value calls it with
 * throwException true. GetValue(default) calls it with false and returns the default when it
 * reports failure.
 */
using LorsaRa.Common.Events;

namespace LorsaRa.Common
{
    public abstract class ValueBase<T> : NotifyPropertyChange, IValue<T>
    {
        protected abstract bool GetValue(out T value, bool throwException);

        public T Value
        {
            get 
            {
                T value;
                GetValue(out value, true);
                return value;
            }
        }

        public T GetValue(T defaultValue)
        {
            T value;
            if (!GetValue(out value, false))
                value = defaultValue;

            return value;
        }
        
        public override string ToString()
        {
            return string.Format("{0}", Value);
        }
    }
}
