/*
 * Combines a change-notifying list with item moving in one interface.
 */
namespace LorsaRa.Common.Collections
{
    public interface INotifyChangeList<T> : INotifyChangedList<T>, IMoveItemList<T>
    {
    }
}
