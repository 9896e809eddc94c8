/*
 * Extension methods for building and taking apart chains of wrapped conditions. UnwrapAll walks a
 * chain through each wrapper's Condition property. Unwrap picks the first or the innermost
 * condition from that walk, and the multi-type Unwrap overloads step across wrappers whose inner
 * condition has a different item type. Enabled filters a sequence of conditions and can replace
 * each one with its first wrapped condition.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Conditions
{

    public static class Helper
    {
        public static EnableableCondition<T> ToEnableable<T>(this ICondition<T> condition, bool isEnabled = false)
        {
            return new EnableableCondition<T>(condition, isEnabled);
        }

        public static IEnumerable<ICondition<T>> Enabled<T>(this IEnumerable<ICondition<T>> conditions, bool unwrap)
        {
            if (conditions == null)
            {
                // A null sequence is treated as empty.
                return Enumerable.Empty<ICondition<T>>();
            }
            // This resolves to a parameterless Enabled extension, which is a different method from
            // this one.
            conditions = conditions.Enabled();
            if (unwrap)
            {
                // Each condition is replaced by its first wrapped condition. A condition that
                // wraps nothing is kept as it is.
                conditions = conditions.Unwrap<T>(false);
            }
            return conditions;
        }

        public static IEnumerable<ICondition<T>> UnwrapAll<T>(this IEnumerable<ICondition<T>> conditions, bool includeThis = true)
        {
            if (conditions == null)
            {
                yield break;
            }

            foreach (var condition in conditions)
            {
                // The results are flattened per element. With includeThis, each condition comes
                // before its own wrapped chain.
                IEnumerable<ICondition<T>> unwrapped = condition.UnwrapAll(includeThis);
                if (unwrapped != null)
                {
                    foreach (var item in unwrapped)
                    {
                        yield return item;
                    }
                }
            }
        }

        public static IEnumerable<ICondition<T>> UnwrapAll<T>(this ICondition<T> condition, bool includeThis = true)
        {
            if (condition == null)
            {
                yield break;
            }
            if (includeThis)
            {
                yield return condition;
            }
            // For example, Enableable(Negatable(Text)) yields Enableable, Negatable and Text. The
            // walk stops at the first condition that wraps no condition of the same item type.
            while (condition is IConditionWithCondition<T>)
            {
                condition = (condition as IConditionWithCondition<T>).Condition;
                yield return condition;
            }
        }

        /// <summary>
        /// Untyped variant that follows wrappers whatever the item type of the inner condition.
        /// </summary>
        public static IEnumerable<ICondition> UnwrapAllRegardlessOfType(this ICondition condition, bool includeThis = true)
        {
            if (condition == null)
            {
                yield break;
            }
            if (includeThis)
            {
                yield return condition;
            }
            while (condition is IConditionWithCondition)
            {
                condition = (condition as IConditionWithCondition).Condition;
                yield return condition;
            }
        }

        public static IEnumerable<ICondition<T>> Unwrap<T>(this IEnumerable<ICondition<T>> conditions, 
            bool last = false, bool thisIfNotFound = true)
        {
            // Lazy: each condition is unwrapped only when the sequence is enumerated.
            conditions = conditions.Select(c => c.Unwrap<T>(last, thisIfNotFound));
            return conditions;
        }

        public static ICondition<T> Unwrap<T>(this ICondition<T> condition, 
            bool last = false, bool thisIfNotFound = true)
        {
            IEnumerable<ICondition<T>> unwrapped = condition.UnwrapAll(false);
            // For Enableable(Negatable(Text)), first gives Negatable and last gives Text. A
            // condition that wraps nothing gives null, which becomes the condition itself when
            // thisIfNotFound is set.
            ICondition<T> unwrappedL = last ? unwrapped.LastOrDefault() : unwrapped.FirstOrDefault();
            if (thisIfNotFound && unwrappedL == null)
            {
                unwrappedL = condition;
            }

            return unwrappedL;
        }

        public static ICondition<T1> Unwrap<T, T1>(this ICondition<T> condition)
        {
            // Takes the innermost condition of item type T, then returns its inner condition of
            // type T1, or null when it does not wrap one.
            condition = condition.Unwrap<T>(true);
            if (!(condition is IConditionWithCondition<T, T1>))
            {
                return null;
            }
            return (condition as IConditionWithCondition<T, T1>).Condition;
        }

        public static ICondition<T2> Unwrap<T, T1, T2>(this ICondition<T> condition)
        {
            // A null from the first step passes through the next step and still gives null.
            return Unwrap<T1, T2>(Unwrap<T, T1>(condition));
        }

        public static ICondition<T3> Unwrap<T, T1, T2, T3>(this ICondition<T> condition)
        {
            return Unwrap<T2, T3>(Unwrap<T, T1, T2>(condition));
        }

        public static ConditionWithContext<T, C> WithContext<T, C>(this ICondition<T> condition,
            IContext<C> context, bool isEnabled = true)
        {
            return new ConditionWithContext<T, C>(condition, context, isEnabled);
        }
    }

}
