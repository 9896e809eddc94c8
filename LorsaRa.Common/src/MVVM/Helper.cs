/*
 * Extension methods that add commands with fixed names and localised display texts to a
 * CommandsCollection. Each passes the same string as the command Name and as the resource key read
 * through ResourceValue<string>.GetValue. The dialog helpers replace an INavigationService's
 * dialog implementations with lambdas that return preset results and ignore their dialog data.
 * ShowMessageBox packs loose arguments into a MessageBoxData.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.MVVM
{
    public static class Helper
    {
        #region Command collection related extension methods
        /// <summary>
        /// The Name "OK" is what CommandsCollection exposes as a property name. canExecute defaults
        /// to null and is passed through unchanged.
        /// </summary>
        public static RelayCommandBase AddOKCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "OK", ResourceValue<string>.GetValue("OK"));
        }
        public static RelayCommandBase AddCloseCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Close", ResourceValue<string>.GetValue("Close"));
        }
        /// <summary>
        /// Generic variants resolve to the Add&lt;T&gt; overload with Action&lt;T&gt; and
        /// Predicate&lt;T&gt;, so the command receives a T parameter.
        /// </summary>
        public static RelayCommandBase AddCloseCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Close", ResourceValue<string>.GetValue("Close"));
        }
        public static RelayCommandBase AddApplyCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Apply", ResourceValue<string>.GetValue("Apply"));
        }
        public static RelayCommandBase AddCancelCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Cancel", ResourceValue<string>.GetValue("Cancel"));
        }
        public static RelayCommandBase AddAddCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Add", ResourceValue<string>.GetValue("Add"));
        }
        public static RelayCommandBase AddAddCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Add", ResourceValue<string>.GetValue("Add"));
        }
        public static RelayCommandBase AddRemoveCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Remove", ResourceValue<string>.GetValue("Remove"));
        }
        public static RelayCommandBase AddRemoveCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Remove", ResourceValue<string>.GetValue("Remove"));
        }
        public static RelayCommandBase AddViewCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "View", ResourceValue<string>.GetValue("View"));
        }
        public static RelayCommandBase AddEditCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Edit", ResourceValue<string>.GetValue("Edit"));
        }
        public static RelayCommandBase AddEditCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Edit", ResourceValue<string>.GetValue("Edit"));
        }
        public static RelayCommandBase AddSelectCommand(this CommandsCollection commands, Action execute, Func<bool> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Select", ResourceValue<string>.GetValue("Select"));
        }
        public static RelayCommandBase AddSelectCommand<T>(this CommandsCollection commands, Action<T> execute, Predicate<T> canExecute = null)
        {
            return commands.Add(execute, canExecute, "Select", ResourceValue<string>.GetValue("Select"));
        }
        #endregion

        #region Functions for main UI: using mock up hadlers
        /// <summary>
        /// Every later save dialog returns this same result, whatever SaveDialogData it is given.
        /// </summary>
        public static void SetSaveDialogResult(this INavigationService navigationService, SaveDialogResult result)
        {
            navigationService.SetShowSaveDialogImplementation((SaveDialogData data) => result);
        }
        /// <summary>
        /// A null or empty string makes the open dialog return null instead of an array holding an
        /// empty string; otherwise it returns a one-element array.
        /// </summary>
        public static void SetOpenDialogResult(this INavigationService navigationService, string result)
        {
            if (string.IsNullOrEmpty(result))
                navigationService.SetShowOpenDialogImplementation((OpenDialogData data) => null);
            else
                navigationService.SetShowOpenDialogImplementation((OpenDialogData data) => new string[] { result });
        }
        /// <summary>
        /// The array is returned as given, including null or an empty array.
        /// </summary>
        public static void SetOpenDialogResult(this INavigationService navigationService, string[] result)
        {
            navigationService.SetShowOpenDialogImplementation((OpenDialogData data) => result);
        }
        /// <summary>
        /// Both dialog arguments are ignored, and the same folder string is returned every time.
        /// </summary>
        public static void SetSelectFolderResult(this INavigationService navigationService, string result)
        {
            navigationService.SetShowSelectFolderDialogImplementation((a, b) => result);
        }
        /// <summary>
        /// Icon and default result default to None and are forwarded inside MessageBoxData to the
        /// service's own ShowMessageBox.
        /// </summary>
        public static BradazaMessageBoxResult ShowMessageBox(this INavigationService navigationService, string text, string caption, BradazaMessageBoxButton button, BradazaMessageBoxImage icon = BradazaMessageBoxImage.None, BradazaMessageBoxResult defaultResult = BradazaMessageBoxResult.None)
        {
            return navigationService.ShowMessageBox(new MessageBoxData(text, caption, button, icon, defaultResult));
        }
        #endregion

    }
}
