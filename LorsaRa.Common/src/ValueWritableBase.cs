/*
 * Adds a settable Value that hides the read-only one. Subclasses store the value through SetValue,
 * and PropertyChanged fires only when SetValue reports a change.
 */
namespace LorsaRa.Common
{
    public abstract class ValueWritableBase<T> : ValueBase<T>, IValueWritable<T>
    {
        public new T Value
        {
            get { return base.Value; }
            set
            {
                if (SetValue(value))
                    OnPropertyChanged(nameof(Value));
            }
        }
        
        protected abstract bool SetValue(T value);
    }
}
