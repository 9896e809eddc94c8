/*
 * Decides whether some data can fill an Item, then fills it.
 */
namespace LorsaRa.Data.Events.GoogleAnalytics
{
    public interface IItemActivator
    {
        bool CanActivate(object data);
        object Activate(Item item, object data);
    }
}
