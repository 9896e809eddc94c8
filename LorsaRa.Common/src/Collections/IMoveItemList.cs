using System.Collections;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents a list where items can be moved.
    /// </summary>
    public interface IMoveItemList : IList
    {
        /// <summary>
        /// Moves an item from its old index to a new one.
        /// </summary>
        /// <param name="oldIndex">The item's old index.</param>
        /// <param name="newIndex">The item's new index.</param>
        void Move(int oldIndex, int newIndex);
    }
}
