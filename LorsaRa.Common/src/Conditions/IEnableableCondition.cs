/*
 * An ICondition<T> that also carries a writable enabled state.
 */
namespace LorsaRa.Common.Conditions
{
    public interface IEnableableCondition<T> : ICondition<T>, IEnableableWritable
    {
    }
}
