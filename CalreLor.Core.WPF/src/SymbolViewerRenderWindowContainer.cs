/*
 * Hosts a SymbolViewer in a 2D render window container and keeps its Scene, ProjectView and
 * AutoZoomOnlyToGeometryNodes in step with this control's dependency properties. The viewer is
 * created in OnInitialized, later property changes are copied into it, and a double-click deploys
 * the shown scene into the current project. While loaded, the control listens weakly to
 * application settings and refreshes the viewer's background colour on any change.
 */
using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Math.LinearAlgebra;
using CalreLor.Core.Project;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace CalreLor.Core.WPF
{
  public class SymbolViewerRenderWindowContainer : SingleRenderWindowContainer2D, System.Windows.IWeakEventListener
  {
    public SymbolViewerRenderWindowContainer()
    {
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnLoaded;
    }

    public ProjectView ProjectView
    {
      get { return (ProjectView)GetValue(ProjectViewProperty); }
      set { SetValue(ProjectViewProperty, value); }
    }

    public ISceneNode<Vector2> Scene
    {
      get { return (ISceneNode<Vector2>)GetValue(SceneProperty); }
      set { SetValue(SceneProperty, value); }
    }

    public bool AutoZoomOnlyToGeometryNodes
    {
      get { return (bool)GetValue(AutoZoomOnlyToGeometryNodesProperty); }
      set { SetValue(AutoZoomOnlyToGeometryNodesProperty, value); }
    }

    /// <summary>
    /// All three properties share one change callback that copies every value into the viewer
    /// again.
    /// </summary>
    public static readonly DependencyProperty ProjectViewProperty =
      DependencyProperty.Register("ProjectView", typeof(ProjectView),
      typeof(SymbolViewerRenderWindowContainer),
        new PropertyMetadata(default(ProjectView), OnPropertyChangedd));

    public static readonly DependencyProperty SceneProperty =
      DependencyProperty.Register("Scene", typeof(ISceneNode<Vector2>),
      typeof(SymbolViewerRenderWindowContainer),
      new PropertyMetadata(null, OnPropertyChangedd));

    public static readonly DependencyProperty AutoZoomOnlyToGeometryNodesProperty =
      DependencyProperty.Register("AutoZoomOnlyToGeometryNodes", typeof(bool),
      typeof(SymbolViewerRenderWindowContainer), new PropertyMetadata(true, OnPropertyChangedd));

    #region IWeakEventListener

    protected override void DoReceiveWeakEvent(object sender, EventArgs e)
    {
      base.DoReceiveWeakEvent(sender, e);

      // Only the application settings source triggers the background refresh; other weak events go
      // to the base class alone.
      if (sender == ApplicationSettings.Instance)
      {
        (SceneViewerHost as SymbolViewer).UpdateBackgroundColor();
      }
    }

    #endregion

    protected override void OnInitialized(EventArgs e)
    {
      // Setup runs before the viewer becomes SceneViewerHost, so it already holds the current
      // property values and a render window when installed.
      SymbolViewer viewer1 = new SymbolViewer();
      Setup(viewer1);
      SceneViewerHost = viewer1;

      base.OnInitialized(e);
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      // The scene is deployed only when the current project view model is a ProjectViewModel;
      // otherwise the double-click has no further effect.
      base.OnMouseDoubleClick(e);

      (CalreLorInitialization.Instance.ProjectsViewModel.CurrentProjectViewModel as ProjectViewModel)?.AutoDeployNode(Scene);
    }

    private void Setup(SymbolViewer viewer)
    {
      viewer.Scene = Scene;
      viewer.ProjectView = ProjectView;
      viewer.AutoZoomOnlyToGeometryNodes = AutoZoomOnlyToGeometryNodes;
      // A render window is added only the first time, since Setup runs again on each property
      // change.
      if (viewer.CurrentRenderWindow == null)
      {
        viewer.AddRenderWindow(viewer.CreateRenderWindow());
      }
    }

    private static void OnPropertyChangedd(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SymbolViewerRenderWindowContainer component = (d as SymbolViewerRenderWindowContainer);
      SymbolViewer viewer = (component.SceneViewerHost as SymbolViewer);
      // Until OnInitialized has installed the viewer there is nothing to update; the values are
      // copied in at that point.
      if (viewer != null)
      {
        component.Setup(viewer);
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // An empty property name subscribes to every property change of the settings object; the
      // removal on Unloaded stops notifications while the control is out of the tree.
      System.ComponentModel.PropertyChangedEventManager.AddListener(LorsaRa.Common.ApplicationSettings.Instance, this, string.Empty);
    }

    private void OnUnLoaded(object sender, RoutedEventArgs e)
    {
      System.ComponentModel.PropertyChangedEventManager.RemoveListener(LorsaRa.Common.ApplicationSettings.Instance, this, string.Empty);
    }
  }
}
