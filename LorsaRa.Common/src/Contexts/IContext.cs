/*
 * A context identified by an id of type T and carrying a name.
 */
namespace LorsaRa.Common.Contexts
{
    public interface IContext<T> : IId<T>, IName
    {
    }
}
