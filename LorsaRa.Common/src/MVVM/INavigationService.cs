using System;
using System.Threading.Tasks;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common.MVVM
{
    /// <summary>
    /// Lets view models open views and dialogs through implementations registered at run time, so
    /// they can be swapped for tests.
    /// </summary>
    public interface INavigationService
    {
        event EventHandler<ValueEventArgs<IViewModel>> Navigating;
        event EventHandler<NavigatedEventArgs>         Navigated;

        /// <summary>
        /// Registers the method that shows view models of type T; it returns the dialog result or
        /// null.
        /// </summary>
        void SetNavigation<T>(Func<T, bool?> navigationMethod);
        void SetNavigation(Type dataType, Func<IViewModel, bool?> navigationMethod);
        Func<IViewModel, bool?> GetNavigation(Type type);
        void RemoveNavigation(Type type);
        void RemoveNavigation<T>();

        /// <summary>
        /// Shows the view registered for the view model's type; clearAfter asks for the view model
        /// to be cleared once navigation ends.
        /// </summary>
        bool? NavigateTo(IViewModel viewModel, bool clearAfter = false);

        void ShowErrorMessageBox(string message);

        /// <summary>
        /// Asynchronously Displays a message box that has a message and that returns a result.
        /// </summary>
        Task<BradazaMessageBoxResult> ShowMessageBoxAsync(MessageBoxData data);

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        BradazaMessageBoxResult ShowMessageBox(MessageBoxData data);

        /// <summary>
        /// Sets the implementation of the asynchronous message box.
        /// </summary>
        void SetShowMessageBoxAsyncImplementation(Func<MessageBoxData, Task<BradazaMessageBoxResult>> navigation);

        /// <summary>
        /// Sets the implementation of the message box.
        /// </summary>
        void SetShowMessageBoxImplementation(Func<MessageBoxData, BradazaMessageBoxResult> navigation);

        /// <summary>
        /// Sets the message box result, as if the user has provided it.
        /// </summary>
        void SetShowMessageBoxImplementationResult(BradazaMessageBoxResult result);

        /// <summary>
        /// Clears the user message box selection.
        /// </summary>
        void ClearShowMessageBoxImplementationResult();

        /// <summary>
        /// Registers the method that shows the open-file dialog and returns the chosen paths.
        /// </summary>
        void SetShowOpenDialogImplementation(Func<OpenDialogData, string[]> implementation);

        /// <summary>
        /// Opens an Open Dialog window to select a collection of files.
        /// </summary>
        /// <param name="dialogData">Initial data of the Open Dialog window.</param>
        /// <returns>The files selected by the user.</returns>
        string[] ShowOpenDialog(OpenDialogData dialogData);

        /// <summary>
        /// Returns the selected folder path from the registered implementation.
        /// </summary>
        string ShowSelectFolderDialog(string title = null, bool showCreateNewFolderButton = true);

        void SetShowSelectFolderDialogImplementation(Func<string, bool, string> implementation);

        /// <summary>
        /// Registers the method that shows the save dialog.
        /// </summary>
        void SetShowSaveDialogImplementation(Func<SaveDialogData, SaveDialogResult> implementation);

        /// <summary>
        /// Opens a Save Dialog window to select where to save certain files.
        /// </summary>
        /// <param name="saveDialogData">Initial data of the Open Dialog window.</param>
        /// <returns>The file and save option selected by the user.</returns>
        SaveDialogResult ShowSaveDialog(SaveDialogData saveDialogData);

        /// <summary>
        /// Registers how a drag starts, since the drag itself depends on the UI platform.
        /// </summary>
        void SetDragStartImplementation(Action<DataContainer, DragDropOperation> dragStartImplementation);

        void DragStart(DataContainer data, DragDropOperation effects);

        bool IsMouseLeftButtonDown();

        bool IsMouseRightButtonDown();

        bool IsMouseMiddleButtonDown();

        /// <summary>
        /// Reports key state through the registered implementation, keeping view models free of UI
        /// types.
        /// </summary>
        bool IsKeyDown(MVVMKey key);

        /// <summary>
        /// Removes every registered implementation, including the dialog and message box ones.
        /// </summary>
        void ClearAllNavigationImplementations();
    }
}
