/*
 * Base for conditions that take a value of type V from an item and test it with the wrapped
 * condition on V.
 */
namespace LorsaRa.Common.Conditions
{
    public abstract class ValueCondition<T, V> : ConditionWithCondition<T, V>
    {
        public ValueCondition(ICondition<V> condition, string name) : base(condition, name)
        {
            //
        }

        protected ValueCondition()
        {
            //
        }

        public override bool IsSatisfied(T item)
        {
            // Returns before any value is extracted when the condition is always satisfied.
            if (IsAlwaysSatisfied())
            {
                return true;
            }

            V value;
            if (item != null)
            {
                // GetValue's success flag is ignored. Whatever it writes to the out value is
                // tested.
                GetValue(item, out value);
            } 
            else
            {
                // A null item is tested as default(V) without calling GetValue.
                value = default(V);
            }

            return Condition.IsSatisfied(value);
        }

        protected abstract bool GetValue(T item, out V value);
    }
}
