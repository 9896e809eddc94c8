/*
 * Shows one of the host's render windows inside a template Border named "_border", picking the
 * window by the inherited RenderWindowIndex attached property. The window's host element is placed
 * in the border when the template is applied, the host changes, a window is added, or the control
 * becomes visible. Outside report controls, placement waits until the control is visible. With
 * AddRenderWindowWhenLoaded set, the control creates and adds its own window on Loaded and
 * disposes the host on Unloaded. In AutoSize mode, measuring zooms to the scene bounds and fits
 * the border into the available space.
 */
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.UI.WPF.Reports;

namespace LorsaRa.Modelling.WPF.Scene
{
  public class SingleRenderWindowContainer<V> : RenderWindowContainerBase<V>
    where V : struct, IVector<V, double>
  {
    /// <summary>
    /// Opt-in, default false: makes the control create a render window on load and dispose the host
    /// on unload.
    /// </summary>
    public static readonly DependencyProperty AddRenderWindowWhenLoadedProperty = DependencyProperty.Register(
                                                                                                                 "AddRenderWindowWhenLoaded",
                                                                                                                 typeof(bool),
                                                                                                                 typeof(SingleRenderWindowContainer<V>),
                                                                                                                 new PropertyMetadata(false));

    /// <summary>
    /// This is the template part found by name. It is null before the template is applied or when
    /// no part has that name, and most members then do nothing.
    /// </summary>
    private Border _border;

    public SingleRenderWindowContainer()
    {
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      // Report controls skip visibility tracking, which matches the visibility bypass in
      // AddRenderWindowHostToUI.
      if (this is IReportControl == false)
      {
        IsVisibleChanged += OnIsVisibleChanged;
      }
    }

    public bool AddRenderWindowWhenLoaded
    {
      get { return (bool)GetValue(AddRenderWindowWhenLoadedProperty); }
      set { SetValue(AddRenderWindowWhenLoadedProperty, value); }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      _border = LorsaRa.UI.WPF.Helper.FindChild(this, "_border", false, false) as Border;
      // The host may have been set before the template existed, so placement is retried once the
      // border is found.
      AddRenderWindowHostToUI(GetRenderWindow(SceneViewerHost));
    }

    public void EnableMouseEvents()
    {
      if (_border == null)
        return;
      // Hit testing and enablement of the border are toggled together; the context menu handlers
      // use this pair.
      _border.IsHitTestVisible = true;
      _border.IsEnabled = true;
    }

    public void DisableMouseEvents()
    {
      if (_border == null)
        return;
      _border.IsHitTestVisible = false;
      _border.IsEnabled = false;
    }

    protected virtual void AddRenderWindowHostToUI(RenderWindow<V> renderWindow)
    {
      // Nothing happens without a border or when the window's host is not a FrameworkElement.
      if (_border == null || (renderWindow?.Host is FrameworkElement) == false)
        return;
      //WPFElements.AddOnDemand sets the content of all listed tabs to WPFControl1. 
      //This causes that the renderwindow_host of non-visible controls are added to UI.
      if (this is IReportControl == false)
      {
        if (IsVisible == false)
          return;
      }
      var host = renderWindow.Host as FrameworkElement;
      // A WPF element can have only one logical parent, so the host is detached from any previous
      // Border before it becomes this border's child.
      if (host.Parent is Border)
        (host.Parent as Border).Child = null;
      _border.Child = renderWindow.Host as FrameworkElement;
    }

    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
      if (_border == null || SceneViewerHost == null)
        return System.Windows.Size.Empty;
      var rw = SceneViewerHost?.CurrentRenderWindow;
      if (SceneViewerHost.ContentViewMode == ContentViewMode.AutoSize && rw != null)
      {
        var size = System.Windows.Size.Empty;
        var aspectRatio = 1.0;
        // The aspect ratio comes from the constraint only when both dimensions are finite;
        // otherwise it stays 1.
        if (double.IsInfinity(constraint.Width) == false && double.IsInfinity(constraint.Height) == false)
          aspectRatio = constraint.Width / constraint.Height;
        rw.SceneViewer.Zoom(rw.SceneViewer.SceneBoundingBox, SizeModes3D.SceneboundingBox, aspectRatio);
        size = rw.SceneViewer.GetSizeOfCurrentView().Convert();
        if (size.Width < this.MinWidth)
          size.Width = this.MinWidth;
        if (size.Height < this.MinHeight)
          size.Height = this.MinHeight;
        // The size is truncated to whole units before it is fitted.
        size.Width = (int)size.Width;
        size.Height = (int)size.Height;
        var zoomFactor = 1.0;
        var zoomFactor2 = 1.0;
        // One scale factor keeps the aspect ratio. For example, a view of 800x600 with a
        // constraint of 400x600 gives factors 0.5 and 1; the smaller wins, giving 400x300.
        if (size.Width > constraint.Width)
          zoomFactor = constraint.Width / size.Width;
        if (size.Height > constraint.Height)
          zoomFactor2 = constraint.Height / size.Height;
        if (zoomFactor2 < zoomFactor)
          zoomFactor = zoomFactor2;
        size.Width *= zoomFactor;
        size.Height *= zoomFactor;

        _border.Width = size.Width;
        _border.Height = size.Height;
        // After fitting, the returned size equals the fitted size, including under an infinite
        // constraint.
        if (size.Width < constraint.Width)
          constraint.Width = size.Width;
        if (size.Height < constraint.Height)
          constraint.Height = size.Height;
      }
      else
      {
        // NaN restores automatic sizing of the border in the non-AutoSize modes.
        _border.Width = double.NaN;
        _border.Height = double.NaN;
        constraint = base.MeasureOverride(constraint);
      }
      return constraint;
    }

