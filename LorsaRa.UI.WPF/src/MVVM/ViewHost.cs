using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using Helper = LorsaRa.UI.WPF.Helper;

namespace LorsaRa.UI.WPF.MVVM
{
  /// <summary>
  /// A content control that is used to display viewmodels within a view.
  /// </summary>
  public class ViewHost : ContentControl, IWeakEventListener
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the ViewHost class.
    /// </summary>
    public ViewHost()
    {
      // Do not take focus.
      IsTabStop = false;

      // Layout rounding, not pixel snapping, keeps hosted views aligned to whole device pixels.
      SnapsToDevicePixels = false;

      UseLayoutRounding = true;

      // This handler removes itself after the first Loaded, so the window-closing hook runs once
      // here; later view model changes register it again.
      Loaded += OnViewHostLoaded;

      Loaded += (s, e) =>
      {
        // Commands can change (IsEnabled) independent of events, which must be handled by
        // adding a handler to the RequerySuggested event; this event is fired when the
        // CommandManager detects that a Command should re-query its CanExecute method.
        CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;
        // Removing before adding keeps exactly one subscription when Loaded fires several times,
        // as it does each time the host is put back into a visual tree.
        CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;
      };

      // RequerySuggested is a static event, so a host that stays subscribed after leaving the tree
      // would keep receiving and stay reachable.
      Unloaded += (s, e) =>
      {
        // Must remove event handler, otherwise it is highly likely to get a memory leak.
        CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;
      };
    }
    /// <summary>
    /// Initializes a new instance of the ViewHost class.
    /// </summary>
    /// <param name="viewModel">The view model for this view.</param>
    public ViewHost(IViewModel viewModel)
      : this()
    {
      ViewModel = viewModel;
    }

    #endregion

    #region Public Properties

    #region AutoClearViewModel

    public static readonly DependencyProperty AutoClearViewModelProperty = DependencyProperty.Register(
    "AutoClearViewModel",
    typeof(bool),
    typeof(ViewHost),
    new PropertyMetadata(false, OnAutoClearViewModelChanged));

    /// <summary>
    /// Mirror of the AutoClearViewModel dependency property, kept up to date by
    /// OnAutoClearViewModelChanged and read in the change callbacks.
    /// </summary>
    private bool _autoClearViewModel;
    public bool AutoClearViewModel
    {
      get { return (bool)GetValue(AutoClearViewModelProperty); }
      set { SetValue(AutoClearViewModelProperty, value); }
    }

    #endregion
    #region TraverseFocusDown

    public static readonly DependencyProperty TraverseFocusDownProperty = DependencyProperty.Register(
    "TraverseFocusDown",
    typeof(bool),
    typeof(ViewHost),
    new PropertyMetadata(true));

    /// <summary>
    /// Gets or sets a value indicating whether the focus should traverse down to
    /// a possible child when it gets focus itself.
    /// </summary>
    public bool TraverseFocusDown
    {
      get { return (bool)GetValue(TraverseFocusDownProperty); }
      set { SetValue(TraverseFocusDownProperty, value); }
    }

    #endregion

    #region ViewModel

