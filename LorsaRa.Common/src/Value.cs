/*
 * Holds a fixed T given at construction and passes it through an overridable Validate hook, which
 * does nothing here. Reads always succeed, and the implicit conversion wraps any T in a new
 * instance.
 */
namespace LorsaRa.Common
{
    public class Value<T> : ValueBase<T>
    {
        private T _value;

        public Value(T value)
        {
            // This is a virtual call made from the constructor, so an override runs before its own
            // subclass's constructor body and cannot rely on that subclass's fields.
            Validate(value);
            _value = value;
        }

        public static implicit operator Value<T>(T value)
        {
            return new Value<T>(value);
        }

        #region Internals

        protected virtual void Validate(T value)
        {
        }
        #endregion

        protected override bool GetValue(out T value, bool throwException)
        {
            value = _value;
            // Always reports success, whatever the throwException argument.
            return true;
        }

        protected override object DoClone(object context)
        {
            Value<T> clone = base.DoClone(context) as Value<T>;
            // The clone stores the result of CloneOrThis instead of the same reference.
            clone._value = _value.CloneOrThis();
            return clone;
        }
    }
}
