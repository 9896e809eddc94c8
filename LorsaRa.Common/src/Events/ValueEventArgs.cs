/*
 * Event arguments that carry one value of type T, fixed at construction.
 */
using System;

namespace LorsaRa.Common.Events
{
    public class ValueEventArgs<T> : System.EventArgs
    {
        public ValueEventArgs(T value) { _value = value; }

        private T _value;
        public T Value { get { return _value; } }
    }
}
