using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Common.Events
{
    /// <summary>
    /// List of items of change that happened on a list.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Remove")]
    public enum ItemsChanges : byte
    {
        Add,
        Remove,
        Replace,
        Move,
        /// <summary>
        /// Reset marks a change too broad to describe item by item.
        /// </summary>
        Reset
    }
}
