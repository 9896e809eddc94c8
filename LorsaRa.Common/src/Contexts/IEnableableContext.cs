/*
 * A context that itself has a context of T and a writable enabled state.
 */
namespace LorsaRa.Common.Contexts
{
    public interface IEnableableContext<T> : IContext<T>, IHaveContext<T>, IEnableableWritable
    {
    }
}
