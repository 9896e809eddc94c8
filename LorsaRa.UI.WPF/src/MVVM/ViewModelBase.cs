using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Events;
using System.Threading.Tasks;
using PropertyChangedEventArgs = LorsaRa.Common.Events.PropertyChangedEventArgs;

namespace LorsaRa.UI.WPF.MVVM
{
  /// <summary>
  /// Use this class as the base class for all view models. Implements INotifyPropertyChanged to
  /// simplify model updates. Also exposes a CommandManager which can be used to access the collection
  /// of available commands.
  /// </summary>
  public abstract class ViewModelBase<M> : DependencyObject, IWeakEventListener, INotifyPropertyChanged, IViewModelWithViewHost, IViewModel
  {
    #region Constructors

    /// <summary>
    /// Initializes a new Instance of the ViewModel class.
    /// </summary>
    public ViewModelBase()
    {
      if (AddToGlobalList)
      {
        // The global list holds this instance until Clear removes it, so a view model that adds
        // itself and is never cleared stays reachable.
        Helper.ViewModels.Add(this);
      }
      // By default a view model expects to be shown as a dialog, and NavigateBack then closes the
      // hosting window.
      NavigationConfiguration = new NavigationConfiguration(clearViewModel: false, navigationType: LorsaRa.Common.MVVM.NavigationType.ModalWindow);
    }

    #endregion
    #region Public Properties

    #region IsCleared

    public bool IsCleared
    {
      get { return _isCleared; }
    }
    private bool _isCleared = false;
    #endregion

    #region Model

    public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(M), typeof(ViewModelBase<M>), new PropertyMetadata(OnModelChanged));

    /// <summary>
    /// Model
    /// </summary>
    public M Model
    {
      get { return (M)GetValue(ModelProperty); }
      set { SetValue(ModelProperty, value); }
    }
    #region HasModel

    private bool _hasModel = false;
    /// <summary>
    /// Gets a value indicating whether the model is set on this ViewModel.
    /// </summary>
    public bool HasModel
    {
      get { return _hasModel; }
    }

    #endregion

    #endregion

    #region Commands

    /// <summary>
    /// Gets the commands collection of this viewModel.
    /// </summary>
    public CommandsCollection Commands
    {
      get
      {
        if (_commands == null)
        {
          _commands = new CommandsCollection();
          // Commands are created on first access, so InitCommands runs once per collection and can
          // use members set in the derived constructor.
          this.InitCommands();
        }
        return _commands;
      }
    }

    private CommandsCollection _commands = null;

    #endregion

    #region ViewHost

    public static readonly DependencyProperty ViewHostProperty = DependencyProperty.Register("ViewHost", typeof(ViewHost), typeof(ViewModelBase<M>), new PropertyMetadata(null, OnViewHostChanged));
    /// <summary>
    /// Gets or sets the reference to the ViewHost of this ViewModel.
    /// </summary>
    public ViewHost ViewHost
    {
      get { return ((ViewHost)this.GetValue(ViewModelBase<M>.ViewHostProperty)); }
      set { this.SetValue(ViewModelBase<M>.ViewHostProperty, value); }
    }

    #endregion

    #region AddToGlobalList

    /// <summary>
    /// Gets a value indicating whether this instance should be added to a global list that
    /// can be used to find related view models and perform global operations such as canceling.
    /// The default behavior is false unless set in an override. Derived types should override
    /// if that view model should support the feature.
    /// </summary>
    /// <value>
    /// true if this viewmodel should be added to the global list; otherwise, false.
    /// The default is false.
    /// </value>
    public virtual bool AddToGlobalList
    {
      get { return false; }
    }

    #endregion
    #region NavigationConfiguration

    public NavigationConfiguration NavigationConfiguration { get; }

    #endregion

