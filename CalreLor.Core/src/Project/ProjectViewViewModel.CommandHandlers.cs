/*
 * Command handlers for a 2D project scene editor. They remove the selected nodes inside one undo
 * transaction and tidy up the products behind them, and they start an interactive move whose
 * transaction stays open until the translator turns itself off. They also export the scene to DXF,
 * open a block editor for matching group nodes, rotate by quarter turns, show product details with
 * a duplicate-position check, and switch the active drawing factory. All handlers read the
 * editor's SelectedNodes. Removal and translation record their changes on the model's ActionStack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Documents;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.IO;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using CalreLor.Core.AutomaticNumbering;
using CalreLor.Core.ShowPropertiesWizard;
namespace CalreLor.Core.Project
{
  public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
  {
    /// <summary>
    /// Asks for confirmation, then removes every selected node. Before removal it reloads the
    /// symbols of the products being removed, and afterwards it clears the position of any product
    /// left with no attached scene appearance.
    /// </summary>
    private void OnRemove()
    {
      Project project = this.Model;
      // Only an explicit No answer cancels; any other dialog result goes ahead with the removal.
      if (TypeHelper.IsNull<Project>(project) || LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("RemoveItemQuestion"), ApplicationInfo.Instance.Name, LorsaRa.Common.MVVM.BradazaMessageBoxButton.YesNo, LorsaRa.Common.MVVM.BradazaMessageBoxImage.Question, LorsaRa.Common.MVVM.BradazaMessageBoxResult.None) == LorsaRa.Common.MVVM.BradazaMessageBoxResult.No)
        return;
      ISceneNode<Vector2> scene = this._sceneEditor.Scene;
      // Copies the selection into an array, so every loop below works on the same fixed set of
      // nodes even though the selection is cleared at the end.
      ISceneNode<Vector2>[] nodesToRemove = this._sceneEditor.SceneManager.SelectedNodes.ToArray<ISceneNode<Vector2>>();
      SwitchgearItem modifierItem = this.Model.EnclosureItems.Current;
      HashSet<Product> reloadedProducts = new HashSet<Product>();
      HashSet<Product> removedProducts = new HashSet<Product>();
      // Groups every change below into one undoable action, named after the removed nodes.
      using (this.ActionStack.BeginTransaction(Helper.GetActionName(ResourceValue<string>.GetValue("Remove"), nodesToRemove)))
      {
        foreach (ISceneNode<Vector2> node in nodesToRemove)
        {
          LorsaRa.Products.Product tag = node.Tag as LorsaRa.Products.Product;
          if (!(tag == null))
          {
            removedProducts.Add(tag);
            // Cabinets are not reloaded here; in the front view they are taken out of the
            // enclosure item further down.
            if (!Helper.IsCabinet(tag))
            {
              if (Helper.AllowCuttingLength(tag))
              {
                if (!reloadedProducts.Contains(tag))
                {
                  // Collapses the product's "cadsymbol" appearances only when every other attached
                  // symbol node is also being removed. Example: symbols A, B and C with all three
                  // selected, so the first is reloaded and the other two are dropped. If only A
                  // and B are selected while C stays, nothing happens. The reloadedProducts set
                  // stops a second selected node of the same product from repeating this.
                  if (tag.Appearances.OfType<SceneNodeAppearance<Vector2>>().Where(a => "cadsymbol".Equals(a.Tag)).Select(a => a.SceneNode).Where(n => n.Parent != null && n != node).All(n => nodesToRemove.Contains(n, (EqualityComparison<ISceneNode<Vector2>>) null)))
                  {
                    bool symbolKept = false;
                    for (int index = 0; index < tag.Appearances.Count; ++index)
                    {
                      IAppearance appearance = tag.Appearances[index];
                      if ("cadsymbol".Equals(appearance.Tag))
                      {
                        if (symbolKept)
                        {
                          // Decrements the index after RemoveAt so the element that shifts into
                          // this slot is not skipped.
                          tag.Appearances.RemoveAt(index);
                          --index;
                        }
                        else
                        {
                          symbolKept = true;
                          Helper.ReloadAppearanceNodeContent(tag, (appearance as SceneNodeAppearance<Vector2>).SceneNode, this.DefaultColor);
                        }
                      }
                    }
                    reloadedProducts.Add(tag);
                  }
                }
              }
              else
                Helper.ReloadAppearanceNodeContent(tag, node, this.DefaultColor);
            }
          }
        }
        // Nodes are detached only after all reloading is done, because the symbol check above
        // reads the parents of sibling nodes.
        foreach (ISceneNode<Vector2> node in nodesToRemove)
          this.DoRemoveNode(node);
        // Only the front view removes a cabinet from the current enclosure item, and only the
        // first cabinet found, because of the break.
        if (modifierItem != null && this is FrontViewViewModel)
        {
          foreach (ISceneNode<Vector2> sceneNode in nodesToRemove)
          {
            LorsaRa.Products.Product tag = sceneNode.Tag as LorsaRa.Products.Product;
            if (tag != null && Helper.IsCabinet(tag))
            {
              project.RemoveCabinet(tag, modifierItem);
              break;
            }
          }
        }
        // A product counts as detached when none of its scene-node appearances still has a parent;
        // appearances of other types are ignored. A detached product loses its position value.
        foreach (LorsaRa.Products.Product product in removedProducts)
        {
          bool isDetached = true;
          for (int index = 0; index < product.Appearances.Count; ++index)
          {
            SceneNodeAppearance<Vector2> sceneNodeAppearance = product.Appearances[index] as SceneNodeAppearance<Vector2>;
            if (!TypeHelper.IsNull<SceneNodeAppearance<Vector2>>(sceneNodeAppearance) && sceneNodeAppearance.SceneNode.Parent != null)
            {
              isDetached = false;
              break;
            }
          }
          if (isDetached)
            product.ClearValue(Helper.PositionProperty);
        }
      }
      // These run after the transaction has been disposed.
      this._sceneEditor.SceneManager.SelectedNodes.Clear();
      modifierItem?.RecomputeComponentPositions();
    }

    /// <summary>
    /// Detaches the node, then removes every top-level scene child whose memo owner is the node's
    /// product. The loop runs backwards so that removing a child does not shift indices that are
    /// still to be visited.
    /// </summary>
    protected virtual void DoRemoveNode(ISceneNode<Vector2> node)
    {
      node.RemoveFromParent<Vector2>();
      LorsaRa.Products.Product product = node.Tag as LorsaRa.Products.Product;
      if (product == null)
        return;
      for (int index = this.Editor.Scene.Children.Count - 1; index >= 0; --index)
      {
        ISceneNode<Vector2> child = this.Editor.Scene.Children[index];
        if (child.Value<LorsaRa.Products.Product>(Helper.MemoOwnerProperty) == product)
          child.RemoveFromParent<Vector2>();
      }
    }

    private bool OnCanTranslate()
    {
      // Translation can start only when there is a selection and the translator is not already
      // running.
      return this.Model != null && this.Editor != null && this._translator != null && this.Editor.SceneManager.SelectedNodes.Count > 0 && !this._translator.IsEnabled;
    }

    /// <summary>
    /// Starts an interactive move of the selection. It first clears the manipulation nodes of the
    /// node factories and hands the selected nodes to the translator. IsEnabled is set before the
    /// handler is subscribed, so turning the translator on never reaches the handler. The
    /// transaction opened at the end stays open until the handler sees the translator turn off.
    /// </summary>
    private void OnTranslate()
    {
      if (this.Model == null)
        return;
      foreach (ObserverBase<Vector2> observer in this._observers)
      {
        if (observer is SceneNodeFactory<Vector2>)
          (observer as SceneNodeFactory<Vector2>).RemoveAllManipulationNodes();
      }
      this._translator.TranslatedNodes = this.Editor.SceneManager.SelectedNodes.ToArray<ISceneNode<Vector2>>();
      this._translator.IsEnabled = true;
      this._translator.PropertyChanged += this.OnTranslateTranslatorPropertyChanged;
      this._snapper.Settings.IgnoredNodes.Clear();
      this.ActiveFactory = this._translator;
      string actionName = Helper.GetActionName(ResourceValue<string>.GetValue("Translator"), this._sceneEditor.SceneManager.SelectedNodes);
      this.Model.ActionStack.BeginTransaction(actionName);
    }

    /// <summary>
    /// Runs only when IsEnabled changes to false. It unsubscribes itself so that each OnTranslate
    /// call is paired with exactly one EndTransaction.
    /// </summary>
    private void OnTranslateTranslatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (!(e.SinglePropertyName() == "IsEnabled") || this._translator.IsEnabled)
        return;
      this._translator.PropertyChanged -= this.OnTranslateTranslatorPropertyChanged;
      this.Model.ActionStack.EndTransaction();
    }

    private bool OnCanDxfExport()
    {
      // Export needs a scene with at least one child.
      return this._sceneEditor != null && !TypeHelper.IsNull<ISceneNode<Vector2>>(this._sceneEditor.Scene) && this._sceneEditor.Scene.Children.Count > 0;
    }

    /// <summary>
    /// Writes the scene's top-level children to a DXF file chosen in a save dialog. A cancelled
    /// dialog or an empty path does nothing.
    /// </summary>
    private void OnDxfExport()
    {
      ISceneNode<Vector2> scene = this._sceneEditor.Scene;
      if (TypeHelper.IsNull<ISceneNode<Vector2>>(scene))
        return;
      INavigationService current = NavigationService.Current;
      // Suggests the file name of the project currently selected in the projects view model.
      string currentFileName = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.GetFileName(AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Model.Current);
      SaveDialogData saveDialogData = new SaveDialogData(ResourceValue<string>.GetValue("DxfExport"), ResourceValue<string>.GetValue("DxfFiles") + " (*.dxf)|*.dxf", currentFileName, null);
      SaveDialogResult saveDialogResult = current.ShowSaveDialog(saveDialogData);
      if (saveDialogResult == null || string.IsNullOrEmpty(saveDialogResult.Path))
        return;
      // Any existing file is deleted first. If it cannot be deleted, an error message is shown and
      // the export stops before anything is written.
      if (System.IO.File.Exists(saveDialogResult.Path))
      {
        try
        {
          System.IO.File.Delete(saveDialogResult.Path);
        }
        catch
        {
          LorsaRa.Common.MVVM.Helper.ShowMessageBox(current, string.Format(ResourceValue<string>.GetValue("CantWriteToFile"), saveDialogResult.Path), ApplicationInfo.Instance.Name, LorsaRa.Common.MVVM.BradazaMessageBoxButton.Ok, LorsaRa.Common.MVVM.BradazaMessageBoxImage.Error, LorsaRa.Common.MVVM.BradazaMessageBoxResult.None);
          return;
        }
      }
      // The wait cursor is shown until the using block ends, including when Dxf.Write throws.
      using (MouseCursor mouseCursor = new MouseCursor(System.Windows.Input.Cursors.Wait))
      {
        // The DXF writer takes 3D nodes, so each 2D child is converted first.
        ISceneNode<Vector3>[] nodes = scene.Children.Select(n => Helper.ConvertTo3D(n)).ToArray();
        Quality<double> thickness = LorsaRa.Common.Qualities.Helper.Multiply(SI.Base.Meter, SI.Prefixes.Milli, (IContainment<double>) null, (IContextWithShortcut<Guid>) null, 0.0);
        // Block names come from GenerateBlockName, and White is passed as the colour argument.
        Dxf.Write(new Dxf.ExportData(saveDialogResult.Path, nodes, Helper.DxfExportViewMode, thickness, false, Dxf.ThicknessExportBehavior.PolylinePolylines, LorsaRa.Common.Colors.Colors.White, new Func<ISceneNode<Vector3>, int, string>(this.GenerateBlockName)));
      }
    }

    /// <summary>
    /// True only when the selection holds at least one GroupNode and all group names match; other
    /// node types are ignored. A name is the catalog number or name of the group's product, or null
    /// for an untagged group. The result depends on order. An untagged group followed by a group
    /// "X" passes, because the null first name is replaced. Group "X" followed by an untagged group
    /// fails, because null differs from "X".
    /// </summary>
    private bool CanEditBlock()
    {
      if (this.Editor == null || this.Editor.SceneManager.SelectedNodes.Count == 0)
        return false;
      string firstName = null;
      bool groupFound = false;
      foreach (ISceneNode<Vector2> selectedNode in this.Editor.SceneManager.SelectedNodes)
      {
        if (selectedNode is GroupNode)
        {
          LorsaRa.Products.Product product = selectedNode.Tag as LorsaRa.Products.Product;
          string name = product == null ? null : Helper.GetCatalogNumberOrName(product);
          if (firstName == null)
            firstName = name;
          else if (name != firstName)
            return false;
          groupFound = true;
        }
      }
      return groupFound;
    }

    /// <summary>
    /// Opens the block editor for the selected groups. SetFromSettings is called only after the
    /// model and the edited nodes have been assigned.
    /// </summary>
    protected virtual void OnEditBlock()
    {
      GroupNode[] groupNodes = this.Editor.SceneManager.SelectedNodes.OfType<GroupNode>().ToArray<GroupNode>();
      if (groupNodes.IsNullOrEmpty<GroupNode>())
        return;
      SchemeBlockEditorViewModel model = new SchemeBlockEditorViewModel(this.ProjectViewModel);
      model.Model = this.Model;
      model.EditedNodes = groupNodes;
      model.SetFromSettings();
      NavigationService.Current.NavigateTo(model, true);
    }

    private bool OnCanRotate()
    {
      INotifyChangeList<ISceneNode<Vector2>> selectedNodes = this._sceneEditor?.SceneManager?.SelectedNodes;
      // A null editor or scene manager gives a null selection, which disables rotation just as an
      // empty one does.
      return !selectedNodes.IsNullOrEmpty<ISceneNode<Vector2>>() && this.CanTransformNodes(selectedNodes);
    }

    private void OnRotateRight()
    {
      // Rotates by a quarter turn (PIHalf), negative for right and positive for left.
      this.RotateSelectedNodes(-LorsaRa.Math.AngleHelper.PIHalf);
    }

    private void OnRotateLeft()
    {
      this.RotateSelectedNodes(LorsaRa.Math.AngleHelper.PIHalf);
    }

    /// <summary>
    /// The parameter may be a product or a list of scene nodes. From a list, the first node tagged
    /// with a product is used.
    /// </summary>
    private bool OnCanShowDetails(object parameter)
    {
      object obj = parameter;
      IList<ISceneNode<Vector2>> nodes = obj as IList<ISceneNode<Vector2>>;
      if (nodes != null)
      {
        ISceneNode<Vector2> sceneNode = nodes.FirstOrDefault(n => n.Tag is LorsaRa.Products.Product);
        if (!TypeHelper.IsNull<ISceneNode<Vector2>>(sceneNode))
          obj = sceneNode.Tag as LorsaRa.Products.Product;
      }
      return obj is LorsaRa.Products.Product;
    }

    private void OnShowDetails(object parameter)
    {
      object obj = parameter;
      IList<ISceneNode<Vector2>> nodes = obj as IList<ISceneNode<Vector2>>;
      if (nodes != null)
      {
        ISceneNode<Vector2> sceneNode = nodes.FirstOrDefault(n => n.Tag is LorsaRa.Products.Product);
        if (!TypeHelper.IsNull<ISceneNode<Vector2>>(sceneNode))
          obj = sceneNode.Tag as LorsaRa.Products.Product;
      }
      if (!(obj is LorsaRa.Products.Product))
        return;
      // After navigating to the product's details, the position check below runs for that product
      // only.
      NavigationService.Current.NavigateTo(new Data(obj, false), true);
      if (obj is LorsaRa.Products.Product product)
      {
        List<ISceneNode<Vector2>> appearanceNodes = new List<ISceneNode<Vector2>>();
        Helper.AddSceneNodeAppearances(product, this.ProjectView, appearanceNodes);
        List<Tuple<LorsaRa.Products.Product, string, string>> changedPositions = new List<Tuple<LorsaRa.Products.Product, string, string>>(1);
        // Pairs the product with its position prefix and its current position, in the form the
        // duplicate check expects.
        changedPositions.Add(new Tuple<LorsaRa.Products.Product, string, string>(product, product.Value<string>(Helper.PositionPrefixProperty), Helper.Position(product).Current));
        HashSet<string> stringSet = AutomaticNumbering.ViewModel.CheckForPositionDuplicates(this.Editor.Scene, appearanceNodes, changedPositions);
        // Nothing is shown when no duplicates are found. Otherwise the duplicate positions are
        // listed, separated by commas, in a warning.
        if (stringSet.Count <= 0)
          return;
        string msg = ResourceValue<string>.GetValue("DuplicitPositions") + ":\n" + stringSet.ToText(i => i, ", ");
        LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, msg, ApplicationInfo.Instance.Name, LorsaRa.Common.MVVM.BradazaMessageBoxButton.Ok, LorsaRa.Common.MVVM.BradazaMessageBoxImage.Exclamation, LorsaRa.Common.MVVM.BradazaMessageBoxResult.None);
      }
    }

    /// <summary>
    /// The drawing commands only switch the active creation factory through EnableFactory.
    /// </summary>
    private void OnAddLine()
    {
      this.EnableFactory<LineNodeFactory>();
    }

    private void OnAddPolyline()
    {
      this.EnableFactory<PolylineNodeFactory>();
    }

    private void OnAddDimension2()
    {
      this.EnableFactory<Dimension2Factory>();
    }

    private void OnAddRectangle()
    {
      this.EnableFactory<RectangleNodeFactory>();
    }
  }
}
