/*
 * Base view model wrapping a model of type M, with change notification from NotifyPropertyChange,
 * a lazily built collection of named commands, and the focus and navigate-back events that
 * NavigationService listens to. Commands are created on first access by calling the derived
 * InitCommands, then run by name through ExecuteCommand, ExecuteCommandTask and CanExecuteCommand,
 * each checking CanExecute first. Property changes flow through DoOnPropertyChanged, which
 * forwards Model changes to OnModelChanged and calls Commands.FireCanExecuteChanged for names
 * registered with RefreshCommandsOnPropertyChange. Navigation configuration starts as ModalWindow.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.Properties;
using System.Threading.Tasks;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.MVVM
{
    public abstract class SimpleViewModelBase<M>
        : NotifyPropertyChange, IViewModel
    {
        public static readonly IProperty ModelProperty = PropertyDefinitions.Helper.PropertyOf<SimpleViewModelBase<M>>(nameof(Model));

        #region Fields
        private M _model;

        private CommandsCollection _commands;
        private bool _isCleared;

        private HashSet<string> _commandsRefreshingProperties;
        #endregion

        #region Events

        public event EventHandler FocusRequested;

        public event EventHandler<ValueEventArgs<bool?>> NavigateBackRequested;
        #endregion

        #region Construction
        public SimpleViewModelBase()
        {
            NavigationConfiguration = new NavigationConfiguration(false, NavigationType.ModalWindow);
        }

        public SimpleViewModelBase(M model)
        {
            _model = model;
            RegisterSubChange(true, _model, ModelProperty.Name);
            NavigationConfiguration = new NavigationConfiguration(false, NavigationType.ModalWindow);
        }
        #endregion

        #region Properties
        public bool IsCleared { get { return _isCleared; } }

        public M Model
        {
            get { return _model; }
            // Change detection uses EqualityComparer<M>.Default, so for reference-type models that
            // do not override Equals only a different instance counts as a change.
            set { SetValue(ModelProperty.Name, !EqualityComparer<M>.Default.Equals(_model, value), value, ref _model); }
        }

        public CommandsCollection Commands
        {
            get
            {
                // _commands is assigned before InitCommands runs, so derived code that reads
                // Commands while registering gets this same collection instead of starting a
                // second initialisation. Clear empties the collection but keeps it, so
                // InitCommands never runs again for this instance.
                if (_commands == null)
                {
                    _commands = new CommandsCollection();
                    InitCommands();
                }
                return _commands;
            }
        }
        #endregion

        #region IViewModel
        object IViewModel.Model
        {
            get { return Model; }
            // A value of another type, or null, resets the model to default(M); for example, with
            // M as string, assigning 42 sets Model to null.
            set
            {
                if (value is M)
                    Model = (M)value;
                else
                    Model = default(M);
            }
        }

        public NavigationConfiguration NavigationConfiguration { get; }

        #endregion

        #region Methods
        /// <summary>
        /// An unknown name or a false CanExecute is ignored silently; reading Commands here builds
        /// the collection if it does not exist yet.
        /// </summary>
        public void ExecuteCommand(string name, object parameter = null)
        {
            RelayCommandBase command = Commands.FirstOrDefault(name);
            if (command == null)
                return;

            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }

        public Task ExecuteCommandTask(string name, object parameter = null)
        {
            RelayCommandBase command = Commands.FirstOrDefault(name);

            if (command == null)
                return Task.CompletedTask;

            if (command.CanExecute(parameter))
               return command.ExecuteTask(parameter);

            return Task.CompletedTask;
        }

        public bool CanExecuteCommand(string name, object parameter = null)
        {
            RelayCommandBase command = Commands.FirstOrDefault(name);
            return command != null && command.CanExecute(parameter);
        }

        /// <summary>
        /// Empties the commands and forgets the registered refresh properties, so later property
        /// changes no longer refresh commands; IsCleared then reports true.
        /// </summary>
        public virtual void Clear()
        {
            ClearCommands();
            _commandsRefreshingProperties = null;
            _isCleared = true;
        }

        public void Focus()
        {
            FocusRequested?.Invoke(this, EventArgs.Empty);
        }

        public void NavigateBack(bool? result = null)
        {
            NavigateBackRequested?.Invoke(this, new ValueEventArgs<bool?>(result));
        }

        #endregion

        #region Protected Methods
        protected abstract void InitCommands();

        protected RelayCommandBase this[string commandName]
        {
            get
            {
                return Commands.FirstOrDefault(commandName);
            }
        }

        protected void ClearCommands()
        {
            if(_commands!= null)
            _commands.Clear();
        }

        /// <summary>
        /// Base notification runs first; then Model changes reach OnModelChanged with both values
        /// converted to M, anything else becoming default(M). Commands are refreshed only if the
        /// property was registered and the commands already exist, so a change never forces their
        /// creation.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "Model")
                OnModelChanged(newValue is M ? (M)newValue : default(M), oldValue is M ? (M)oldValue : default(M));

            if(_commandsRefreshingProperties != null && _commands != null)
            {
                if (_commandsRefreshingProperties.Contains(propertyName))
                    Commands.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// Sets the value as the base does; with refreshCommandStatus a change also fires CanExecuteChanged on every command.
        /// </summary>
        protected void SetValue<T>(string propertyName, bool valueChanged, T newValue, ref T oldValue, bool registerSubChangeNotifications = true, bool refreshCommandStatus = false)
        {
            base.SetValue(propertyName, valueChanged, newValue, ref oldValue, registerSubChangeNotifications);
            if (valueChanged && refreshCommandStatus && _commands != null)
                Commands.FireCanExecuteChanged();
        }

        protected virtual void OnModelChanged(M newValue, M oldValue)
        {

        }

        /// <summary>
        /// The set is created on first use, and adding the same name twice is harmless.
        /// </summary>
        protected void RefreshCommandsOnPropertyChange(string propertyName)
        {
            if (_commandsRefreshingProperties == null)
                _commandsRefreshingProperties = new HashSet<string>();

            _commandsRefreshingProperties.Add(propertyName);
        }
        #endregion

    }
}
