/*
 * Drag-and-drop effects stored as int, with None holding the value 3.
 */
namespace LorsaRa.Common.MVVM
{
    public enum DragDropOperation : int
    {
        Move = 0,
        Link = 1,
        Copy = 2,
        None = 3
    }
}
