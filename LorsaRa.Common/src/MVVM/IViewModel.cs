using System;
using System.Threading.Tasks;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.MVVM
{
    /// <summary>
    /// Base for view models; commands are run by name through the commands collection.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Indicates that this ViewModel wants to set the focus on itself.
        /// </summary>
        event EventHandler FocusRequested;

        /// <summary>
        /// Indicates that this ViewModel wants to move back to the previous view.
        /// </summary>
        event EventHandler<ValueEventArgs<Nullable<bool>>> NavigateBackRequested;

        CommandsCollection Commands { get; }

        /// <summary>
        /// True once Clear has run.
        /// </summary>
        bool IsCleared { get; }

        object Model { get; set; }

        NavigationConfiguration NavigationConfiguration { get; }

        void Clear();

        /// <summary>
        /// Runs a named command; the parameter defaults to null.
        /// </summary>
        void ExecuteCommand(string commandName, object parameter = null);

        /// <summary>
        /// Runs a named command and returns a task to await.
        /// </summary>
        Task ExecuteCommandTask(string commandName, object parameter = null);

        bool CanExecuteCommand(string commandName, object parameter = null);

        void Focus();
    }
}
