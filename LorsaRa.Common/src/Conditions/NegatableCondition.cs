/*
 * A wrapper that can invert its wrapped condition. Negation is on by default.
 */
namespace LorsaRa.Common.Conditions
{
    public class NegatableCondition<T> : ConditionWithCondition<T>, INegatableCondition<T>
    {
        public NegatableCondition(ICondition<T> condition, bool isNegated = true)
            : base(condition, condition.Name)
        {
            _isNegated = isNegated;
        }

        public bool IsNegated
        {
            set
            {
                this.SetValue(nameof(IsNegated), value != _isNegated, value, ref _isNegated);
            }
            get
            {
                return _isNegated;
            }
        }

        public override bool IsSatisfied(T item)
        {
            // Acts as exclusive or: when negated the inner result is flipped, otherwise it passes
            // through. For example, negated with an inner true gives true != true, which is false.
            return IsNegated != Condition.IsSatisfied(item);
        }

        private bool _isNegated;
    }
}
