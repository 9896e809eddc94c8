/*
 * Drives a wizard window that creates a new custom product or edits a copy of an existing one,
 * then stores the result in the imported product catalog. The constructor builds the working
 * product and fills three symbol arrays, one each for the one-pole scheme, the three-pole scheme
 * and the front view. It also builds the list of editable property rows and creates three 2D scene
 * hosts. A symbol can be replaced from the bundled general symbol library or from a chosen DXF
 * file, and each symbol setter leads DoOnPropertyChanged to rebuild the matching host's scene.
 * Finish turns the arrays back into product appearances, adjusts values for the product type, puts
 * the product into the catalog data source and navigates back. Clear unhooks the product event and
 * disposes and nulls the hosts, so nothing that uses them may run afterwards.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.WPF;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using Microsoft.Extensions.DependencyInjection;
using CalreLor.Core.AddGeneralSymbolWizard;
using CalreLor.Core.Project;
using CalreLor.Core.ProductCatalogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using D2 = LorsaRa.Modelling.Scene.D2;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace CalreLor.Core.CustomProductWizard
{
   public class Data : WindowViewModelBase<object>
   {
      /// <summary>
      /// Nodes currently shown in the front view. Null means no symbol is chosen, and
      /// SetAppearances then falls back to a generated rectangle.
      /// </summary>
      private ISceneNode<Vector2>[] _frontViewSymbolSymbol;
      private ISceneNode<Vector2>[] _onePoleSchemeSymbol;
      private ISceneNode<Vector2>[] _threePoleSchemeSymbol;
      private IEnumerable<IProperty> _availableProperties;
      private ProductType _productType;
      /// <summary>
      /// Set only when the constructor receives a product. It decides whether the type row is
      /// offered, the Finish button label, and whether Finish removes the original entry before
      /// storing.
      /// </summary>
      private bool _isEditingOldProduct;
      private Product _product;
      /// <summary>
      /// The instance passed in, left unmodified. Finish uses it to remove the old catalog entry
      /// before the edited clone is stored.
      /// </summary>
      private Product _originalProduct;
      /// <summary>
      /// Rows shared by every product type. UpdateAvailableProperties appends the type-specific
      /// rows to them.
      /// </summary>
      private List<IProperty> _productProperties;
      /// <summary>
      /// Sub-properties of this property address values on the Product of this view model. Their
      /// binding paths take the form "Product.X", which OnProductPropertyChanged relies on.
      /// </summary>
      public static readonly IProperty ProductIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Data>(nameof(Product), true, true, new ResourceValue<string>("Product"));
      public static readonly IProperty ProductTypeIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Data>(nameof(ProductType), true, false, new ResourceValue<string>("Type"));
      /// <summary>
      /// Carries, on each symbol node, the name of the file or appearance it came from.
      /// SetAppearances reads it from the first node of an array and uses it as the appearance
      /// name.
      /// </summary>
      public static DynamicProperty CustomProductWizardAppearanceNameProperty;

      /// <summary>
      /// Puts the type row in the general group. Registers the name property so it is neither
      /// serialized nor editable.
      /// </summary>
      static Data()
      {
         LorsaRa.Common.Metadata.Group[ProductTypeIProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
         CustomProductWizardAppearanceNameProperty = DynamicProperty.Register<string>("CustomProductWizardAppearanceName", null, true, null, true);
         CustomProductWizardAppearanceNameProperty.SerializeValue = false;
         LorsaRa.Common.Metadata.IsEnabled[CustomProductWizardAppearanceNameProperty.Metadata] = false;
      }

      /// <summary>
      /// With no product, a fresh one is created. Otherwise a clone is edited, so Cancel leaves the
      /// caller's product untouched.
      /// </summary>
      public Data(string windowTitle, Product product = null)
      {
         WindowTitle = windowTitle;

         _productType = ProductType.Miscellaneous;

         // The hosts must exist before the symbol setters below run, because setting a symbol
         // makes DoOnPropertyChanged assign the host's Scene.
         OnePoleSchemeHost = new D2.SceneViewerHost { ContentViewMode = ContentViewMode.AutoZoom };
         ThreePoleSchemeHost = new D2.SceneViewerHost { ContentViewMode = ContentViewMode.AutoZoom };
         FrontViewHost = new D2.SceneViewerHost { ContentViewMode = ContentViewMode.AutoZoom };

         if (product == null)
         {
            _product = new Product();

            // Defaults apply only to new products; the maximum is set above the minimum.
            _product.SetValue(Helper.MaxAmbientTemperatureProperty, 343.15);
            _product.SetValue(Helper.MinAmbientTemperatureProperty, 273.15);
         }
         else
         {
            _isEditingOldProduct = true;
            _product = product.Clone();
            _originalProduct = product;

            // Tags each 2D appearance node of the clone with the clone itself, not with the
            // original.
            foreach (var symbol in _product.Appearances.OfType<SceneNodeAppearance<Vector2>>())
               symbol.SceneNode.Tag = _product;

            // Assigned through the setters, so each host receives a scene straight away. The
            // arrays hold the existing appearance nodes, not copies.
            OnePoleSchemeSymbol = GetSceneNodeAppearancesAndSetFileName(_product, ProjectView.Scheme);
            ThreePoleSchemeSymbol = GetSceneNodeAppearancesAndSetFileName(_product, ProjectView.ThreePoleScheme);
            FrontViewSymbol = GetSceneNodeAppearancesAndSetFileName(_product, ProjectView.Model);
         }

         _productProperties = new List<IProperty>();
         _productProperties.Add(ProductIProperty.SubProperty(ItemWithNameDescription.NameProperty));
         // For an edited product the type is not offered as a row but derived from the product. It
         // is set to Cabinet or Ventilation, or otherwise stays Miscellaneous. The derived setter
         // runs with a Miscellaneous old value, so DoOnPropertyChanged clears no ventilation
         // values here.
         if(_isEditingOldProduct)
         {
            if(Helper.IsCabinet(product))
               ProductType = ProductType.Cabinet;
            else if(Helper.IsVentilation(product))
               ProductType = ProductType.Ventilation;
         }
         else
            _productProperties.Add(ProductTypeIProperty);

         _productProperties.Add(ProductIProperty.SubProperty(Helper.CatalogNumberProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(Helper.PositionPrefixProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(Helper.ElectricDescriptionProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(LorsaRa.Products.Helper.WidthProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(LorsaRa.Products.Helper.HeightProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(LorsaRa.Products.Helper.DepthProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(LorsaRa.Products.Helper.WeightProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(LorsaRa.Products.Helper.IPCodeProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(Helper.PoleCountProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(Helper.MinAmbientTemperatureProperty.Property));
         _productProperties.Add(ProductIProperty.SubProperty(Helper.MaxAmbientTemperatureProperty.Property));

         // Runs once more so the rows match the type, including for new products whose ProductType
         // was never set.
         UpdateAvailableProperties();

         // Lets edits to one ambient temperature refresh the other's binding. Clear removes this
         // handler.
         _product.PropertyChanged += OnProductPropertyChanged;

         OnePoleSchemeHost.AddRenderWindow(RenderWindowFactory<Vector2>.Instance.CreateRenderWindow(OnePoleSchemeHost, "SymbolViewer"));
         ThreePoleSchemeHost.AddRenderWindow(RenderWindowFactory<Vector2>.Instance.CreateRenderWindow(ThreePoleSchemeHost, "SymbolViewer"));
         FrontViewHost.AddRenderWindow(RenderWindowFactory<Vector2>.Instance.CreateRenderWindow(FrontViewHost, "SymbolViewer"));

         // No cursor node is shown in the viewers.
         OnePoleSchemeHost.CursorNode = null;
         ThreePoleSchemeHost.CursorNode = null;
         FrontViewHost.CursorNode = null;
      }

      public Product Product
      {
         get { return _product; }
      }

      public ProductType ProductType
      {
         get { return _productType; }
         set
         {
            // The SetValue arguments are the name, whether the value changed, the new value and a
            // reference to the backing field.
            SetValue(nameof(ProductType), _productType != value, value, ref _productType);
         }
      }

      public IEnumerable<IProperty> AvailableProperties
      {
         get { return _availableProperties; }
         set { SetValue(nameof(AvailableProperties), _availableProperties != value, value, ref _availableProperties); }
      }

      public ISceneNode<Vector2>[] OnePoleSchemeSymbol
      {
         get { return _onePoleSchemeSymbol; }
         set
         {
            // Equals on arrays compares references. A new array holding the same nodes still
            // counts as a change and rebuilds the scene.
            SetValue(nameof(OnePoleSchemeSymbol), !Equals(_onePoleSchemeSymbol, value), value, ref _onePoleSchemeSymbol);
         }
      }

      public ISceneNode<Vector2>[] ThreePoleSchemeSymbol
      {
         get { return _threePoleSchemeSymbol; }
         set
         {
            SetValue(nameof(ThreePoleSchemeSymbol), !Equals(_threePoleSchemeSymbol, value), value, ref _threePoleSchemeSymbol);
         }
      }

      public ISceneNode<Vector2>[] FrontViewSymbol
      {
         get { return _frontViewSymbolSymbol; }
         set
         {
            SetValue(nameof(FrontViewSymbol), !Equals(_frontViewSymbolSymbol, value), value, ref _frontViewSymbolSymbol);
         }
      }

      public D2.SceneViewerHost OnePoleSchemeHost
      {
         get; private set;
      }

      public D2.SceneViewerHost ThreePoleSchemeHost
      {
         get; private set;
      }

      public D2.SceneViewerHost FrontViewHost
      {
         get; private set;
      }

      /// <summary>
      /// Finishing only needs a non-empty current product name; every other value is optional.
      /// </summary>
      public bool CanFinish()
      {
         if(string.IsNullOrEmpty(LorsaRa.Common.Collections.Helper.CurrentOrDefault(Product.Name)))
            return false;

         return true;
      }

      public void Finish()
      {
         // Appearances are rebuilt first so the stored product carries the chosen symbols.
         SetAppearances();

         Product.Groups = new Group[] { ImportedProductsDataSource.CreateCustomProductGroup() };

         if(ProductType == ProductType.Cabinet)
         {
            // For cabinets a non-negative power loss is stored negated, and zero becomes -1. For
            // example, 250 becomes -250 and 0 becomes -1. Negative values are left as they are.
            double powerLoss = Product.Value<double>(Helper.PowerLossProperty);
            if(powerLoss >= 0)
            {
               if(powerLoss > 0)
                  powerLoss = -powerLoss;
               else
                  powerLoss = -1;
               Product.SetValue(Helper.PowerLossProperty, powerLoss);
            }
         }
         else if(ProductType == ProductType.Ventilation)
         {
            // Ventilation products get a product type looked up from the data source by a fixed
            // key.
            Product.SetValue(Helper.ProductTypeProperty, DataSource.Instance.GetProductType("31276"));
         }

         Helper.UpdateElectricDescriptionAppearance(Product);

         if(Helper.IsCabinet(Product))
            Helper.SetsComponentPlaceholders(Product);

         ImportedProductCatalog productCatalog = AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.ImportedProductCatalog;
         ImportedProductsDataSource dataSource = productCatalog.DataSource as ImportedProductsDataSource;

         // When editing, the original entry is removed before the clone is stored, so the catalog
         // keeps one entry per product.
         if(_isEditingOldProduct)
         {
            dataSource.Remove(_originalProduct);
            dataSource.Store(_product);
         }
         else
         {
            dataSource.Store(Product);
         }
         // Refreshes the catalog so the new or changed product appears before the window closes.
         productCatalog.Refresh();

         NavigateBack(true);
      }

      /// <summary>
      /// The handler is detached before the product reference is dropped. Nulling the symbols sets
      /// each host's Scene to null through DoOnPropertyChanged, so this must happen before the
      /// hosts are disposed and nulled.
      /// </summary>
      public override void Clear()
      {
         _product.PropertyChanged -= OnProductPropertyChanged;
         _product = null;
         _originalProduct = null;
         OnePoleSchemeSymbol = null;
         ThreePoleSchemeSymbol = null;
         FrontViewSymbol = null;

         OnePoleSchemeHost.Dispose();
         OnePoleSchemeHost = null;
         ThreePoleSchemeHost.Dispose();
         ThreePoleSchemeHost = null;
         FrontViewHost.Dispose();
         FrontViewHost = null;
         base.Clear();
      }

      /// <summary>
      /// Both symbol commands take a ProjectView that chooses which of the three symbols to
      /// replace. The Finish command is enabled through CanFinish, and its label reads OK when
      /// editing and Add when creating.
      /// </summary>
      protected override void InitCommands()
      {
         Commands.Add<ProjectView>(OnSelectSymbol, null, "SelectSymbol", ResourceValue<string>.GetValue("Select"));
         Commands.Add<ProjectView>(OnSelectSymbolFile, null, "SelectSymbolFile", ResourceValue<string>.GetValue("ChooseFile"));

         if (_isEditingOldProduct)
         {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);
            Commands.Add(Finish, CanFinish, "Finish", ResourceValue<string>.GetValue("OK"));
         }
         else
         {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);
            Commands.Add(Finish, CanFinish, "Finish", ResourceValue<string>.GetValue("Add"));
         }
      }

      /// <summary>
      /// Builds a front-view placeholder: a centered rectangle with an optional rotated position
      /// prefix label. Negative sizes become 0.005, while zero is kept as it is.
      /// </summary>
      public static SceneNodeAppearance<Vector2> CreateModelAppearance(double width, double height, Product product)
      {
         ValidationHelper.ValidateNonNullArgument(product, nameof(product));

         if(width < 0)
            width = 0.005;
         if(height < 0)
            height = 0.005;

         List<ISceneNode<Vector2>> sceneNodes = new List<ISceneNode<Vector2>>();
         sceneNodes.Add(LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle(width, height, OriginLocation.Center), Core.Helper.CreateSurfaceMaterial()));

         string posPrefix = product.Value<string>(Helper.PositionPrefixProperty);
         if(!string.IsNullOrEmpty(posPrefix))
         {
            var posPrefixMaterial = Core.Helper.CreateTextMaterial(11, "Arial", RelativePositions.RightTop);
            TextNode posPrefixNode = new TextNode("-" + posPrefix, posPrefixMaterial);
            // Rotates the text a quarter turn, then moves it just above the top edge. For example,
            // with height 2.0 the rectangle spans y from -1.0 to 1.0, and the label sits at y
            // 1.001.
            posPrefixNode.Transform(MatrixD2.Rotation(Math.PI / 2));
            posPrefixNode.Transform(MatrixD2.Translation(0, height / 2 + 0.001));
            sceneNodes.Add(posPrefixNode);
         }

         GroupNode sceneNode = new GroupNode(sceneNodes);
         sceneNode.Tag = product;
         // Marked as generated and tagged with the product, with the same "cadsymbol" tag used for
         // front-view appearances.
         sceneNode.SetIsGenerated(true);
         SceneNodeAppearance<Vector2> appearance = new SceneNodeAppearance<Vector2>(sceneNode, null, "cadsymbol");

         return appearance;
      }

      /// <summary>
      /// Reacts after the base handling. A type change rebuilds the rows, and a symbol change wraps
      /// the new array in a fresh root scene node for its host, or clears the scene when the array
      /// is null.
      /// </summary>
      protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
      {
         base.DoOnPropertyChanged(propertyName, newValue, oldValue);

         if(propertyName == "ProductType")
         {
            var product = Product;
            if(product != null)
            {
               // Leaving Ventilation clears the four ventilation-only values and the product type
               // property, so they are not stored with another type.
               if(ProductType.Ventilation.Equals(oldValue))
               {
                  product.ClearValue(Helper.CoolingPowerForIP54Property);
                  product.ClearValue(Helper.CoolingPowerForIP55Property);
                  product.ClearValue(Helper.AirVolumeFlowIP54Property);
                  product.ClearValue(Helper.AirVolumeFlowIP55Property);
                  product.ClearValue(Helper.ProductTypeProperty);
               }
            }
            UpdateAvailableProperties();
         }
         else if(propertyName == "OnePoleSchemeSymbol")
         {
            if(OnePoleSchemeSymbol == null)
               OnePoleSchemeHost.Scene = null;
            else
               OnePoleSchemeHost.Scene = new SceneNode<Vector2>(OnePoleSchemeSymbol);
         }
         else if(propertyName == "ThreePoleSchemeSymbol")
         {
            if(ThreePoleSchemeSymbol == null)
               ThreePoleSchemeHost.Scene = null;
            else
               ThreePoleSchemeHost.Scene = new SceneNode<Vector2>(ThreePoleSchemeSymbol);
         }
         else if(propertyName == "FrontViewSymbol")
         {
            if(FrontViewSymbol == null)
               FrontViewHost.Scene = null;
            else
               FrontViewHost.Scene = new SceneNode<Vector2>(FrontViewSymbol);
         }
      }

      private void OnCancel()
      {
         NavigateBack(false);
      }

      /// <summary>
      /// Opens the general symbol picker modally. Only a true result applies the picked node, as a
      /// one-element array. The picker data is cleared on both paths.
      /// </summary>
      private void OnSelectSymbol(ProjectView projectView)
      {
         AddGeneralSymbolWizard.Data generalSymbolData = new AddGeneralSymbolWizard.Data(LoadGeneralSymbols(), ResourceValue<string>.GetValue("Select"), false);
         if(NavigationService.Current.NavigateTo(generalSymbolData, false) == true) 
            SetSymbol(projectView, generalSymbolData.Model);

         generalSymbolData.Clear();
      }

      private void OnSelectSymbolFile(ProjectView projectView)
      {
         // Only DXF files are offered, and only the first selected file is used. A cancelled
         // dialog yields null, so nothing changes.
         OpenDialogData data = new OpenDialogData(null, ResourceValue<string>.GetValue("DxfFiles") + " (*.dxf)|*.dxf");

         string filename = NavigationService.Current.ShowOpenDialog(data)?.FirstOrDefault();
         if(!string.IsNullOrEmpty(filename))
         {
            string appearanceTag = null;
            // These tags match the ones SetAppearances uses for the same views.
            switch(projectView)
            {
               case ProjectView.Model:
                  appearanceTag = "cadsymbol";
                  break;
               case ProjectView.ThreePoleScheme:
                  appearanceTag = "multiline";
                  break;
               case ProjectView.Scheme:
                  appearanceTag = "singleline";
                  break;
            }

            ParseDxfFile(filename, _product, appearanceTag, projectView);
         }
      }

      private void SetSymbol(ProjectView projectView, ISceneNode<Vector2> sceneNode)
      {
         switch(projectView)
         {
            case ProjectView.Model:
               FrontViewSymbol = new ISceneNode<Vector2>[] { sceneNode };
               break;
            case ProjectView.ThreePoleScheme:
               ThreePoleSchemeSymbol = new ISceneNode<Vector2>[] { sceneNode };
               break;
            case ProjectView.Scheme:
               OnePoleSchemeSymbol = new ISceneNode<Vector2>[] { sceneNode };
               break;
         }
      }

      /// <summary>
      /// ToArray runs the lazy type-specific iterator once for the current type. It also produces a
      /// new array each time, so the setter's reference check always reports a change.
      /// </summary>
      private void UpdateAvailableProperties()
      {
         AvailableProperties = _productProperties.Concat(GetSpecificProperties()).ToArray();
      }

      /// <summary>
      /// Changing either ambient temperature re-evaluates the binding of the other one in the view
      /// host.
      /// </summary>
      private void OnProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         string propertyName = LorsaRa.Common.Events.Helper.SinglePropertyName(e);
         if(propertyName == "MinAmbientTemperature")
            Helper.UpdatePropertyControlBinding(LorsaRa.UI.WPF.Helper.FindViewHost(this), "Product.MaxAmbientTemperature");
         else if(propertyName == "MaxAmbientTemperature")
            Helper.UpdatePropertyControlBinding(LorsaRa.UI.WPF.Helper.FindViewHost(this), "Product.MinAmbientTemperature");
      }

      /// <summary>
      /// Cabinet adds no rows, and Ventilation adds four rows. Every other type gets a power loss
      /// row. That row has its own copy of the metadata plus a validation rule for the range 0 to
      /// positive infinity, so the shared property's metadata is not changed.
      /// </summary>
      private IEnumerable<IProperty> GetSpecificProperties()
      {
         switch(ProductType)
         {
            case ProductType.Cabinet:
               break;
            case ProductType.Ventilation:
               yield return ProductIProperty.SubProperty(Helper.CoolingPowerForIP54Property.Property);
               yield return ProductIProperty.SubProperty(Helper.CoolingPowerForIP55Property.Property);
               yield return ProductIProperty.SubProperty(Helper.AirVolumeFlowIP54Property.Property);
               yield return ProductIProperty.SubProperty(Helper.AirVolumeFlowIP55Property.Property);
               break;
            default:
               SubProperty powerLossSubProperty = ProductIProperty.SubProperty(Helper.PowerLossProperty.Property, new MetadataCollection());
               Helper.PowerLossProperty.Metadata.CopyTo(powerLossSubProperty.Metadata);
               LorsaRa.Common.WPF.Metadata.ValidationRule[powerLossSubProperty.Metadata] = new RangeValidationRule<double>(0.0, Double.PositiveInfinity);
               yield return powerLossSubProperty;
               break;
         }
      }

      private void ParseDxfFile(string dxfFileName, Product product, string appearanceTag, ProjectView projectView)
      {
         // Every node produced from the file is stamped with the full file path as its name. The
         // resulting array replaces the symbol of the chosen view.
         ISceneNode<Vector2>[] sceneNode = Helper.CreateAppearanceNodesFromDxfFile(dxfFileName, null, product, appearanceTag, Colors.White);
         foreach(var node in sceneNode)
            node.DP.SetValueFast(CustomProductWizardAppearanceNameProperty, dxfFileName);
         switch(projectView)
         {
            case ProjectView.Model:
               FrontViewSymbol = sceneNode;
               break;
            case ProjectView.ThreePoleScheme:
               ThreePoleSchemeSymbol = sceneNode;
               break;
            case ProjectView.Scheme:
               OnePoleSchemeSymbol = sceneNode;
               break;
         }
      }

      /// <summary>
      /// Removes every 2D scene node appearance, then re-adds one set per non-empty symbol array.
      /// Each set is named after the first node's stamped name and tagged for its view.
      /// </summary>
      private void SetAppearances()
      {
         Product.Appearances.Remove(a => a is SceneNodeAppearance<Vector2>);

         if(!OnePoleSchemeSymbol.IsNullOrEmpty())
            Product.Appearances.AddRangeWithoutNotifications(Helper.CreateAppearances(OnePoleSchemeSymbol, OnePoleSchemeSymbol[0].Value<string>(CustomProductWizardAppearanceNameProperty), "singleline"));

         if(!ThreePoleSchemeSymbol.IsNullOrEmpty())
            Product.Appearances.AddRangeWithoutNotifications(Helper.CreateAppearances(ThreePoleSchemeSymbol, ThreePoleSchemeSymbol[0].Value<string>(CustomProductWizardAppearanceNameProperty), "multiline"));

         if(!FrontViewSymbol.IsNullOrEmpty())
            Product.Appearances.AddRangeWithoutNotifications(Helper.CreateAppearances(FrontViewSymbol, FrontViewSymbol[0].Value<string>(CustomProductWizardAppearanceNameProperty), "cadsymbol"));
         else
         {
            double width = Product.Width();
            double height = Product.Height();
            if(width > 0 && height > 0)
               Product.Appearances.Add(CreateModelAppearance(width, height, Product));
         }
      }

      /// <summary>
      /// Reads every file in Data/GeneralSymbols/OnePoleSymbols under the application base
      /// directory. It keeps only top-level group nodes and stamps each with the bare file name.
      /// Directory.EnumerateFiles throws if the folder does not exist.
      /// </summary>
      public static GroupNode<Vector2>[] LoadGeneralSymbols()
      {
         string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "GeneralSymbols", "OnePoleSymbols");
         List<GroupNode<Vector2>> generalSymbols = new List<GroupNode<Vector2>>();
         foreach(var file in Directory.EnumerateFiles(path))
         {
            foreach(var group in Helper.ParseDxfFile(file, Colors.White).OfType<GroupNode<Vector2>>())
            {
               group.DP.SetValueFast(CustomProductWizardAppearanceNameProperty, System.IO.Path.GetFileName(file));
               generalSymbols.Add(group);
            }
         }
         return generalSymbols.ToArray();
      }

      /// <summary>
      /// Collects the nodes of the appearances whose Tag equals the file provider string for the
      /// view. It stamps each node with the appearance's current name so SetAppearances can reuse
      /// it. When nothing matches, it returns an empty array rather than null.
      /// </summary>
      private static ISceneNode<Vector2>[] GetSceneNodeAppearancesAndSetFileName(Product product, ProjectView projectView)
      {
         List<ISceneNode<Vector2>> result = new List<ISceneNode<Vector2>>();
         string fileProvider = Core.Helper.ProjectViewToFileProvider(projectView);

         for(int i = 0; i < product.Appearances.Count; i++)
         {
            var appearance = product.Appearances[i] as SceneNodeAppearance<Vector2>;
            if (appearance != null && string.Equals(fileProvider, appearance.Tag as string))
            {
               result.Add(appearance.SceneNode);
               appearance.SceneNode.DP.SetValueFast(CustomProductWizardAppearanceNameProperty, appearance.Name?.Current);
            }
         }
         return result.ToArray();
      }
   }
}
