/*
 * Edits the multi-culture memo of a Product and places that memo as a text node in the scene.
 * Setting Model loads the product's memo into MemoEditorViewModel. When the editor's Model
 * changes, it is written back to the product, and the memo text of matching nodes in the front
 * view and both scheme views is refreshed. AddMemoToScene finds the product's symbol node and
 * casts a ray straight down to find a position. Within one undo transaction it swaps any old memo
 * node for a new one from CreateMemoNode, which tags the node with its owning product so later
 * searches recognise it.
 */
using System.Collections.Generic;
using System.ComponentModel;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;

using CalreLor.Core.Project;

namespace CalreLor.Core
{
  public class ProductMemoViewModel : SimpleViewModelBase<Product>
  {
    /// <summary>
    /// Subscribing here carries editor changes back to the product through
    /// OnMemoEditorViewModelPropertyChanged.
    /// </summary>
    public ProductMemoViewModel()
    {
      MemoEditorViewModel = new MultiCultureStringViewModel();
      MemoEditorViewModel.UseInvariantInsteadOfCurrent = true;
      MemoEditorViewModel.PropertyChanged += OnMemoEditorViewModelPropertyChanged;
    }

    public MultiCultureStringViewModel MemoEditorViewModel { get; }

    public override void Clear()
    {
      base.Clear();
      MemoEditorViewModel.Clear();
    }

    public static void AddMemoToScene(ProjectViewViewModel viewModel, Product product, string memo)
    {
      ValidationHelper.ValidateNonNullArgument(viewModel, "viewModel");
      ValidationHelper.ValidateNonNullArgument(product, "product");
      ValidationHelper.ValidateNonNullArgument(memo, "memo");

      ISceneManager<Vector2> editor = viewModel.Editor.SceneManager;
      ISceneNode<Vector2> productSymbolNode = FindProductSymbolNode(editor, product);
      // Returns without changes when no symbol node tagged with the product is found or when it
      // has no bounding box.
      if (productSymbolNode == null)
      {
        return;
      }
      BoundingBox cumulatedBox = Helper.GetBoundingBoxOfGeometryNodes(productSymbolNode, false, true);
      if (cumulatedBox == null)
      {
        return;
      }
      // The bounding box's Position is the starting point of the downward ray search for the memo
      // position.
      Vector2 position = FindMemoNodePosition(editor, cumulatedBox.Position);
      using (viewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("AddToScheme")))
      {
        // Walks the symbol's siblings backwards so RemoveAt does not shift entries not yet
        // visited. Every D2 text node owned by this product is dropped, so that parent holds one
        // memo for the product once the new node is added.
        for (int i = productSymbolNode.Parent.Children.Count - 1; i >= 0; i--)
        {
          if (productSymbolNode.Parent.Children[i] is LorsaRa.Modelling.Scene.Nodes.D2.TextNode shapeTextNode)
          {
            if (shapeTextNode.DP.Value<Product>(Helper.MemoOwnerProperty) == product)
            {
              productSymbolNode.Parent.Children.RemoveAt(i);
            }
          }
        }
        productSymbolNode.Parent.Children.Add(CreateMemoNode(product, memo, position));
      }
    }



    public static LorsaRa.Modelling.Scene.Nodes.D2.TextNode CreateMemoNode(Product product, string memo, Vector2 position)
    {
      // Memo text is 10-point Arial centred on its position. FindProductMemoNode and
      // AddMemoToScene use the MemoOwnerProperty value set below to recognise the node.
      TextMaterial<Vector2> material = Core.Helper.CreateTextMaterial(10.0, "Arial", RelativePositions.Center, FontStyles.Normal,
                                                                            FontWeights.Normal, LorsaRa.Common.Alignment.Near, null);
      LorsaRa.Modelling.Scene.Nodes.D2.TextNode node = new LorsaRa.Modelling.Scene.Nodes.D2.TextNode(memo, material);
      node.Transform(MatrixD2.Translation(position));
      node.DP.SetValueFast(Helper.MemoOwnerProperty, product);
      return node;
    }

