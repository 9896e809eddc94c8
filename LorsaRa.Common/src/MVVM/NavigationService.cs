/*
 * Acts as a registry of UI callbacks that view models call without touching the view layer:
 * navigation handlers keyed by view model type, message box, file and folder dialogs, drag start,
 * and mouse and key state queries. A UI layer installs each delegate through its setter, and the
 * matching Show, Is, DragStart or NavigateTo method invokes it, many of them after a
 * ValidationHelper check that it is set. NavigateTo raises Navigating and runs the handler. For
 * modal windows it then raises Navigated at once; otherwise Navigated waits for the view model's
 * NavigateBackRequested. A shared instance can be published through the static Current property.
 */
using LorsaRa.Common.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRa.Common.MVVM
{
    public class NavigationService : INavigationService
    {
        #region Fields
        /// <summary>
        /// Maps a view model type to the handler that displays it; GetNavigation looks here first
        /// for an exact key and then for a base type or interface key.
        /// </summary>
        private Dictionary<Type, Func<IViewModel, bool?>> _items;
        private Func<MessageBoxData, Task<BradazaMessageBoxResult>> _showMessageBoxAsyncImplementation;
        #endregion

        #region Construcion
        public NavigationService()
        {
            _items = new Dictionary<Type, Func<IViewModel, bool?>>();
        }
        #endregion

        #region Methods
        public void SetShowMessageBoxAsyncImplementation(Func<MessageBoxData, Task<BradazaMessageBoxResult>> navigation)
        {
            _showMessageBoxAsyncImplementation = navigation;
        }
        public void SetShowMessageBoxImplementation(Func<MessageBoxData, BradazaMessageBoxResult> navigation)
        {
            _showMessageBoxImplementation = navigation;
        }
        /// <summary>
        /// Installs both the synchronous and the asynchronous message box handlers as constants
        /// that ignore their data and answer with result, so later ShowMessageBox and
        /// ShowMessageBoxAsync calls display nothing.
        /// </summary>
        public void SetShowMessageBoxImplementationResult(BradazaMessageBoxResult result)
        {
            SetShowMessageBoxImplementation((data) => result);
            SetShowMessageBoxAsyncImplementation((data) => Task.FromResult(result));
        }

        public BradazaMessageBoxResult ShowMessageBox(MessageBoxData data)
        {
            ValidationHelper.ValidateNonNullArgument(_showMessageBoxImplementation, "_messageBoxNavigation");
            return _showMessageBoxImplementation(data);
        }

        public Task<BradazaMessageBoxResult> ShowMessageBoxAsync(MessageBoxData data)
        {
            ValidationHelper.ValidateNonNullArgument(_showMessageBoxAsyncImplementation, "_showMessageBoxAsyncImplementation");
            return _showMessageBoxAsyncImplementation(data);
        }

        /// <summary>
        /// Builds an OK-only message with the Hand image and a None default result, titled with the
        /// application name (null when ApplicationInfo.Instance is null), and routes it through the
        /// synchronous handler; the handler's answer is discarded.
        /// </summary>
        public void ShowErrorMessageBox(string errorMessage)
        {
            ValidationHelper.ValidateNonNullArgument(_showMessageBoxImplementation, "_messageBoxNavigation");
            var data = new MessageBoxData(errorMessage, ApplicationInfo.Instance?.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Hand, BradazaMessageBoxResult.None);
            _showMessageBoxImplementation(data);
        }

        public void SetShowSaveDialogImplementation(Func<SaveDialogData, SaveDialogResult> implementation)
        {
            _showSaveDialogImplementation = implementation;
        }

        public void SetShowOpenDialogImplementation(Func<OpenDialogData, string[]> implementation)
        {
            _showOpenDialogImplementation = implementation;
        }

        public SaveDialogResult ShowSaveDialog(SaveDialogData saveDialogData)
        {
            return _showSaveDialogImplementation(saveDialogData);
        }

        public string[] ShowOpenDialog(OpenDialogData dialogData)
        {
            return _showOpenDialogImplementation(dialogData);
        }

        public string ShowSelectFolderDialog(string title = null, bool showCreateNewFolderButton = true)
        {
            return _showSelectFolderDialogImplementation(title, showCreateNewFolderButton);
        }

        public void SetShowSelectFolderDialogImplementation(Func<string, bool, string> implementation)
        {
            _showSelectFolderDialogImplementation = implementation;
        }

        /// <summary>
        /// Indexer assignment means a second registration for the same type replaces the first
        /// instead of throwing.
        /// </summary>
        public void SetNavigation(Type dataType, Func<IViewModel, bool?> navigationMethod)
        {
            _items[dataType] = navigationMethod;
        }

        /// <summary>
        /// Wraps the typed handler in an IViewModel handler that casts back to T; the cast holds
        /// for lookups because GetNavigation returns this entry only for T itself or types
        /// assignable to T.
        /// </summary>
        public void SetNavigation<T>(Func<T, bool?> navigationMethod)
        {
            SetNavigation(typeof(T), (vm) => navigationMethod((T)vm));
        }

        /// <summary>
        /// Removing a type that was never registered does nothing.
        /// </summary>
        public void RemoveNavigation(Type type)
        {
            if (_items.ContainsKey(type))
                _items.Remove(type);
        }

        public void RemoveNavigation<T>()
        {
            RemoveNavigation(typeof(T));
        }

        /// <summary>
        /// Stores clearAfter on the view model's navigation configuration before navigating, so the
        /// clearing step later in NavigateTo or in the NavigateBack handler uses it. A call passing
        /// only the view model binds to the single-parameter overload instead, which leaves the
        /// stored flag as it was.
        /// </summary>
        public bool? NavigateTo(IViewModel viewModel, bool clearAfter = false)
        {
            viewModel.NavigationConfiguration.ClearViewModel = clearAfter;
            return NavigateTo(viewModel);
        }

        /// <summary>
        /// Returns null without raising any event when no handler matches the view model's runtime
        /// type; otherwise it returns the handler's own result, which for non-modal navigation is
        /// produced before the view model navigates back.
        /// </summary>
        public bool? NavigateTo(IViewModel viewModel)
        {
            ValidationHelper.ValidateNonNullArgument(viewModel, "viewModel");

            // Looks up by the runtime type, so a derived view model can use a handler registered
            // for its base class or an interface.
            var navigation = GetNavigation(viewModel.GetType());
            if (navigation == null)
                return null;

            OnNavigating(viewModel);

            var result = navigation(viewModel);

            // A modal handler returns only once its window closes, so Navigated fires now with its
            // result. Other navigation types return at once, and clearing and Navigated wait for
            // the view model's NavigateBack.
            if (viewModel.NavigationConfiguration.NavigationType == NavigationType.ModalWindow)
            {
                // Clearing happens before Navigated, so Navigated listeners see a cleared view model.
                if (viewModel.NavigationConfiguration.ClearViewModel)
                    viewModel.Clear();
                OnNavigated(viewModel, result);
            }
            else
                viewModel.NavigateBackRequested += OnViewModelNavigateBackRequested;

            return result;
        }

        /// <summary>
        /// Prefers an exact key match. Only when none exists does it accept the first key, in the
        /// dictionary's enumeration order, that type is assignable to; so with handlers for two
        /// base types of one view model, the order decides, not which type is closer. Returns null
        /// when nothing matches.
        /// </summary>
        public Func<IViewModel, bool?> GetNavigation(Type type)
        {
            foreach (var item in _items)
            {
                if (item.Key == type)
                    return item.Value;
            }

            foreach (var item in _items)
            {
                if (item.Key.IsAssignableFrom(type))
                    return item.Value;
            }

            return null;
        }

        public void SetDragStartImplementation(Action<DataContainer, DragDropOperation> dragStartImplementation)
        {
            _dragStartImplementation = dragStartImplementation;
        }

        public void DragStart(DataContainer data, DragDropOperation effects)
        {
            ValidationHelper.ValidateNonNullArgument(_dragStartImplementation, "_dragStart");
            _dragStartImplementation(data, effects);
        }

        public Func<bool> IsMouseLeftButtonDownImplementation { get; set; }

        public Func<bool> IsMouseRightButtonDownImplementation { get; set; }

        public Func<bool> IsMouseMiddleButtonDownImplementation { get; set; }

        public bool IsMouseLeftButtonDown()
        {
            ValidationHelper.ValidateNonNullArgument(IsMouseLeftButtonDownImplementation, nameof(IsMouseLeftButtonDownImplementation));
            return IsMouseLeftButtonDownImplementation.Invoke();
        }

        public bool IsMouseRightButtonDown()
        {
            ValidationHelper.ValidateNonNullArgument(IsMouseRightButtonDownImplementation, nameof(IsMouseRightButtonDownImplementation));
            return IsMouseRightButtonDownImplementation.Invoke();
        }

        public bool IsMouseMiddleButtonDown()
        {
            ValidationHelper.ValidateNonNullArgument(IsMouseMiddleButtonDownImplementation, nameof(IsMouseMiddleButtonDownImplementation));
            return IsMouseMiddleButtonDownImplementation.Invoke();
        }

        public Func<MVVMKey, bool> IsKeyDownImplementation { get; set; }

        public bool IsKeyDown(MVVMKey key)
        {
            ValidationHelper.ValidateNonNullArgument(IsKeyDownImplementation, nameof(IsKeyDownImplementation));
            return IsKeyDownImplementation.Invoke(key);
        }

        /// <summary>
        /// Stays null until InitCurent is called, and again after ClearCurrent.
        /// </summary>
        public static INavigationService Current { get; private set; }

        /// <summary>
        /// Refuses to replace an existing instance, so a second initialisation throws
        /// InvalidOperationException unless ClearCurrent runs first; the already-set check comes
        /// before the null argument check.
        /// </summary>
        public static void InitCurent(INavigationService navigationService)
        {
            if (Current != null)
                throw new InvalidOperationException("Current navigation service is already set.");
            ValidationHelper.ValidateNonNullArgument(navigationService, "navigationService");
            Current = navigationService;
        }

        public static void ClearCurrent()
        {
            Current = null;
        }
        #endregion

        public void ClearShowMessageBoxImplementationResult()
        {
            _showMessageBoxImplementation = null;
        }

        /// <summary>
        /// Drops the navigation table and the synchronous message box, save, open and folder dialog
        /// handlers; the async message box, drag start, mouse and key handlers keep their current
        /// values.
        /// </summary>
        public void ClearAllNavigationImplementations()
        {
            _items.Clear();
            _showMessageBoxImplementation = null;
            _showSaveDialogImplementation = null;
            _showOpenDialogImplementation = null;
            _showSelectFolderDialogImplementation = null;
        }

        #region Events
        public event EventHandler<ValueEventArgs<IViewModel>> Navigating;

        private void OnNavigating(IViewModel viewModel)
        {
            Navigating?.Invoke(this, new ValueEventArgs<IViewModel>(viewModel));
        }

        public event EventHandler<NavigatedEventArgs> Navigated;

        private void OnNavigated(IViewModel viewModel, bool? result)
        {
            Navigated?.Invoke(this, new NavigatedEventArgs(viewModel, result));
        }

        /// <summary>
        /// Runs when a non-modal view model calls NavigateBack. It unsubscribes first, so each
        /// NavigateTo yields exactly one Navigated; it then applies the ClearViewModel flag and
        /// reports the result that was passed to NavigateBack.
        /// </summary>
        private void OnViewModelNavigateBackRequested(object sender, ValueEventArgs<bool?> e)
        {
            var vm = sender as IViewModel;
            vm.NavigateBackRequested -= OnViewModelNavigateBackRequested;
            if (vm.NavigationConfiguration.ClearViewModel)
                vm.Clear();
            OnNavigated(vm, e.Value);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Private auto-properties hold the remaining handlers; the setters above write them, and
        /// the Show, DragStart and ClearAll methods read or reset them.
        /// </summary>
        Func<MessageBoxData, BradazaMessageBoxResult> _showMessageBoxImplementation { get; set; }

        Func<SaveDialogData, SaveDialogResult> _showSaveDialogImplementation { get; set; }

        Func<OpenDialogData, string[]> _showOpenDialogImplementation { get; set; }

        Func<string, bool, string> _showSelectFolderDialogImplementation { get; set; }

        Action<DataContainer, DragDropOperation> _dragStartImplementation { get; set; }
        #endregion
    }

    /// <summary>
    /// Carries the options passed to the open dialog handler; only title is required by the
    /// constructor, and the others default to null or to single selection. ShowOpenDialog returns
    /// whatever string array the handler produces.
    /// </summary>
    public struct OpenDialogData
    {
        public OpenDialogData(
            string title,
            string filter = null,
            bool allowMultiSelection = false,
            string initialDirectory = null)
        {
            InitialDirectory = initialDirectory;
            Title = title;
            Filter = filter;
            AllowMultiSelection = allowMultiSelection;
        }

        public string InitialDirectory { get; }

        public string Title { get; private set; }

        public string Filter { get; private set; }

        public bool AllowMultiSelection { get; private set; }
    }
}
