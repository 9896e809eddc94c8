/*
 * Declares a view model exposing commands for drag enter, over, leave and drop, plus a method that
 * builds DragDropData from event arguments.
 */
namespace LorsaRa.Common.MVVM
{
    public interface IDragDropTarget : IViewModel
    {
        RelayCommand<DragDropEventArgs> DragEnterCommand { get; }
        RelayCommand<DragDropEventArgs> DragLeaveCommand { get; }
        RelayCommand<DragDropData> DragDropCommand { get; }
        RelayCommand<DragDropEventArgs> DragOverCommand { get; }

        DragDropData CreateDragDropData(System.EventArgs args);
    }
}
