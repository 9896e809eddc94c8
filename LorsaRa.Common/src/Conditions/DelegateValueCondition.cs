/*
 * A value condition whose value is taken from each item by a supplied function. Extraction always
 * reports success, so the inner condition tests whatever the function returns.
 */
using System;

namespace LorsaRa.Common.Conditions
{

    public class DelegateValueCondition<T, V> : ValueCondition<T, V>
    {
        public DelegateValueCondition(Func<T, V> getValue, Condition<V> valueCondition) :
            base(valueCondition, valueCondition.Name)
        {
            ValidationHelper.ValidateNonNullArgument(getValue, nameof(getValue));
            _getValue = getValue;
        }

        protected override bool GetValue(T item, out V value)
        {
            value = _getValue(item);
            return true;
        }

        private Func<T, V> _getValue;
    }

}
