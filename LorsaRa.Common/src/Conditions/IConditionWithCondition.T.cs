/*
 * Shorthand for IConditionWithCondition<T, T>, with both type arguments equal to T.
 */
namespace LorsaRa.Common.Conditions
{
    public interface IConditionWithCondition<T> : IConditionWithCondition<T, T>
    {
    }
}
