/*
 * Typed base for activators: CanActivate rejects anything not of type T before calling the
 * overridable check, which accepts by default, and Activate casts and forwards.
 */
namespace LorsaRa.Data.Events.GoogleAnalytics;

public abstract class ItemActivator<T> : IItemActivator
{
    protected abstract object Activate(Item item, T data);

    public object Activate(Item item, object data)
    {
        return Activate(item, (T)data);
    }

    public bool CanActivate(object data)
    {
        if (data is T typed)
        {
            return CanActivate(typed);
        }
        return false;
    }

    protected virtual bool CanActivate(T data)
    {
        return true;
    }
}
