/*
 * Backs the project view's scene editor: it feeds selected text, geometry and dimension nodes to
 * their editor view models, pans the camera when the cursor nears a viewport edge, rotates the
 * selection, imports images, opens and closes a render window, names blocks and holds off BVH
 * regeneration. Its main flow cuts busbars during drag and drop. ProcessDragData takes the entries
 * of _dragData.ComponentItems in order and asks for a length for each cuttable item. It may start
 * a distance measurement that calls it again. OnCuttingSuccessfull then records each cut in
 * _dragData.BusbarData before the collected nodes are prepared and dragged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;

using LorsaRa.Common.WPF;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Modelling.Scene.Animations.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;

using Point = LorsaRa.Math.LinearAlgebra.Geometry.D2.Point;


namespace CalreLor.Core.Project
{
  /// <summary>
  /// A base class for project views which makes sure that subclasses are editors.
  /// </summary>
  public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
  {
    #region protected methods

    private void SetupTextNodeViewModel()
    {
      // A HashSet collapses duplicate selections. When no text node is selected, the editor
      // receives null rather than an empty array.
      var selectedTextNodes = new HashSet<TextNode<Vector2>>();
      for (var i = _sceneEditor.SceneManager.SelectedNodes.Count - 1; i >= 0; i--)
      {
        if (_sceneEditor.SceneManager.SelectedNodes[i] is TextNode<Vector2> text) selectedTextNodes.Add(text);
      }
      if (selectedTextNodes.Count > 0)
      {
        _textNodeViewModel.Model = selectedTextNodes.ToArray();
      }
      else
      {
        _textNodeViewModel.Model = null;
      }
    }

    private void SetupCurveMaterialViewModel()
    {
      // Matches every selected node that implements IGeometryNode<Vector2>, text nodes included if
      // they implement it, and collapses duplicates the same way.
      var selectedGeometryNodes = new HashSet<IGeometryNode<Vector2>>();
      for (var i = _sceneEditor.SceneManager.SelectedNodes.Count - 1; i >= 0; i--)
      {
        if (_sceneEditor.SceneManager.SelectedNodes[i] is IGeometryNode<Vector2> geometryNode) selectedGeometryNodes.Add(geometryNode);
      }
      if (selectedGeometryNodes.Count > 0)
      {
        _curveMaterialViewModel.Model = selectedGeometryNodes.ToArray();
      }
      else
      {
        _curveMaterialViewModel.Model = null;
      }
    }

    private void SetupDimensionMaterialViewModel()
    {
      // Unlike the two methods above, OfType keeps selection order and does not remove duplicates.
      var selectedDimensions = _sceneEditor.SceneManager.SelectedNodes.OfType<Dimension2>().ToArray();
      if (selectedDimensions.Length > 0)
      {
        _dimensionMaterialViewModel.Model = selectedDimensions;
      }
      else
      {
        _dimensionMaterialViewModel.Model = null;
      }
    }

    /// <summary>
    /// Called when the timer elapsed.
    /// </summary>
    /// <param name="state">The state.</param>
    private void OnTimerElapsed(object state)
    {
      var window = _sceneEditor.CurrentRenderWindow;
      if (window.IsNull()) return;
      var p = _sceneEditor.CursorPositionOnViewport;
      var size = window.Host.Size;
      var aspectRatio = window.Host.AspectRatio;
      var camera = window.SceneViewer.Camera as CameraNode;
      if (camera.IsNull()) return;
      var dVector = Vector2.Zero;
      // Only the first matching edge counts, checked left, right, top, bottom, so a corner pans
      // horizontally only. The step is a fifth of the camera width. The vertical step is also
      // divided by the aspect ratio: a width of 10 and an aspect ratio of 2 give 2 horizontally
      // and 1 vertically.
      if (p.X1 < _borderSize)
      {
        dVector = new Vector2(-camera.Width / 5, 0);
      }
      else if (p.X1 + _borderSize > size.Width)
      {
        dVector = new Vector2(+camera.Width / 5, 0);
      }
      else if (p.X2 < _borderSize)
      {
        dVector = new Vector2(0, +camera.Width / (5 * aspectRatio));
      }
      else if (p.X2 + _borderSize > size.Height)
      {
        dVector = new Vector2(0, -camera.Width / (5 * aspectRatio));
      }

      // If the cursor is inside every border, dVector stays zero and an animation to the unchanged
      // transform is still added. A missing camera transformation counts as identity.
      var transformation = MatrixD2.Translation(dVector);
      transformation.Append(camera.Transformation.AsOrValue(MatrixD2.Identity));
      _animationManager.AddAnimation(new SceneNodeTransformationAnimation(camera, transformation, 250));
    }

    private void RotateSelectedNodes(double angle)
    {
      // Returns without a transaction when nothing is selected or CanTransformNodes rejects the
      // selection.
      var selectedNodes = _sceneEditor?.SceneManager?.SelectedNodes;
      if (selectedNodes.IsNullOrEmpty() || !CanTransformNodes(selectedNodes))
      {
        return;
      }

      var name = string.Empty;
      // A positive angle is labelled RotateLeft and a negative or zero angle RotateRight.
      if (angle > 0)
      {
        name = CalreLor.Core.Helper.GetActionName(ResourceValue<string>.GetValue("RotateLeft"),
          _sceneEditor.SceneManager.SelectedNodes);
      }
      else
      {
        name = CalreLor.Core.Helper.GetActionName(ResourceValue<string>.GetValue("RotateRight"),
          _sceneEditor.SceneManager.SelectedNodes);
      }
      // All node rotations run inside one named transaction.
      using (ActionStack.BeginTransaction(name))
      {
        foreach (var node in _sceneEditor.SceneManager.SelectedNodes)
        {
          var position = Vector2.Zero;
          // Each node turns about the position of its own bounding box, computed with its global
          // transformation. It falls back to the origin when no box exists.
          var bb = LorsaRa.Modelling.Scene.Nodes.Helper.GetBoundingBox(node,
            true,
            true,
            node.GlobalTransformation);
          if (bb != null)
          {
            position = bb.Position;
          }
          node.Transform(MatrixD2.Rotation(angle, position));
        }
      }
    }

    private void OnAnimationAdded(object sender, EventArgs e)
    {
      foreach (var renderWindow in _sceneEditor.RenderWindows)
      {
        // Every render window is marked for redraw, not just the current one, so the animation
        // shows wherever the scene is visible.
        renderWindow.Host.NeedsRedraw = true;
      }
    }

    private void OnAnimationDone(object sender, AnimationDoneArgs e)
    {
      if (this._sceneEditor == null) return;
      var renderTarget = this._sceneEditor.CurrentRenderWindow;
      if (renderTarget == null) return;
      // Resets the trackball to the camera after an animation has moved it, so later trackball
      // input starts from the new camera state.
      this.ResetTrackball(renderTarget.SceneViewer, renderTarget.SceneViewer.Camera);
    }

    private void OnEditorDataPointChanged(object sender, EventArgs e)
    {
      if (_snapper == null) return;
      // The sender must be an EditorData<Vector2>. Its point is mapped through the snapper's
      // local-space transformation when one is set; otherwise it is stored unchanged.
      var mouseUpPosition = (sender as EditorData<Vector2>).Point;
      if (_snapper.LocalSpaceTransformation != null)
      {
        _snapper.MouseUpCursorPositionInWorld = _snapper.LocalSpaceTransformation.TransformPoint(mouseUpPosition);
      }
      else
      {
        _snapper.MouseUpCursorPositionInWorld = mouseUpPosition;
      }
    }

    private void OnImportImage()
    {
      var result = NavigationService.Current.ShowOpenDialog(new OpenDialogData(
        ResourceValue<string>.GetValue("ImportImage")));
      // Anything other than exactly one chosen file, including a cancelled dialog, aborts the
      // import.
      if (result?.Length != 1) return;
      ImageData imageData = null;
      try
      {
        imageData = LorsaRa.Common.WPF.Helper.CreateImageData(result[0]);
      }
      catch (Exception exception)
      {
        // An unreadable image is logged and the import stops before anything changes in the scene.
        ApplicationLog.Instance.AddException(exception);
        return;
      }

      var imageMaterial = new SurfaceMaterial<Vector2>(
        new ImageSourceBrush(imageData, 1.0),
        Helper.MeshParameters2DWithTextureCoordinates);

      // The rectangle takes the image's pixel width and height, each multiplied by
      // WPFPointToMeter.
      var rectangle = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(
        new Rectangle(imageData.Width * LorsaRa.Common.Helper.WPFPointToMeter, imageData.Height * LorsaRa.Common.Helper.WPFPointToMeter),
        imageMaterial);

      using (ActionStack.BeginTransaction(ResourceValue<string>.GetValue("ImportImage")))
      {
        Editor.Scene.Children.Add(rectangle);
      }
    }

    private bool OnCanAddWindow()
    {
      // The add and remove window commands are mutually exclusive: only one can run, depending on
      // whether a render window view model exists.
      return ProjectViewModel.RenderWindowViewModel == null;
    }

    private void OnAddWindow()
    {
      ProjectViewModel.OnAddRenderWindow();
    }

    private bool OnCanRemoveWindow()
    {
      return ProjectViewModel.RenderWindowViewModel != null;
    }

    private void OnRemoveWindow()
    {
      ProjectViewModel.RenderWindowViewModel.NavigateBack();
    }

    private void SuppressBVHRegeneration()
    {
      // Only one suppression handle exists at a time. Repeated calls keep the first one until
      // DisposeBVHSuppressHelper releases it and clears the field.
      if (_bvhSuppressHelper == null)
      {
        _bvhSuppressHelper = Editor.SceneManager.SuppressBVHRegeneration();
      }
    }

    private void DisposeBVHSuppressHelper()
    {
      if (_bvhSuppressHelper != null)
      {
        _bvhSuppressHelper.Dispose();
        _bvhSuppressHelper = null;
      }

    }

    #endregion

    #region private methods

    private string GenerateBlockName(ISceneNode<Vector3> sceneNode, int blockCount)
    {
      string appendString = string.Empty;
      // Only the Model, ThreePoleScheme and Scheme views get a suffix. For example, a product
      // named ABC in the Model view with count 3 gives "ABC_v_3". With no product or an empty
      // name, the result is "Block_3".
      switch (ProjectView)
      {
        case ProjectView.Model:
          appendString = "_v";
          break;
        case ProjectView.ThreePoleScheme:
          appendString = "_m";
          break;
        case ProjectView.Scheme:
          appendString = "_s";
          break;
      }
      if (sceneNode.Tag is Product product)
      {
        var name = CalreLor.Core.Helper.GetCatalogNumberOrName(product);
        if (!string.IsNullOrEmpty(name))
        {
          return name + appendString + "_" + blockCount.ToString();
        }
      }
      return "Block_" + blockCount.ToString();
    }

    private void StopObservingTmpScene()
    {
      // Detaches the handler only while the editor's scene is tagged with the string "TempScene".
      if (Editor?.Scene != null && string.Equals(Editor.Scene.Tag as string, ("TempScene")))
      {
        Editor.Scene.PropertyChanged -= OnTmpScenePropertyChanged;
      }
    }

    private void OnProjectViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Rebuilds the editor view models only when CurrentView changes and this instance is the
      // view now shown.
      if (e.SinglePropertyName() == "CurrentView" && _projectViewModel.CurrentViewViewModel == this)
      {
        SetupEditorViewModels();
      }
    }

    private void OnCuttingSuccessfull(double length, ISceneNode<Vector2> node, out ISceneNode<Vector2> cuttedPart)
    {
      //+ 0.001 is needed because of rounding issues
      var modelSize = CalreLor.Core.Helper.GetModelSize(node.Tag as Product);
      // The model's largest dimension is the full busbar length. With a full length of 1.0, a
      // requested 0.9995 is not below 0.999, so nothing is cut and cuttedPart is null.
      var absMax = modelSize.AbsMaxComponent;
      if (length < absMax - 0.001)
      {
        cuttedPart = node.CloneOrDefault();
        cuttedPart.Tag = node.Tag;
        var p = node.Tag as Product;
        var usedLength = 0.0;
        // A used length equal to the full length starts a new count; otherwise the cut adds to it.
        // Full 2.0 and used 2.0 with a cut of 0.5 give 0.5; used 0.5 with a cut of 0.3 give 0.8.
        if (p.Value<double>(CalreLor.Core.Helper.UsedLengthProperty) == p.Value<double>(LorsaRa.Products.Helper.LengthProperty))
        {
          usedLength = length;
        }
        else
        {
          usedLength = p.Value<double>(CalreLor.Core.Helper.UsedLengthProperty) + length;
        }
        // The clone is cut along its longest axis. The flag is true when that axis has index 1.
        var remainingPart = CutNode(cuttedPart as GroupNode, length, modelSize.AbsMaxComponentIndex == 1);
        _dragData.BusbarData.Add(new BusbarData()
        {
          Busbar = p,
          OriginalNode = node,
          CuttedPart = cuttedPart,
          RemainingPart = remainingPart,
          UsedLength = usedLength
        });
      }
      else
      {
        cuttedPart = null;
      }
      // Set on every call, whether a cut happened or not.
      _dragData.StopDraggingIfButtonIsNotPressed = false;
    }

    private void ProcessDragData()
    {
      // The item is removed only at the end of an iteration. An early return leaves it at index 0
      // so that the next call to this method handles it again.
      while (_dragData.ComponentItems.Count > 0)
      {
        var componentItem = _dragData.ComponentItems[0];
        IList<ISceneNode<Vector2>> nodes = null;
        if (CalreLor.Core.Helper.AllowCuttingLength(componentItem.Item))
        {
          var unusedNodes = componentItem.GetUnusedAppearanceNodes(ProjectView, false);
          var boundingBoxes = new List<Tuple<ISceneNode<Vector2>, double>>();
          foreach (var item in unusedNodes)
          {
            var boundingBox = CalreLor.Core.Helper.GetBoundingBoxOfGeometryNodes(item, false, true);
            if (boundingBox != null)
            {
              if (!boundingBox.HalfSize.IsZero)
              {
                boundingBoxes.Add(new Tuple<ISceneNode<Vector2>, double>(item, boundingBox.Size.AbsMaxComponent));
              }
            }
          }
          // Sorted in ascending order of longest extent, so the last entry is the longest busbar
          // and First below finds the shortest one that is long enough.
          boundingBoxes.Sort((a, b) =>
          {
            return a.Item2.CompareTo(b.Item2);
          });

          double longestBusbarLength = 0.0;
          if (boundingBoxes.Count > 0)
          {
            longestBusbarLength = boundingBoxes[boundingBoxes.Count - 1].Item2;
          }
          else
          {
            return;
          }

          var measuredDistance = _dragData.MeasuredDistance;
          // With no measurement, the dialog proposes the longest busbar length. The measured value
          // is cleared so it fills in only one dialog.
          if (measuredDistance == 0.0 ||
            Double.IsNaN(measuredDistance))
            measuredDistance = longestBusbarLength;
          _dragData.MeasuredDistance = 0.0;
          var viewModel = new AddBusbarViewModel(
            CalreLor.Core.Helper.GetCatalogNumberOrName(componentItem.Item),
            longestBusbarLength,
            measuredDistance);
          var result = NavigationService.Current.NavigateTo(viewModel).GetValueOrDefault(false);
          // When the dialog is cancelled with MeasureLength chosen, a measuring tool becomes the
          // active factory. Once the tool disables itself, its line length is stored and this
          // method is called again, which reopens the dialog for the same item.
          if (result == false && viewModel.MeasureLength)
          {
            var distanceMeasurement = new DistanceMeasurement();
            distanceMeasurement.Subscribe(Editor);
            distanceMeasurement.IsEnabled = true;
            distanceMeasurement.PropertyChanged += (s, e) =>
            {
              var creator = s as DistanceMeasurement;
              if (e.PropertyName == nameof(creator.IsEnabled) && !creator.IsEnabled)
              {
                ActiveFactory = null;
                _dragData.MeasuredDistance = creator.MeasuringLine.Geometry.Length;
                creator.UnSubscribe(Editor);
                ProcessDragData();
              }
            };
            ActiveFactory = distanceMeasurement;
            viewModel.Clear();
            return;
          }
          else if (result)
          {
            var node = boundingBoxes.First(i => i.Item2 >= viewModel.Length).Item1;
            OnCuttingSuccessfull(viewModel.Length, node, out ISceneNode<Vector2> cuttedPart);
            // If no cut was made because the length was almost the full length, the whole original
            // node is dragged.
            if (cuttedPart != null)
              nodes = new ISceneNode<Vector2>[] { cuttedPart };
            else
              nodes = new ISceneNode<Vector2>[] { node };
          }
          viewModel.Clear();
        }
        else
          nodes = componentItem.GetUnusedAppearanceNodesOfFirst(this.ProjectView);
        if (nodes != null)
          _dragData.DraggedNodes.AddRange(nodes);
        _dragData.ComponentItems.RemoveAt(0);
      }

      // Order matters here: the nodes are prepared first, then the recorded cuts are applied, then
      // dragging starts.
      if (_dragData.DraggedNodes.Count > 0)
      {
        PrepareDragging(_dragData.DraggedNodes);
        ProcessBusbarData(_dragData.BusbarData);
        StartDraggingSelectedNodes(_dragData.StopDraggingIfButtonIsNotPressed);
      }
    }

    private static List<string> GetCatalogNumbers(IEnumerable<ComponentItem> componentItems)
    {
      var catalogNumbers = new List<string>();
      foreach (var componentItem in componentItems)
      {
        // Falls back to the item's current name when it has no catalog number. Items with neither
        // are skipped, and AddNotContained keeps each value once.
        var catalogNumber = componentItem.Item.Value<string>(CalreLor.Core.Helper.CatalogNumberProperty);
        if (catalogNumber == null)
        {
          catalogNumber = componentItem.Item.Name.CurrentOrDefault();
        }
        if (catalogNumber != null)
        {
          catalogNumbers.AddNotContained(catalogNumber);
        }
      }
      return catalogNumbers;
    }

    private static int GetNodeHighlightingIndex(ISceneNode<Vector2> sceneNode)
    {
      // Factory manipulation nodes get -1. A node whose parent is tagged as a cabinet product gets
      // 1, a node whose parent is tagged as another product gets 0, a point geometry gets 2 and
      // anything else gets 3. The parent's tag is checked, not the node's own tag.
      if (sceneNode.IsFactoryManipulationNode())
      {
        return -1;
      }
      var product = sceneNode.Parent?.Tag as Product;
      if (product != null)
      {
        if (CalreLor.Core.Helper.IsCabinet(product))
        {
          return 1;
        }

        return 0;
      }
      if (sceneNode is IGeometryNode<Vector2> geometryNode && geometryNode.Geometry is Point)
      {
        return 2;
      }

      return 3;
    }

    #endregion
  }
}