    object IViewModel.Model
    {
      get { return Model; }
      set
      {
        // A value of another type, or null, sets Model to default(M) instead of throwing.
        if (value is M)
          Model = (M)value;
        else
          Model = default(M);
      }
    }
    object IViewModelWithViewHost.ViewHost
    {
      get { return ViewHost; }
      // A value that is not a ViewHost sets the reference to null.
      set { ViewHost = value as ViewHost; }
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Executes the command with the given name and parameter.
    /// </summary>
    public void ExecuteCommand(string name, object parameter = null)
    {
      RelayCommandBase command = Commands.FirstOrDefault(name);
      if (command == null)
        return;

      // A command that is missing or cannot run is skipped without any report; use
      // CanExecuteCommand to tell the cases apart.
      if (command.CanExecute(parameter))
        command.Execute(parameter);
    }
    /// <summary>
    /// Executes the command with the given name and parameter, returning a Task to track the execution.
    /// </summary>
    public Task ExecuteCommandTask(string name, object parameter = null)
    {
      RelayCommandBase command = Commands.FirstOrDefault(name);
      if (command == null)
        return Task.CompletedTask;

      if (command.CanExecute(parameter))
        return command.ExecuteTask(parameter);

      return Task.CompletedTask;
    }
    /// <summary>
    /// Determines if the command with the given name and parameter can be executed.
    /// </summary>
    public bool CanExecuteCommand(string name, object parameter = null)
    {
      RelayCommandBase command = Commands.FirstOrDefault(name);
      return command != null && command.CanExecute(parameter);
    }
    /// <summary>
    /// Handle the weak event.
    /// </summary>
    public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      return true;
    }
    /// <summary>
    /// Clears the viewModel's commands and all the references connected.
    /// </summary>
    public virtual void Clear()
    {
      if (AddToGlobalList)
      {
        Helper.ViewModels.Remove(this);
      }
      // After Clear the commands collection is emptied but not recreated, so later lookups by name
      // find nothing.
      ClearCommands();
      // Setting ViewHost to null drops the reference from this view model to its view.
      ViewHost = null;
      _isCleared = true;
    }
    /// <summary>
    /// Raises the FocusRequested event to request the view to focus.
    /// </summary>
    public void Focus()
    {
      if (FocusRequested != null)
      {
        FocusRequested(this, EventArgs.Empty);
      }
    }
    /// <summary>
    /// Raises the NavigateBackRequested event.
    /// </summary>
    public void NavigateBack(bool? result = default)
    {
      this.NavigateBackRequested?.Invoke(this, new ValueEventArgs<bool?>(result));
    }
    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler FocusRequested;
    public event EventHandler<ValueEventArgs<bool?>> NavigateBackRequested;

    #endregion

    #region Protected Properties

    /// <summary>
    /// Implement this method to initialize the command manager.
    /// </summary>
    protected abstract void InitCommands();

    #region Command

    protected RelayCommandBase this[string commandName]
    {
      get { return this.Commands.FirstOrDefault(commandName); }
    }

    #endregion

    #endregion

    #region Protected Methods

    /// <summary>
    /// Raises the PropertyChanged event.
    /// This method is virtual and can be used to implement changes in the model.
    /// </summary>
    /// <param name="propertyName">The name of the property that has changed.</param>
    /// <param name="newValue">The new value of the Property.</param>
    /// <param name="oldValue">The old value of the Property.</param>
    protected virtual void NotifyPropertyChanged(string propertyName, object oldValue = null, object newValue = null)
    {
      if (PropertyChanged != null)
      {
        // Uses the library's PropertyChangedEventArgs, which also carries old and new values; note
        // the constructor takes the new value before the old one.
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName, newValue, oldValue));
      }
    }

    protected void ClearCommands()
    {
      if (_commands != null)
      {
        _commands.Clear();
      }
    }

    #endregion

    #region Private Methods
    
    /// <summary>
    /// Gets called when the value of the Model property has changed.
    /// </summary>
    /// <param name="d">The instance of the object that raised the event.</param>
    /// <param name="e">The arguments of this event.</param>
    private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ViewModelBase<M>)._hasModel = e.NewValue is M;
      (d as ViewModelBase<M>).OnModelChanged(e);
      (d as ViewModelBase<M>).ViewHost?.SetModelFromViewModel();
    }
    private static void OnViewHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ViewModelBase<M>).OnViewHostChanged(e);
    }
    protected virtual void OnModelChanged(DependencyPropertyChangedEventArgs e)
    {

    }
    protected virtual void OnViewHostChanged(DependencyPropertyChangedEventArgs e)
    {

    }
    #endregion
  }
}
