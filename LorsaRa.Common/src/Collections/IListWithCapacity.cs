namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// This interface allows to ensure the list has enough capacity to store a specified amount of new items. 
    /// </summary>
    public interface IListWithCapacity
    {
        /// <summary>
        /// Ensures room for newItemsCount items beyond those already held.
        /// </summary>
        void EnsureCapacity(int newItemsCount);
    }
}