    protected override void InitCommands()
    {
      Commands.Add(this.OnAddSceneNode, null, "AddSceneNode", ResourceValue<string>.GetValue("AddToScheme"));
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      // A MultiCulture memo is handed to the editor as the same object, and an InvariantValue is
      // wrapped in a new MultiCulture built from its Current value. Any other value, including a
      // null product or memo, leaves the editor without a model.
      if (propertyName == "Model")
      {
        Product product = newValue as Product;
        IMultiCulture<string> multiCulture = (product != null) ? product.DP.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty) : null;
        if (multiCulture is MultiCulture<string>)
        {
          MemoEditorViewModel.Model = multiCulture as MultiCulture<string>;
        }
        else if (multiCulture is InvariantValue<string>)
        {
          MemoEditorViewModel.Model = new MultiCulture<string>(multiCulture?.Current);
        }
        else
        {
          MemoEditorViewModel.Model = null;
        }
      }
    }

    private void OnAddSceneNode()
    {
      ProjectViewModel projectViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.CurrentProjectViewModel as ProjectViewModel;
      Product product = Model;
      // Adds nothing when there is no current project view model, no product or an empty memo in
      // the editor.
      if ((projectViewModel == null) || (product == null) || string.IsNullOrEmpty(MemoEditorViewModel.CurrentValue))
      { return; }
      AddMemoToScene(projectViewModel.CurrentViewViewModel, product, MemoEditorViewModel.CurrentValue);
    }

    private void OnMemoEditorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a replaced editor model triggers the sync. It is stored on the product first, so the
      // memo read back below reflects it, and is then copied as text into the product's memo node
      // in each of the three views where such a node exists.
      if (e.PropertyName == "Model")
      {
        if (Model != null)
        {
          Model.DP.SetValue(LorsaRa.Products.Helper.MemoProperty, MemoEditorViewModel.Model);
        }
        ProjectViewModel projectViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.CurrentProjectViewModel as ProjectViewModel;
        Product product = Model;
        if ((projectViewModel != null) && (product != null))
        {
          string memo = product.DP.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty).CurrentOrDefault<string>();
          ISceneNode<Vector2> node = FindProductMemoNode(projectViewModel.FrontViewViewModel.Editor.SceneManager, product);
          if (node != null)
          {
            (node as LorsaRa.Modelling.Scene.Nodes.TextNode<Vector2>).Value = memo;
          }
          node = FindProductMemoNode(projectViewModel.OnePoleSchemeViewModel.Editor.SceneManager, product);
          if (node != null)
          {
            (node as LorsaRa.Modelling.Scene.Nodes.TextNode<Vector2>).Value = memo;
          }
          node = FindProductMemoNode(projectViewModel.ThreePoleSchemeViewModel.Editor.SceneManager, product);
          if (node != null)
          {
            (node as LorsaRa.Modelling.Scene.Nodes.TextNode<Vector2>).Value = memo;
          }
        }
      }
    }

    /// <summary>
    /// Casts a ray in the negative E2 direction from the given point and gathers hits on
    /// polyline-mesh nodes whose normal has a dot product of at least 0.9 with E2. It returns the
    /// hit closest to the point, raised by 0.005 in X2, or the point itself when nothing is hit.
    /// Example: a closest hit at (3, -2) gives (3, -1.995).
    /// </summary>
    private static Vector2 FindMemoNodePosition(ISceneManager<Vector2> sceneManager, Vector2 productSymbolNodeCenter)
    {
      List<ISceneNode<Vector2>> intersectedNodes = new List<ISceneNode<Vector2>>();
      Vector2 direction = Vector2.E2Negated;
      sceneManager.BoundingVolumeHierarchy.AddIntersectables(intersectedNodes, ref productSymbolNodeCenter, ref direction, LineTypes.Ray, 1e-06);

      List<PointIntersection<Vector2>> pointIntersections = new List<PointIntersection<Vector2>>();
      for (int i = 0; i < intersectedNodes.Count; i++)
      {
        if (intersectedNodes[i] is GeometryNode<PolylineMesh, Vector2> polylineMeshNode)
        {
          var intersectable = polylineMeshNode.Intersectable;
          if (intersectable != null)
          {
            intersectable.IntersectionPoints(pointIntersections, productSymbolNodeCenter, Vector2.E2Negated, LineTypes.Ray, 1e-06);
            for (int j = pointIntersections.Count - 1; j >= 0; j--)
            {
              if (pointIntersections[j].Normal.DotProduct(Vector2.E2) < 0.9)
              {
                pointIntersections.RemoveAt(j);
              }
            }
          }
        }
      }
      int index = LorsaRa.Modelling.Scene.Nodes.Helper.IndexOfClosestPoint(pointIntersections, productSymbolNodeCenter, 0.0);
      if (index < 0)
      {
        return productSymbolNodeCenter;
      }
      Vector2 returnValue = pointIntersections[index].Point;
      returnValue.X2 += 0.005;
      return returnValue;
    }

    /// <summary>
    /// Searches the selected nodes first, then only the direct children of the scene, matching by
    /// Tag == product; deeper descendants are not found.
    /// </summary>
    private static ISceneNode<Vector2> FindProductSymbolNode(ISceneManager<Vector2> sceneManager, Product product)
    {
      for (int i = 0; i < sceneManager.SelectedNodes.Count; i++)
      {
        ISceneNode<Vector2> node = sceneManager.SelectedNodes[i];
        if (node.Tag == product)
        {
          return node;
        }
      }
      if (sceneManager.Scene == null)
      {
        return null;
      }
      for (int i = 0; i < sceneManager.Scene.Children.Count; i++)
      {
        ISceneNode<Vector2> node = sceneManager.Scene.Children[i];
        if (node.Tag == product)
        {
          return node;
        }
      }
      return null;
    }

    /// <summary>
    /// Uses the same search order as FindProductSymbolNode, but a node matches only when it is a D2
    /// text node whose MemoOwnerProperty value is the product; the first match wins.
    /// </summary>
    private static LorsaRa.Modelling.Scene.Nodes.D2.TextNode FindProductMemoNode(ISceneManager<Vector2> sceneManager, Product product)
    {
      for (int i = 0; i < sceneManager.SelectedNodes.Count; i++)
      {
        ISceneNode<Vector2> node = sceneManager.SelectedNodes[i];
        if ((node.DP.GetValue(Helper.MemoOwnerProperty, true) == product) &&
            (node is LorsaRa.Modelling.Scene.Nodes.D2.TextNode))
        {
          return node as LorsaRa.Modelling.Scene.Nodes.D2.TextNode;
        }
      }
      if (sceneManager.Scene == null)
      {
        return null;
      }
      for (int i = 0; i < sceneManager.Scene.Children.Count; i++)
      {
        ISceneNode<Vector2> node = sceneManager.Scene.Children[i];
        if ((node.DP.GetValue(Helper.MemoOwnerProperty, true) == product) &&
            (node is LorsaRa.Modelling.Scene.Nodes.D2.TextNode))
        {
          return node as LorsaRa.Modelling.Scene.Nodes.D2.TextNode;
        }
      }
      return null;
    }
  }
}
