/*
 * Functions of one and of two parameters that ignore their arguments and return a stored value.
 * The Value setter hands the new value and the field, by reference, to the base class's SetValue
 * instead of assigning it directly.
 */
namespace LorsaRa.Math.Functions
{
    public class Constant<T> : Function1<T, T>
    {
        private T _value;

        public Constant(T value)
        {
            Value = value;
        }

        public T Value
        {
            get { return _value; }
            set { SetValue("Value", value, ref _value, true); }
        }

        /// <summary>
        /// The argument is never read, and the domain stays the inherited full interval, so every
        /// input gives the same result.
        /// </summary>
        protected override T DoEvaluate(T parameter)
        {
            return _value;
        }
    }

    public class Constant2<T> : Function2<T, T>
    {
        private T _value;

        public Constant2(T value)
        {
            Value = value;
        }

        public T Value
        {
            get { return _value; }
            set { SetValue("Value", value, ref _value, true); }
        }

        protected override T DoEvaluate(T parameter1, T parameter2)
        {
            return _value;
        }
    }
}
