/*
 * A base control that forwards WPF mouse and keyboard input to the ISceneViewerHost held in its
 * SceneViewerHost dependency property. When that property changes, the control subscribes through
 * weak event managers to the new host's RenderWindowAdded, RenderWindowRemoved, InvalidateMeasure,
 * Disposed and PropertyChanged events, and drops those of the old host. Derived classes implement
 * the abstract handlers for these events. Per-button flags ensure a button-up reaches the host
 * only after a matching down or move seen while the button was pressed.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Reports;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRa.Modelling.WPF.Scene
{
  /// <summary>
  /// ContentProperty lets XAML supply the host as the element's direct content.
  /// </summary>
  [System.Windows.Markup.ContentProperty("SceneViewerHost")]
  public abstract class RenderWindowContainerBase<V> : System.Windows.Controls.Control, System.Windows.IWeakEventListener
        where V : struct, IVector<V, double>
  {
    #region Fields

    /// <summary>
    /// Every change goes through OnSceneViewerHostPropertyChanged, so the event subscriptions
    /// follow the current value.
    /// </summary>
    public static readonly DependencyProperty SceneViewerHostProperty = DependencyProperty.Register(
                                                                                                  "SceneViewerHost",
                                                                                                  typeof(ISceneViewerHost<V>),
                                                                                                  typeof(RenderWindowContainerBase<V>),
                                                                                                  new PropertyMetadata(null, OnSceneViewerHostPropertyChanged));

    #endregion

    #region Private Properties

    /// <summary>
    /// Each flag is set by a down on this control, refreshed from the device state on every mouse
    /// move, and cleared by the matching up.
    /// </summary>
    private bool _isLeftMouseButtonDown;
    private bool _isRightMouseButtonDown;
    private bool _isMiddleMouseButtonDown;

    #endregion

    #region Constructors

    protected RenderWindowContainerBase()
    {
    }

    #endregion

    #region Properties

    public ISceneViewerHost<V> SceneViewerHost
    {
      get { return (ISceneViewerHost<V>)GetValue(SceneViewerHostProperty); }
      set { SetValue(SceneViewerHostProperty, value); }
    }

    #endregion

    #region Protected Methods

    protected abstract void OnHostContentViewModeChanged(ContentViewMode contentViewMode);

    protected abstract void OnRenderWindowAdded(object sender, ValueEventArgs<RenderWindow<V>> e);

    protected abstract void OnRenderWindowRemoved(object sender, ValueEventArgs<RenderWindow<V>> e);

    protected abstract void OnInvalidateMeasure(object sender, System.EventArgs e);

    #endregion

    #region Protected Methods

    protected virtual void DoReceiveWeakEvent(object sender, System.EventArgs e)
    {
      // Weak events from a host that is no longer current are ignored.
      if (sender == SceneViewerHost)
        OnHostPropertyChanged(e);
    }

    #endregion

    #region Public Methods

    public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
    {
      // Always returning true tells the weak event manager the event was handled. The
      // PropertyChanged listener registered with this control arrives here.
      this.DoReceiveWeakEvent(sender, e);
      return true;
    }

    #endregion

    #region Override Methods

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
      // Only the button that changed matters; X buttons are ignored. The host is notified before
      // the flag is set.
      if (e.ChangedButton == MouseButton.Left)
      {
        SceneViewerHost?.OnSceneViewerMouseLeftButtonDown();
        _isLeftMouseButtonDown = true;
      }
      else if (e.ChangedButton == MouseButton.Right)
      {
        SceneViewerHost?.OnSceneViewerMouseRightButtonDown();
        _isRightMouseButtonDown = true;
      }
      else if (e.ChangedButton == MouseButton.Middle)
      {
        SceneViewerHost?.OnSceneViewerMouseMiddleButtonDown();
        _isMiddleMouseButtonDown = true;
      }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.ChangedButton == MouseButton.Left)
      {
        // The up is forwarded only if a down was tracked. A press that started outside the control
        // and was released here is not reported.
        if (_isLeftMouseButtonDown)
          SceneViewerHost?.OnSceneViewerMouseLeftButtonUp();
        _isLeftMouseButtonDown = false;
      }
      else if (e.ChangedButton == MouseButton.Right)
      {
        if (_isRightMouseButtonDown)
          SceneViewerHost?.OnSceneViewerMouseRightButtonUp();
        _isRightMouseButtonDown = false;
      }
      else if (e.ChangedButton == MouseButton.Middle)
      {
        if (_isMiddleMouseButtonDown)
          SceneViewerHost?.OnSceneViewerMouseMiddleButtonUp();
        _isMiddleMouseButtonDown = false;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // With no host or no current render window, the flags are not refreshed either.
      if (SceneViewerHost != null)
      {
        var renderWindow = SceneViewerHost.CurrentRenderWindow;
        if (renderWindow == null)
          return;
        // Refreshing from the device means a release that happened outside the control clears the
        // flag, so a later up is not forwarded.
        _isLeftMouseButtonDown = (e.MouseDevice.LeftButton == MouseButtonState.Pressed);
        _isRightMouseButtonDown = (e.MouseDevice.RightButton == MouseButtonState.Pressed);
        _isMiddleMouseButtonDown = (e.MouseDevice.MiddleButton == MouseButtonState.Pressed);
        // The position is taken relative to the render window's host element, not this container,
        // and becomes the host's unsnapped viewport cursor position.
        var p = e.GetPosition(renderWindow.Host as IInputElement);
        SceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(p.X, p.Y);
      }
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      SceneViewerHost?.OnSceneViewerMouseEnter();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      SceneViewerHost?.OnSceneViewerMouseLeave();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // The WPF Key value is cast straight to MVVMKey.
      SceneViewerHost?.OnSceneViewerKeyDown((MVVMKey)e.Key);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      SceneViewerHost?.OnSceneViewerKeyUp((MVVMKey)e.Key);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      base.OnMouseWheel(e);
      // Delta is passed through raw; WPF reports it in multiples of 120 per notch on standard
      // wheels.
      SceneViewerHost?.OnSceneViewerMouseWheel(e.Delta);
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      // Every double click is reported as a left-button double click, whichever button changed.
      SceneViewerHost?.OnSceneViewerMouseLeftButtonDoubleClick();
    }

    #endregion

    #region Event Handling Methods
    protected virtual void OnSceneViewerHostChanged(DependencyPropertyChangedEventArgs e)
    {
      // WPF calls this only when the value actually differs, so the new and old hosts are never
      // the same object.
      var newHost = e.NewValue as ISceneViewerHost<V>;
      if (newHost != null)
      {
        WeakEventManager<ISceneViewerHost<V>, ValueEventArgs<RenderWindow<V>>>.AddHandler(newHost, "RenderWindowAdded", OnRenderWindowAdded);
        WeakEventManager<ISceneViewerHost<V>, ValueEventArgs<RenderWindow<V>>>.AddHandler(newHost, "RenderWindowRemoved", OnRenderWindowRemoved);
        WeakEventManager<ISceneViewerHost<V>, System.EventArgs>.AddHandler(newHost, "InvalidateMeasure", OnInvalidateMeasure);
        WeakEventManager<ISceneViewerHost<V>, System.EventArgs>.AddHandler(newHost, "Disposed", OnHostDisposed);

        // An empty property name subscribes to changes of every property.
        PropertyChangedEventManager.AddListener(newHost, this, string.Empty);
      }

      var oldHost = e.OldValue as ISceneViewerHost<V>;
      if (oldHost != null)
      {
        WeakEventManager<ISceneViewerHost<V>, ValueEventArgs<RenderWindow<V>>>.RemoveHandler(oldHost, "RenderWindowAdded", OnRenderWindowAdded);
        WeakEventManager<ISceneViewerHost<V>, ValueEventArgs<RenderWindow<V>>>.RemoveHandler(oldHost, "RenderWindowRemoved", OnRenderWindowRemoved);
        WeakEventManager<ISceneViewerHost<V>, System.EventArgs>.RemoveHandler(oldHost, "InvalidateMeasure", OnInvalidateMeasure);
        WeakEventManager<ISceneViewerHost<V>, System.EventArgs>.RemoveHandler(oldHost, "Disposed", OnHostDisposed);

        PropertyChangedEventManager.RemoveListener(oldHost, this, string.Empty);
      }
    }

    protected virtual void OnHostPropertyChanged(System.EventArgs e)
    {
      // Only ContentViewMode changes are acted on; other property names fall through.
      switch (e.SinglePropertyName())
      {
        case nameof(ISceneViewerHost<V>.ContentViewMode):
          this.OnHostContentViewModeChanged(SceneViewerHost.ContentViewMode);
          break;
      };
    }

    private void OnHostDisposed(object sender, System.EventArgs e)
    {
      // Clearing the property runs the change callback, which unsubscribes every handler from the
      // disposed host.
      this.SceneViewerHost = null;
    }

    private static void OnSceneViewerHostPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The property's owner type is RenderWindowContainerBase<V>, so d is an instance of that
      // type.
      var control = d as RenderWindowContainerBase<V>;
      control.OnSceneViewerHostChanged(e);
    }

    #endregion
  }
}