    #region The 'ViewModel' DependencyProperty.

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(IViewModel), typeof(ViewHost), new PropertyMetadata(ViewHost.OnViewModelChanged));

    /// <summary>
    /// Gets or sets the view model for this view.
    /// </summary>
    public IViewModel ViewModel
    {
      get { return (IViewModel)GetValue(ViewModelProperty); }
      set { SetValue(ViewModelProperty, value); }
    }

    #endregion

    #endregion

    #region ViewResourceKey

    #region The 'ViewResourceKey' DependencyProperty.

    public static readonly DependencyProperty ViewResourceKeyProperty = DependencyProperty.Register(nameof(ViewResourceKey), typeof(object), typeof(ViewHost), new PropertyMetadata(ViewHost.OnViewResourceKeyChanged));

    /// <summary>
    /// Gets or sets the resource key of the DataTemplate of this viewmodel.
    /// </summary>
    public object ViewResourceKey
    {
      get { return GetValue(ViewResourceKeyProperty); }
      set { SetValue(ViewResourceKeyProperty, value); }
    }

    #endregion

    #endregion

    #endregion
    #region Public Methods

    /// <summary>
    /// Gets the Model of the associated view model.
    /// </summary>
    public M GetModel<M>()
    {
      // Returns default(M) when there is no view model or it was built for a different model type.
      ViewModelBase<M> viewModel = ViewModel as ViewModelBase<M>;
      if (viewModel != null)
        return viewModel.Model;
      else
        return default(M);
    }
    /// <summary>
    /// Method of the IWeakEventListener interface.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      DoReceiveWeakEvent(managerType, sender, e);
      // Always reports the event as handled so the WeakEventManager does not treat it as
      // unhandled.
      return true;
    }
    /// <summary>
    /// Removes all InputBindings and sets the ones created from ViewModel.Commands.
    /// </summary>
    public void ResetInputBindings()
    {
      InputBindings.Clear();

      if (ViewModel == null) return;

      // Clear runs first, so bindings added by hand are lost too; with no view model the host is
      // left with no input bindings at all.
      Helper.SetInputBindings(this, ViewModel.Commands);
    }

    #endregion
    #region Protected Methods

    protected virtual void OnViewModelChanged(DependencyPropertyChangedEventArgs e)
    {

    }
    /// <summary>
    /// Handles a weak event received by this listener.
    /// </summary>
    /// <param name="managerType">The type of the WeakEventManager calling this method.</param>
    /// <param name="sender">The object that originated the event.</param>
    /// <param name="e">Event data for the event.</param>
    protected virtual void DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      // Only a notification for "Model" is acted on; notifications for other properties pass
      // through unused.
      if (e.SinglePropertyName() == "Model") SetModelFromViewModel();
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Transforms Commands in ICommand-InputBinding or removes all command bindings.
    /// </summary>
    private void ViewModelChanged(DependencyPropertyChangedEventArgs e)
    {
      // Old view model bindings and weak handlers are removed before the new ones are added, so
      // commands of a replaced view model no longer fire from this host.
      if (e.OldValue is IViewModel)
      {
        IViewModel oldViewModel = e.OldValue as IViewModel;
        Helper.RemoveInputBindings(this, oldViewModel.Commands);
        WeakEventManager<IViewModel, EventArgs>.RemoveHandler(oldViewModel, "FocusRequested", OnViewModelFocusRequested);
        WeakEventManager<IViewModel, ValueEventArgs<bool?>>.RemoveHandler(oldViewModel, "NavigateBackRequested", OnViewModelNavigateBackRequested);

        if (oldViewModel is INotifyPropertyChanged)
        {
          // string.Empty listens to every property change of the view model, filtered later in
          // DoReceiveWeakEvent.
          PropertyChangedEventManager.RemoveListener(oldViewModel as INotifyPropertyChanged, this, string.Empty);
        }
      }

      if (e.NewValue is IViewModel)
      {
        IViewModel newViewModel = e.NewValue as IViewModel;
        Helper.SetInputBindings(this, newViewModel.Commands);
        WeakEventManager<IViewModel, EventArgs>.AddHandler(newViewModel, "FocusRequested", OnViewModelFocusRequested);
        WeakEventManager<IViewModel, ValueEventArgs<bool?>>.AddHandler(newViewModel, "NavigateBackRequested", OnViewModelNavigateBackRequested);
        
        if (newViewModel is INotifyPropertyChanged)
        {
          PropertyChangedEventManager.AddListener(newViewModel as INotifyPropertyChanged, this, string.Empty);
        }
      }

      // The back reference on the old view model is cleared before it is set on the new one, so a
      // view model never points to a host that shows another view model.
      if (e.OldValue is IViewModelWithViewHost) ((IViewModelWithViewHost)e.OldValue).ViewHost = null;
      if (e.NewValue is IViewModelWithViewHost) ((IViewModelWithViewHost)e.NewValue).ViewHost = this;

      OnViewModelChanged(e);
    }
    private void OnViewModelFocusRequested(object sender, EventArgs e)
    {
      Focus();
    }
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
      // Closing is allowed when the view model has no WindowClosingCommand; otherwise the command
      // can veto it through CanExecute or set Cancel while it runs.
      RelayCommand<CancelEventArgs> windowClosingCommand = (ViewModel as IViewModelWithWindowClosingCommand)?.WindowClosingCommand;

      if (windowClosingCommand != null)
      {
        if (!windowClosingCommand.CanExecute(e))
        {
          e.Cancel = true;
        }
        else
        {
          windowClosingCommand.Execute(e);
        }
      }
      // The handler stays attached only when closing was cancelled, so a later close attempt asks
      // the command again.
      if (!e.Cancel)
      {
        (sender as Window).Closing -= OnWindowClosing;
      }
    }

    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ViewHost viewHost = d as ViewHost;
      viewHost.ViewModelChanged(e);
      // The content is set after the bindings are rewired, so the template already sees a view
      // model with its commands bound.
      viewHost.Content = e.NewValue;

      // The closing handler of the previous view model is removed before the old one is cleared,
      // and then registered again for the new one.
      if (viewHost._windowClosingRegistered)
      {
        Window window = WPF.Helper.FindParent<Window>(viewHost);
        if (window != null)
          window.Closing -= viewHost.OnWindowClosing;
        viewHost._windowClosingRegistered = false;
      }

      // The old view model is cleared only when AutoClearViewModel is set; otherwise its caller
      // keeps responsibility for clearing it.
      if (viewHost._autoClearViewModel &&
        e.OldValue is IViewModel)
      {
        (e.OldValue as IViewModel).Clear();
      }

      viewHost.RegisterWindowClosingHandler();
    }
    private static void OnAutoClearViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ViewHost)._autoClearViewModel = (bool)e.NewValue;
    }
    private static void OnViewResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue != null)
      {
        try
        {
          (d as ViewHost).ContentTemplate = Application.Current.FindResource(e.NewValue) as DataTemplate;
        }
        catch (ResourceReferenceKeyNotFoundException ex)
        {
          // A missing key is logged and the current template is kept; any other failure is
          // swallowed without a log. A null key leaves the template unchanged.
          LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
        }
        catch
        {
          return;
        }
      }
    }
    /// <summary>
    /// Updates the Model property of this viewhost.
    /// </summary>
    internal void SetModelFromViewModel()
    {
      // SetCurrentValue keeps an existing binding on the Model property, which a plain SetValue
      // would replace; UpdateSource then pushes the value to the bound source.
      this.SetCurrentValue(Helper.ModelProperty, ViewModel?.Model);

      BindingExpressionBase modelBindingExpression = BindingOperations.GetBindingExpressionBase(this, Helper.ModelProperty);
      if (modelBindingExpression != null)
      {
        modelBindingExpression.UpdateSource();
      }
    }
    /// <summary>
    /// Gets called when the ViewHost got focus.
    /// </summary>
    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);

      if (TraverseFocusDown)
      {
        // Hands focus on to the first focusable child, so focusing the host focuses the view
        // inside it.
        MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
      }
    }
    /// <summary>
    /// Is called when the CommandManager detects that a Command should re-query its CanExecute method and fire events.
    /// </summary>
    protected virtual void OnCommandManagerRequerySuggested(object sender, EventArgs e)
    {
      FireCommandsCanExecuteChanged(ViewModel);
    }
    /// <summary>
    /// Fires the CanExecuteChanged event of the RelayCommands of the given ViewModel.
    /// </summary>
    protected void FireCommandsCanExecuteChanged(IViewModel viewModel)
    {
      if (viewModel == null) return;

      viewModel.Commands.FireCanExecuteChanged();
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);

      // Detaching from the visual tree with AutoClearViewModel set drops the view model; setting
      // it to null also clears the old one through OnViewModelChanged.
      if (_autoClearViewModel &&
        oldParent != null &&
        VisualParent == null)
      {
        ViewModel = null;
        ContentTemplate = null;
      }
    }
    private void OnViewHostLoaded(object sender, RoutedEventArgs e)
    {
      Loaded -= OnViewHostLoaded;
      RegisterWindowClosingHandler();
    }
    private bool _windowClosingRegistered = false;
    private void RegisterWindowClosingHandler()
    {
      RelayCommand<CancelEventArgs> windowClosingCommand = (ViewModel as IViewModelWithWindowClosingCommand)?.WindowClosingCommand;

      // Without a WindowClosingCommand no window hook is needed, so the registered flag stays
      // false.
      if (windowClosingCommand == null)
        return;

      // The window is found by walking up from the host, so this works only once the host is in a
      // window's tree, which is why Loaded calls it.
      var window = this.FindParent<Window>();
      if (window != null)
      {
        window.Closing -= OnWindowClosing;
        window.Closing += OnWindowClosing;
        _windowClosingRegistered = true;
      }
    }
    /// <summary>
    /// Gets called when the NavigateBackRequested event has been raised.
    /// </summary>
    private void OnViewModelNavigateBackRequested(object sender, ValueEventArgs<bool?> e)
    {
      // Modal and window navigation close the hosting window or popup with the given result;
      // any other navigation type goes back through the NavigationService.
      var navigationType = (sender as IViewModel).NavigationConfiguration.NavigationType;

      if (navigationType == Common.MVVM.NavigationType.ModalWindow ||
        navigationType == Common.MVVM.NavigationType.Window)
      {
        // The ViewModel is hosted by a window.
        CloseParentWindowOrPopup(e.Value);
      }
      else
      {
        // The ViewModel is navigated to by a NavigationService.
        GoBack();
      }
    }
    private void CloseParentWindowOrPopup(bool? result)
    {
      // A popup is closed only when no window was closed; the dialog result has no effect on a
      // popup.
      if (!WPF.Helper.CloseParentWindow(this, result))
      {
        // The Window is not hosting this ViewModel, maybe the ViewModel is navigated to via Popup in the visual tree.
        var popup = WPF.Helper.FindParent<Popup>(this);
        if (popup != null)
        {
          popup.IsOpen = false;
        }
      }
    }
    /// <summary>
    /// The NavigationService navigates back to the previous page. (In case we are navigated too by a NavigationService.)
    /// </summary>
    private void GoBack()
    {
      // Does nothing when the host is not inside a navigation host.
      System.Windows.Navigation.NavigationService.GetNavigationService(this)?.GoBack();
    }
    
    #endregion
  }
}
