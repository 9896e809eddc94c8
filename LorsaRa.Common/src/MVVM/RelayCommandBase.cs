/*
 * Shared base of relay commands: it keeps the execute and can-execute delegates behind
 * WeakReference objects, so the command alone does not keep them alive, together with a required
 * name and optional display text and description. Derived classes read the handlers through the
 * protected properties and implement the three execution methods.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading.Tasks;

using LorsaRa.Common;

namespace LorsaRa.Common.MVVM
{
    [DebuggerDisplay("{Name}")]
    public abstract class RelayCommandBase :
        IRelayCommand
    {
        #region Fields
        private WeakReference _execute;
        private WeakReference _canExecute;
        private string _name;
        private string _description;
        private string _text;
        #endregion

        #region Events
        public event EventHandler CanExecuteChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Construction
        /// <summary>
        /// name must be non-empty. execute is wrapped even when null, while a null canExecute
        /// leaves _canExecute null, which HandlesCanExecute reports as false and the derived
        /// CanExecute methods treat as always executable.
        /// </summary>
        protected RelayCommandBase(object execute, object canExecute, string text, string name, string description)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(name, "name");
            _execute = new WeakReference(execute);
            if (canExecute != null)
                _canExecute = new WeakReference(canExecute);
            _name = name;
            _text = text;
            _description = description;
        }
        #endregion

        #region Properties
        public string Name { get { return _name; } }

        public string Description { get { return _description; } }

        public string Text { get { return _text; } }

        public bool HandlesCanExecute { get { return _canExecute != null; } }
        #endregion

        #region Methods

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public abstract Task ExecuteTask(object parameter);

        /// <summary>
        /// Raises CanExecuteChanged so listeners query CanExecute again after state that a
        /// predicate reads has changed.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        protected WeakReference CanExecuteHandler { get { return _canExecute; } }

        protected WeakReference ExecuteHandler { get { return _execute; } }

        void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, null);

            // Fake call to use the PropertyChanged so we don't have a warning in the compiler
            throw new InvalidOperationException("Do not call this method.");
        }
        #endregion
    }
}
