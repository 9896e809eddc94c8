/*
 * A condition defined by a predicate that must be given at construction. The predicate cannot be
 * inspected, so the condition is never reported as always satisfied.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Conditions
{
    public class PredicateCondition<T> : Condition<T>
    {
        public PredicateCondition(Predicate<T> predicate)
        {
            ValidationHelper.ValidateNonNullArgument(predicate, nameof(predicate));
            _predicate = predicate;
        }

        public override bool IsSatisfied(T item)
        {
            return _predicate(item);
        }

        public override bool IsAlwaysSatisfied()
        {
            return false;
        }

        private Predicate<T> _predicate;
    }
}
