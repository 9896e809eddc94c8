/*
 * Registers the 2D scene editor's navigation, snapping and selection observers in the shared
 * _observers list and decides which of them are enabled at any moment. It also keeps the scene
 * manager's SelectedNodes and the project view model's selected items in step. Turning the pan
 * trackball on disables the other observers and pushes their enabled state onto ModellingHelper
 * under the key observer + ".IsEnabled". Turning it off pops those values back. A left-button drag
 * over selected, transformable nodes enables the translator and opens an ActionStack transaction,
 * which is disposed when the button is released. Skip flags on both sides stop the two selection
 * handlers from re-entering each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using Point = LorsaRa.Math.LinearAlgebra.Vector2;

namespace CalreLor.Core.Project {
  public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener {

    /// <summary>
    /// Disables all observers besides the observer passed and saves observer states to be restored
    /// </summary>
    private void DisableOtherObservers(ObserverBase<Point> observer, bool pushIsEnabled) {
      using (ActionStack.Suppress()) {
        // Camera panning is switched off unless the observer that takes over is the pan trackball
        // itself.
        if (observer is not PanTrackball)
          PanCamera = false;

        foreach (var otherObserver in _observers) {
          if (otherObserver == observer) continue;

          // Plain Trackball and Snapper instances are left running. A PanTrackball is still
          // handled even if it passes the Trackball or Snapper test.
          if (otherObserver is Trackball || otherObserver is Snapper)
            if (otherObserver is not PanTrackball) continue;

          // Observers that are already off are skipped, so only observers this call turns off get
          // a pushed value to restore later.
          if (!otherObserver.IsEnabled) continue;

          otherObserver.IsEnabled = false;

          // Factories are disabled without a push, so they stay off after PopIsEnabledOnObservers.
          // The key must match the one built in PopIsEnabledOnObservers.
          if (pushIsEnabled && otherObserver is not SceneNodeFactory<Point>)
            _sceneEditor.ModellingHelper.PushValue(otherObserver + ".IsEnabled",
              true);
        }
      }
    }

    /// <summary>
    /// Disables all observers (except Trackball, Snapper and Selector) called when an observer disables itself (for instance the PanTrackball disables itself after finishing "panning")
    /// </summary>
    private void DisableFactoriesAndPanTrackball() {
      using (ActionStack.Suppress()) {
        PanCamera = false;
        foreach (var observer in _observers) {
          // Unlike DisableOtherObservers, the selector is kept enabled here along with the
          // trackball and snapper.
          if (observer is Trackball || observer is Snapper || observer is Selector<Point>) continue;

          observer.IsEnabled = false;
        }
      }
    }


    /// <summary>
    /// Walks the observers of the observable that the given observer watches, not _observers, and
    /// restores each one's pushed IsEnabled value.
    /// </summary>
    private void PopIsEnabledOnObservers(ObserverBase<Point> observer) {
      var controller = observer.Observable;
      if (controller == null)
        return;

      foreach (var obs in controller.Observers) {
        var otherObserver = obs as ObserverBase<Point>;

        if (otherObserver == observer) continue;

        if (otherObserver is Trackball || otherObserver is Snapper)
          if (otherObserver is not PanTrackball) continue;


        //pop IsEnabled
        bool popValue;
        // TryPopValue fails when nothing was pushed for that key, for example for factories or
        // observers that were already disabled. Such observers keep their current state.
        if (_sceneEditor.ModellingHelper.TryPopValue(otherObserver + ".IsEnabled", out popValue))
          otherObserver.IsEnabled = popValue;
      }
    }


    /// <summary>
    /// The main trackball can rotate and pan and starts enabled. The pan trackball can only pan and
    /// starts disabled. Both report camera changes through OnTrackballTransformChanged.
    /// </summary>
    private void InitTrackball() {

      _trackball = new Trackball { UseStepSize = false, IsEnabled = true };
      _trackball.AllowedModes.Clear();
      _trackball.AllowedModes.Add(TrackballModes.Rotate);
      _trackball.AllowedModes.Add(TrackballModes.Pan);

      _trackball.PropertyChanged += OnTrackballPropertyChanged;
      _trackball.TransformChanged += OnTrackballTransformChanged;

      _observers.Add(_trackball);


      _panTrackball = new PanTrackball {UseStepSize = false, IsEnabled = false};

      _panTrackball.ScaleStepSize = 1.25;
      _panTrackball.AllowedModes.Clear();
      _panTrackball.AllowedModes.Add(TrackballModes.Pan);

      _panTrackball.PropertyChanged += OnPanTrackballPropertyChanged;
      _panTrackball.TransformChanged += OnTrackballTransformChanged;

      _observers.Add(_panTrackball);
    }

    private void OnTrackballPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyName != nameof(_trackball.IsEnabled)) return;

      // Only enabling the main trackball matters here: it forces the pan trackball off. Disabling
      // it changes nothing.
      if (!_trackball.IsEnabled) return;

      _panTrackball.IsEnabled = false;
    }

    private void OnPanTrackballPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyName != nameof(_panTrackball.IsEnabled)) return;


      // The two trackballs are mutually exclusive. While panning, snapping is off (None), and
      // leaving pan mode restores All snap types.
      _trackball.IsEnabled = !_panTrackball.IsEnabled;
      _snapper.EnabledSnapTypes = _panTrackball.IsEnabled ? SnapPointType.None : SnapPointType.All;

      if (_panTrackball.IsEnabled) {
        // Entering pan mode pushes true for each observer it disables, so the pop in the else
        // branch can turn them back on.
        DisableOtherObservers(_panTrackball, true);
      }
      else {
        //pop IsEnabled
        PopIsEnabledOnObservers(_panTrackball);
      }
    }

    private void InitSnapper() {
      _snapper = new Snapper {IsEnabled = true };

      _snapper.SceneNodeIndexGetter = GetNodeHighlightingIndex;


      // The snap Tolerance and the selector's HitTestTolerance below both use _hitTestTolerance.
      _snapper.SnapParameters.Tolerance = _hitTestTolerance;
      // The snapper's own hit-test tolerance is fixed and does not follow _hitTestTolerance.
      _snapper.SnapParameters.HitTestTolerance = 1e-4;

      // Only the wire brush of the snap node material changes, to light blue. The rest of the
      // material is kept through the clones.
      _snapper.SnapNodeMaterial = _snapper.SnapNodeMaterial.CloneWithChange(
        _snapper.SnapNodeMaterial.Wire.CloneWithChange(new ColorBrush(Colors.LightBlue)));

      _observers.Add(_snapper);
    }

    private void InitSelector() {
      _selector = new Selector(
        Helper.CreateSelectorBoxIntersectionMaterial(),
        Helper.CreateSelectorBoxOverlapMaterial()) {
        EnableBoxSelection = true,
        IsEnabled = true
      };

      _selector.HitTestTolerance = _hitTestTolerance;
      // The snapper and the selector share GetNodeHighlightingIndex for node ordering.
      _selector.SceneNodeIndexGetter = GetNodeHighlightingIndex;
      _observers.Add(_selector);
    }

    private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      if (SkipSelectedItemsChange) return;

      // This flag makes OnSelectedNodesChanged stop right after syncing back, so the scene changes
      // made below do not rebuild editor state.
      ProjectViewModel.SkipSelectedNodesChange = true;

      if (e.Action == NotifyCollectionChangedAction.Reset) {
        _sceneEditor.SceneManager.SelectedNodes.Clear();
      }
      else if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace) {

        var catalogNumbers = e.NewItems != null
          ? GetCatalogNumbers(e.NewItems.OfType<ComponentItem>())
          : null;

        var oldCatalogNumbers = e.OldItems != null
          ? GetCatalogNumbers(e.OldItems.OfType<ComponentItem>())
          : null;

        // Only top-level scene children are matched. A node's product comes from its Tag, or else
        // from its memo owner property.
        foreach (var node in _sceneEditor.SceneManager.Scene.Children) {
          var product = node.Tag as Product;
          if (product == null)
            product = node.Value<Product>(Helper.MemoOwnerProperty);

          if (product == null)
            continue;

          var element = Helper.GetCatalogNumberOrName(product);

          if (string.IsNullOrEmpty(element))
            continue;

          // A node whose catalog number is in both lists is added, not removed. For example, a
          // Replace of item "A" by another "A" leaves that node selected.
          if (catalogNumbers != null && catalogNumbers.Contains(element))
            _sceneEditor.SceneManager.SelectedNodes.Add(node);
          else if (oldCatalogNumbers != null && oldCatalogNumbers.Contains(element))
            _sceneEditor.SceneManager.SelectedNodes.Remove(node);
        }

      }

      ProjectViewModel.SkipSelectedNodesChange = false;
    }

    private void OnTranslatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyName != "IsEnabled")
        return;

      if (_translator.IsEnabled)
        OnTranslatorEnabled();
      else
        OnTranslatorDisabled();

      // The last selected node is recorded after both enabling and disabling. LastOrDefault passes
      // null when nothing is selected.
      SetLastMovedNode(Editor.SceneManager.SelectedNodes.LastOrDefault());
    }

    private void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
      // A move with the left button already released ends a drag. The transaction is closed, this
      // one-shot handler unsubscribes itself, and the translator turns off.
      if (e.LeftButton == MouseButtonState.Released) {
        DisposeActionTransaction();

        var uiElement = sender as UIElement;
        if (uiElement != null)
          uiElement.PreviewMouseMove -= OnPreviewMouseMove;
        _translator.IsEnabled = false;
      }
    }

    private void OnSceneEditorMouseEnter(object sender, EventArgs e) {
      // The hidden working plane is shown again on entry, unless the middle button is still held
      // down.
      if (!NavigationService.Current.IsMouseMiddleButtonDown() && _workingPlaneTmpVisibility.HasValue)
        _sceneEditor.WorkingPlane.IsVisible = _workingPlaneTmpVisibility.Value;
    }

    private void OnSceneEditorMouseLeave(object sender, EventArgs e) {
      CancelPenndingCameraMove();
    }

    private void CancelPenndingCameraMove() {
      // The token source is only cancelled here. It is neither disposed nor cleared.
      if (_cameraMoveCancellationTokenSource != null) {
        _cameraMoveCancellationTokenSource.Cancel();
      }
    }

    private void DisposeActionTransaction() {
      if (_actionTransaction != null) {
        _actionTransaction.Dispose();
        // Clearing the field makes a second call harmless, for example when both the mouse-up
        // handler and OnPreviewMouseMove end the same drag.
        _actionTransaction = null;
      }
    }

    private void OnSceneViewerMouseLeftButtonDown(object sender, EventArgs e) {
      if (ActiveFactory == null)
        Focus();
    }
    private void OnSceneViewerMouseMiddleButtonDown(object sender, EventArgs e) {
      // The working plane's visibility is saved and the plane is hidden for the duration of the
      // middle-button drag.
      _workingPlaneTmpVisibility = _sceneEditor.WorkingPlane.IsVisible;
      _sceneEditor.WorkingPlane.IsVisible = false;
    }
    private void OnSceneViewerMouseMiddleButtonUp(object sender, EventArgs e) {
      if (_workingPlaneTmpVisibility.HasValue) {
        _sceneEditor.WorkingPlane.IsVisible = _workingPlaneTmpVisibility.Value;
        _workingPlaneTmpVisibility = null;
      }

      // The interval is measured between two consecutive middle-button releases. Releases 300 ms
      // apart give a difference under 500 ms and trigger ZoomAll.
      var pressReleaseTime = DateTime.Now;
      var timeDifference = pressReleaseTime - _middleButtonPressTime;

      if (timeDifference < new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 500)) {
        ExecuteCommand("ZoomAll");
      }

      // The time is stored even after a ZoomAll, so a third quick release triggers another one.
      _middleButtonPressTime = pressReleaseTime;

    }


    private void OnSceneViewerMouseLeftButtonUp(object sender, EventArgs e) {
      DisposeActionTransaction();

      // When the translator is the chosen tool, it stays on and the BVH is rebuilt if it was
      // suppressed during the move. A translator started by a drag is switched off instead.
      if (_translator.IsEnabled) {
        if (ActiveFactory == _translator) {
          _sceneEditor.SceneManager.RegenerateBVHIfSuppressed();
        }
        else
          _translator.IsEnabled = false;
      }
    }

    private void OnSceneViewerPropertyChanging(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // Only unsnapped cursor moves with the left button held can start a drag-translate.
      if (e.SinglePropertyName() != "CursorPositionOnViewportWithoutSnap")
        return;

      if (!NavigationService.Current.IsMouseLeftButtonDown())
        return;


      if (_translator.IsEnabled)
        return;

      if (_sceneEditor.Factories.Any(f => f.IsEnabled))
        return;

      var sceneManager = _sceneEditor.SceneManager;
      // A drag needs both highlighted and selected nodes, and each set must pass
      // CanTransformNodes.
      if (sceneManager.HighlightedNodes.Count == 0 || sceneManager.SelectedNodes.Count == 0)
        return;

      if (sceneManager.HighlightedNodes.Count > 0 && !CanTransformNodes(sceneManager.HighlightedNodes))
        return;
      if (sceneManager.SelectedNodes.Count == 0 || !CanTransformNodes(sceneManager.SelectedNodes))
        return;

      _translator.IsEnabled = true;
      // Resetting the previous position makes the first move delta start at the current cursor
      // instead of an older point.
      _translator.UpdatePreviousPosition();


      // A transaction is opened only if none is running. It is named after the enabled factory, or
      // else after the Translator resource text and the selected nodes.
      if (!ActionStack.IsTransactionInProgress)
      {
        var nameOfAction = _sceneEditor.Observers.OfType<SceneNodeFactory<Point>>().FirstOrDefault(f => f.IsEnabled)?.Name
                           ?? Helper.GetActionName(ResourceValue<string>.GetValue(nameof(Translator)), _sceneEditor.SceneManager.SelectedNodes);
        _actionTransaction = ActionStack.BeginTransaction(nameOfAction);
      }
    }

    private void OnSelectedNodesChanged(object sender, NotifyCollectionChangedEventArgs e) {
      // The skip flag is set for the whole run, so selection changes made inside this handler
      // return early here.
      if (_textNodeViewModel == null || _sceneEditor == null ||SkipSelectedNodesChange) return;

      SkipSelectedNodesChange = true;

      var isCurrentview = ProjectViewModel?.CurrentViewViewModel == this;

      if (isCurrentview) {
        // The selection is pushed to the project view model while SkipSelectedItemsChange is set,
        // so OnSelectedItemsCollectionChanged ignores the echo.
        SkipSelectedItemsChange = true;
        ProjectViewModel.SelectedNodes = _sceneEditor.SceneManager.SelectedNodes.ToArray();
        SkipSelectedItemsChange = false;
      }

      // A change that came from OnSelectedItemsCollectionChanged stops after that sync.
      if (ProjectViewModel.SkipSelectedNodesChange) {
        SkipSelectedNodesChange = false;
        return;
      }

      if (isCurrentview || this is SchemeBlockEditorViewModel || this is FrontViewBlockEditorViewModel) {
        SetupEditorViewModels();
      }

      // Manipulation nodes are rebuilt from scratch. All are removed from every factory, then
      // added for each selected node that is not generated, skipping the node a factory is already
      // editing.
      foreach (var observer in _observers) {
        var factory = observer as SceneNodeFactory<Point>;
        factory?.RemoveAllManipulationNodes();
      }

      for (var i = 0; i < _sceneEditor.SceneManager.SelectedNodes.Count; i++) {
        var node = _sceneEditor.SceneManager.SelectedNodes[i];
        if (node.IsGenerated())
          continue;

        foreach (var observer in _observers) {
          var factory = observer as SceneNodeFactory<Point>;
          if (factory != null && factory.EditedNode != node)
            factory.AddManipulationNodes(node);
        }
      }

      // Outside box selection, newly selected nodes pull in every other node of the same product.
      if (_selector.BoxSelectionState == BoxSelectionMode.None &&
          !LorsaRa.Common.Collections.Helper.IsNullOrEmpty(e.NewItems)) {
        AddAllNodesOfReleatedProductToSelectedNodes(e.NewItems.OfType<ISceneNode<Point>>());
      }

      SkipSelectedNodesChange = false;
    }

    private void SetupEditorViewModels() {
      SetupCurveMaterialViewModel();
      SetupTextNodeViewModel();
      SetupDimensionMaterialViewModel();
    }



    /// <summary>
    /// Products are collected into a set first, then every matching scene child is added. If one of
    /// a product's three nodes is selected, all three end up selected, and AddNotContained avoids
    /// duplicates.
    /// </summary>
    private void AddAllNodesOfReleatedProductToSelectedNodes(IEnumerable<ISceneNode<Point>> sceneNodes) {
      if (_sceneEditor?.SceneManager?.Scene?.Children == null)
        return;

      //get all Products of selected nodes
      var nodeProducts = new HashSet<Product>();
      foreach (var selectedNode in sceneNodes) {
        var product = selectedNode.Tag as Product ??
                      selectedNode.Value<Product>(Helper.MemoOwnerProperty);

        if (product != null)
          nodeProducts.Add(product);
      }

      //add all nodes for the detected products to selected nodes
      foreach (var node in _sceneEditor.SceneManager.Scene.Children) {
        var product = node.Tag as Product ??
                      node.Value<Product>(Helper.MemoOwnerProperty);
        if (product != null && nodeProducts.Contains(product))
          _sceneEditor.SceneManager.SelectedNodes.AddNotContained(node);
      }
    }
  }

}