    protected override void OnSceneViewerHostChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnSceneViewerHostChanged(e);
      var newHost = e.NewValue as ISceneViewerHost<V>;
      if (newHost != null)
      {
        // The base class subscribes to the new host first, then its window is placed.
        AddRenderWindowHostToUI(GetRenderWindow(newHost));
      }
    }

    protected override void OnRenderWindowAdded(object sender, ValueEventArgs<RenderWindow<V>> e)
    {
      // The event's window is not used; the window is looked up again by index, so the one shown
      // is always the window at this control's index.
      AddRenderWindowHostToUI(GetRenderWindow(this.SceneViewerHost));
    }

    protected override void OnRenderWindowRemoved(object sender, ValueEventArgs<RenderWindow<V>> e)
    {
      // The border is cleared only when the removed window is the one it shows.
      if ((_border != null) && _border.Child == e.Value.Host)
        _border.Child = null;
    }

    protected override void OnInvalidateMeasure(object sender, System.EventArgs e)
    {
      this.InvalidateMeasure();
    }

    protected override void OnHostContentViewModeChanged(ContentViewMode contentViewMode)
    {
      if (_border == null)
        return;
      // AutoSize centres the border and allows scrolling, AutoZoom stretches it and disables
      // scrolling, and Manual leaves the layout as it is. Every mode re-measures.
      switch (contentViewMode)
      {
        case ContentViewMode.AutoSize:
          _border.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
          _border.VerticalAlignment = System.Windows.VerticalAlignment.Center;
          ScrollViewer.SetHorizontalScrollBarVisibility(_border, ScrollBarVisibility.Auto);
          ScrollViewer.SetVerticalScrollBarVisibility(_border, ScrollBarVisibility.Auto);
          this.InvalidateMeasure();
          break;
        case ContentViewMode.Manual:
          this.InvalidateMeasure();
          break;
        case ContentViewMode.AutoZoom:
          _border.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
          _border.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
          ScrollViewer.SetHorizontalScrollBarVisibility(_border, ScrollBarVisibility.Disabled);
          ScrollViewer.SetVerticalScrollBarVisibility(_border, ScrollBarVisibility.Disabled);
          this.InvalidateMeasure();
          break;
      }
    }

    protected override void OnContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e)
    {
      base.OnContextMenuOpening(e);
      // Input to the border is turned off while the control's own context menu is open, and turned
      // back on when any menu closes.
      if (this.ContextMenu != null)
        DisableMouseEvents();
    }

    protected override void OnContextMenuClosing(System.Windows.Controls.ContextMenuEventArgs e)
    {
      base.OnContextMenuClosing(e);
      EnableMouseEvents();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (!AddRenderWindowWhenLoaded || this.SceneViewerHost == null)
        return;
      // If a window is already shown, no new one is created.
      if (_border?.Child != null)
        return;
      var renderWindow = this.SceneViewerHost.CreateRenderWindow();
      if (renderWindow == null)
        return;
      this.SceneViewerHost.AddRenderWindow(renderWindow);
      AddRenderWindowHostToUI(renderWindow);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (!AddRenderWindowWhenLoaded || this.SceneViewerHost == null)
        return;
      // In this mode the control owns the host and disposes it when unloaded.
      this.SceneViewerHost.Dispose();
      if (_border != null)
        _border.Child = null;
    }

    private RenderWindow<V> GetRenderWindow(ISceneViewerHost<V> host)
    {
      if (host == null)
        return null;
      // The index comes from the inherited attached property; with the default of 0 it selects the
      // first window. An index at or beyond the window count yields null.
      var index = (int)GetValue(Helper.RenderWindowIndexProperty);
      if (host.RenderWindows.Length > index)
        return host.RenderWindows[index];
      return null;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Placement is retried only when the control becomes visible.
      if (IsVisible)
        AddRenderWindowHostToUI(GetRenderWindow(SceneViewerHost));
    }
  }

  /// <summary>
  /// Fixes V to Vector2 and gives the type its own default style key, so WPF looks up its theme
  /// style by this type.
  /// </summary>
  public class SingleRenderWindowContainer2D : SingleRenderWindowContainer<Vector2>
  {
    static SingleRenderWindowContainer2D()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleRenderWindowContainer2D), new FrameworkPropertyMetadata(typeof(SingleRenderWindowContainer2D)));
    }

    public SingleRenderWindowContainer2D()
    { }
  }

  /// <summary>
  /// Fixes V to Vector3 and gives the type its own default style key, so WPF looks up its theme
  /// style by this type.
  /// </summary>
  public class SingleRenderWindowContainer3D : SingleRenderWindowContainer<Vector3>
  {
    static SingleRenderWindowContainer3D()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleRenderWindowContainer3D), new FrameworkPropertyMetadata(typeof(SingleRenderWindowContainer3D)));
    }

    public SingleRenderWindowContainer3D()
    { }
  }
}
