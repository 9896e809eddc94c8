/*
 * Wraps a project and coordinates three editor view models (front view, one-pole scheme and
 * three-pole scheme), which the constructor creates and CurrentView chooses between. InitCommands
 * registers named commands for the UI. Their handlers mostly open a dialog through
 * NavigationService, change the project inside an ActionStack transaction, and then recalculate
 * the enclosure data and recompute component positions of the current enclosure. Switching
 * CurrentView to a scheme can draft scheme symbols from the front view. SelectedNodes is mirrored
 * into the current enclosure's SelectedItems, and SkipSelectedNodesChange stops that sync from
 * echoing back. Drag-and-drop runs through CreateDragDropData, OnDragEnter and OnDragDrop, and
 * OnModelChanged moves the undo/redo hooks whenever the project is replaced.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.MVVM;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common.MVVM;
using CalreLor.Core.Documents;
using System.Windows.Input;
using System.Windows;

using DragEventArgs = System.Windows.DragEventArgs;
using DependencyObject = System.Windows.DependencyObject;
using FrameworkElement = System.Windows.FrameworkElement;
using CalreLor.Core.ServerServices;
using CalreLor.Core.TemperatureCalculations;
using CalreLor.Core.SchemeDrafting;
using CalreLor.Core.ProductsUpdateWizard;

namespace CalreLor.Core.Project;

/// <summary>
/// Contains data of a Talratix project. 
/// Including catalog numbers, quantities, components' positions in the model, notes, company information, etc.
/// </summary>
public class ProjectViewModel : SimpleViewModelBase<Project>, IDragDropTarget
{
	#region private fields
	/// <summary>
	/// Chooses which editor CurrentViewViewModel returns. Until it is set, it holds the enum's
	/// first member, Model, so the front-view editor is current.
	/// </summary>
	private ProjectView _currentView;
	private ISceneNode<Vector2>[] _selectedNodes;
	/// <summary>
	/// Holds the enclosure only while an add-to-cart request is awaited. OnCanAddToCart returns
	/// false during that time, so a second request cannot start before the first finishes.
	/// </summary>
	private SwitchgearItem _shopBasketSwitchgearItem;
	/// <summary>
	/// The three editor fields are created together in the constructor and set to null together in
	/// Clear. After Clear, CurrentViewViewModel and the editor properties return null.
	/// </summary>
	private ThreePoleSchemeViewModel _threePoleSchemeViewModel;
	private SchemeViewModel _onePoleSchemeViewModel;
	private FrontViewViewModel _frontViewViewModel;
	/// <summary>
	/// Set while a separate render window is shown. OnAddRenderWindow does nothing while it is set,
	/// and OnNavigated resets it when that window is navigated away.
	/// </summary>
	private RenderWindowViewModel _renderWindowViewModel;
	/// <summary>
	/// Used only by OnAddToCart. The constructor stores it without a null check.
	/// </summary>
	private IWebshopService _webshopService;

	#endregion
	
	/// <summary>
	/// The editors receive this view model so they can reach the project and each other. Settings
	/// are applied only after all three editors exist. The undo/redo hooks are attached last.
	/// </summary>
	public ProjectViewModel(Core.Project.Project project, IWebshopService webshopService)
		: base(project)
	{
		ValidationHelper.ValidateNonNullArgument(project, "project");

		_webshopService = webshopService;

		_onePoleSchemeViewModel = new SchemeViewModel(this);
		_threePoleSchemeViewModel = new ThreePoleSchemeViewModel(this);
		_frontViewViewModel = new FrontViewViewModel(this);
		_onePoleSchemeViewModel.SetFromSettings();
		_threePoleSchemeViewModel.SetFromSettings();
		_frontViewViewModel.SetFromSettings();

		// Subscribing to undo/redo completion keeps scheme node links and enclosure calculations
		// current after the action stack replays changes.
		RegisterActionStackChanges(project, true);
	}

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    #region IDragDropTarget Members

    public RelayCommand<DragDropEventArgs> DragEnterCommand => Commands.FirstOrDefault("DragEnter") as RelayCommand<DragDropEventArgs>;

    public RelayCommand<DragDropEventArgs> DragLeaveCommand => Commands.FirstOrDefault("DragLeave") as RelayCommand<DragDropEventArgs>;

    /// <summary>
    /// The command which gets executed after the drop of an drag and drop operation
    /// </summary>
    public RelayCommand<DragDropData> DragDropCommand => Commands.FirstOrDefault("DragDrop") as RelayCommand<DragDropData>;

    public RelayCommand<DragDropEventArgs> DragOverCommand => Commands.FirstOrDefault("DragOver") as RelayCommand<DragDropEventArgs>;

    #endregion
		
    /// <summary>
    /// Turns a WPF DragEventArgs into DragDropData, pairing the dragged payload with the model
    /// under the cursor. Payload types are tested in order: Product, then ComponentItem, then
    /// SwitchgearItem, and the first one present decides the branch. The method returns null when
    /// the source is not a DependencyObject or when no suitable ancestor is found. The caller must
    /// pass a DragEventArgs; any other type leaves args null and fails on the next line.
    /// </summary>
    public DragDropData CreateDragDropData(EventArgs e)
		{
            var args = e as DragEventArgs;
		    var source = args.Source as DependencyObject;
		    if (source == null)
		    {
                return null;
            }
		    
			if (args.Data.GetDataPresent(typeof(Product)))
			{
				var tmp = args.Data.Convert();
				// Walks up from the element under the cursor to the first FrameworkElement bound
				// to an enclosure. A Product dropped there is meant for that enclosure. Setting
				// Handled stops outer elements from processing the same drop again.
				var frameworkElement = source.FindParent(p => p is FrameworkElement && (p as FrameworkElement).DataContext is SwitchgearItem) as FrameworkElement;
				if (frameworkElement != null)
				{
					args.Handled = true;
					var model = frameworkElement.DataContext as SwitchgearItem;
					return new DragDropData(tmp, model, -1);
				}
			}
			else if (args.Data.GetDataPresent(typeof(ComponentItem)))
			{
				var tmp = args.Data.Convert();

				// A dragged ComponentItem needs a tree view row under the cursor. That row's bound
				// component becomes the reorder target in OnDragDrop.
				var treeViewItem = source.FindParent(p => p is System.Windows.Controls.TreeViewItem) as System.Windows.Controls.TreeViewItem;
				if (treeViewItem != null)
				{
					var dataContext = treeViewItem.DataContext as ComponentItem;
					// A row bound to something other than a ComponentItem gives no drop data, so
					// nothing happens on drop.
					if (!TypeHelper.IsNull(dataContext))
					{
						args.Handled = true;
						return new DragDropData(tmp, dataContext, -1);
					}
				}
			}
			else if (args.Data.GetDataPresent(typeof(SwitchgearItem)))
			{
				var tmp = args.Data.Convert();
                
                // A dragged enclosure is also matched against an enclosure element. OnDragDrop
                // later uses the pair to merge cabinets.
                var frameworkElement = source.FindParent(p => p is FrameworkElement && (p as FrameworkElement).DataContext is SwitchgearItem) as FrameworkElement;
                if (frameworkElement != null)
                {
                    args.Handled = true;
                    var model = frameworkElement.DataContext as SwitchgearItem;
                    return new DragDropData(tmp, model, -1);
                }
            }
			return null;
		}

    /// <summary>
    /// The current project view.
    /// </summary>
    public ProjectView CurrentView
    {
        get
        {
            return _currentView;
        }
        set
        {
            // The second argument tells SetValue whether the value differs. The CurrentView branch
            // of DoOnPropertyChanged reacts to this property's name.
            SetValue(nameof(CurrentView), _currentView != value, value, ref _currentView);
        }
    }

    /// <summary>
    /// The nodes which are only selected in view of <see cref="CurrentView"/>.
    /// </summary>
    public ISceneNode<Vector2>[] SelectedNodes
    {
        get
        {
            return _selectedNodes;
        }
        set
        {
            // Arrays are compared by reference, so assigning a new array with the same nodes still
            // counts as a change.
            SetValue(nameof(SelectedNodes), _selectedNodes != value, value, ref _selectedNodes);
        }
    }

    public FrontViewViewModel FrontViewViewModel => _frontViewViewModel;

    public SchemeViewModel OnePoleSchemeViewModel => _onePoleSchemeViewModel;

    public ThreePoleSchemeViewModel ThreePoleSchemeViewModel => _threePoleSchemeViewModel;

    /// <summary>
    /// The view model of the current view type (<see cref="CurrentView"/>).
    /// </summary>
    public ProjectViewViewModel CurrentViewViewModel
    {
        get
        {
            // An enum value outside the three handled cases throws NotSupportedException. After
            // Clear, each case returns null because the editor fields have been reset.
            switch (CurrentView)
            {
                case ProjectView.Model:
                    return FrontViewViewModel;
                case ProjectView.ThreePoleScheme:
                    return ThreePoleSchemeViewModel;
                case ProjectView.Scheme:
                    return OnePoleSchemeViewModel;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// True while this class writes SelectedNodes or enclosure selection itself. The SelectedNodes
    /// branch of DoOnPropertyChanged then does not copy the selection back into the enclosure.
    /// </summary>
    internal bool SkipSelectedNodesChange { get; set; }

    public RenderWindowViewModel RenderWindowViewModel
    {
        get
        {
            return _renderWindowViewModel;
        }
        set
        {
            SetValue(nameof(RenderWindowViewModel), _renderWindowViewModel != value, value, ref _renderWindowViewModel);
        }
    }

    /// <summary>
    /// Gets the current displayed model.
    /// </summary>
    public ISceneNode<Vector2> GetCurrentViewScene()
    {
        // Returns null when there is no project or no current enclosure. Otherwise the enclosure
        // supplies the scene for CurrentView.
        var productModel = Model?.EnclosureItems.Current;
        if (TypeHelper.IsNull(productModel))
        {
            return null;
        }
        return productModel.GetScene(CurrentView);
    }
    /// <summary>
    /// Maps an editor instance to the matching scene of the current enclosure: front view to Model,
    /// then ThreePoleScheme, then Scheme. The type checks run in this order. An editor matching
    /// none of them, a missing project or a missing enclosure gives null.
    /// </summary>
    public ISceneNode<Vector2> GetScene(ProjectViewViewModel viewViewModel)
    {
        var project = Model;
        if (TypeHelper.IsNull(project))
        {
            return null;
        }
        var model = project.EnclosureItems.Current;
        if (TypeHelper.IsNull(model))
        {
            return null;
        }

        if (viewViewModel is FrontViewViewModel)
        {
            return model.Model;
        }
        else if (viewViewModel is ThreePoleSchemeViewModel)
        {
            return model.ThreePoleScheme;
        }
        else if (viewViewModel is SchemeViewModel)
        {
            return model.Scheme;
        }
        return null;
    }

    /// <summary>
    /// Deploys the given node automatically in the current view.
    /// </summary>
    public bool AutoDeployNode(ISceneNode<Vector2> node)
    {
        // A null node cannot be placed, so false is returned before the editor is asked.
        if (node == null)
        {
            return false;
        }
        // The node's Tag is passed as a Product. A tag of any other type arrives as null and is
        // judged by CanDragSymbol.
        if (!ProjectViewViewModel.CanDragSymbol(node.Tag as Product, CurrentView))
        {
            return false;
        }
        bool fromScratch;
        // The editor reports through fromScratch whether it placed the node from scratch. Only in
        // that case does the view zoom to the node's bounding box.
        var result = CurrentViewViewModel.AutoDeployNode(node, out fromScratch);
        if (fromScratch)
        {
            CurrentViewViewModel.Zoom(node.BoundingBox);
        }
        return result;
    }

    /// <summary>
    /// Tears down in dependency order. The render window navigates back before it is dropped. The
    /// editors are cleared and nulled before Model is set to null, so OnModelChanged finds no
    /// editors to reassign. Finally the base class is cleared.
    /// </summary>
    public override void Clear()
    {
        if (RenderWindowViewModel != null)
        {
            RenderWindowViewModel.NavigateBack();
            RenderWindowViewModel = null;
        }
        _threePoleSchemeViewModel.Clear();
        _onePoleSchemeViewModel.Clear();
        _frontViewViewModel.Clear();
        _threePoleSchemeViewModel = null;
        _onePoleSchemeViewModel = null;
        _frontViewViewModel = null;
        // The thumbnail is reset while Model is still set, because Model becomes null on the next
        // line.
        Model.Thumbnail = null;
        // Setting Model to null runs OnModelChanged with a null new value. That unhooks the
        // undo/redo handlers, stores the supplier as the default supplier and clears the commands.
        Model = null;

        base.Clear();
    }

    /// <summary>
    /// Adds a render window to each of the three editors, reapplies their settings and shows a
    /// RenderWindowViewModel. A second call while a window is open returns at the guard.
    /// </summary>
    public void OnAddRenderWindow()
    {
        if (RenderWindowViewModel != null)
        {
            return;
        }
        // The window title is taken from the application's ProjectsViewModel. The hard cast throws
        // if that instance has another type.
        var renderWindowViewModel = new RenderWindowViewModel(this)
        {
            WindowTitle = ((ProjectsViewModel)AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel).WindowTitle
        };

        FrontViewViewModel.Editor.AddRenderWindow(FrontViewViewModel.Editor.CreateRenderWindow());
        OnePoleSchemeViewModel.Editor.AddRenderWindow(OnePoleSchemeViewModel.Editor.CreateRenderWindow());
        ThreePoleSchemeViewModel.Editor.AddRenderWindow(ThreePoleSchemeViewModel.Editor.CreateRenderWindow());

        // Settings are applied again after the render windows are added, in the same way the
        // constructor applies them after building the editors.
        FrontViewViewModel.SetFromSettings();
        OnePoleSchemeViewModel.SetFromSettings();
        ThreePoleSchemeViewModel.SetFromSettings();

        // Assigned only after all windows exist. While it is non-null, OnAddRenderWindow is a
        // no-op, and OnDragEnter's project-host branch leaves drags to the render window.
        RenderWindowViewModel = renderWindowViewModel;
        // The Navigated handler is attached before navigating, so it is in place when that
        // navigation reports the render window. OnNavigated detaches it again.
        NavigationService.Current.Navigated += OnNavigated;
        NavigationService.Current.NavigateTo(renderWindowViewModel, false);
    }

    /// <summary>
    /// Registers every command under a name that other members look up, such as the drag commands
    /// and ExecuteCommand("AddProductsToProject"). A null can-execute argument leaves the handler
    /// to do its own checks.
    /// </summary>
    protected override void InitCommands()
	{
		// Navigation
		Commands.Add<object>(OnShowDetails, OnCanShowDetails, "ShowDetails", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ShowDetails"), null);
		// The add-to-cart handler is an async Task method and awaits the webshop call.
		Commands.Add<SwitchgearItem>(OnAddToCart, OnCanAddToCart, "AddToCart", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddToCart"), null);
        Commands.Add<IEnumerable<object>>(OnSetComponentQuantity, OnCanSetComponentQuantity, "SetComponentQuantity", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SetComponentQuantity"), null);
        Commands.Add<IEnumerable<object>>(OnAutoDeploy, OnCanAutoDeploy, "AutoDeploy", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AutoDeploy"), null);
		Commands.Add<SwitchgearItem>(OnExportToTxt, OnCanExportToTxt, "ExportToTxt", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ExportToTxt"), null);
        Commands.Add<SwitchgearItem>(OnExportToExcel, OnCanExportToExcel, "ExportToExcel", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ExportToExcel"), null);
        // The positions export reuses the basic export's can-execute check: any non-null enclosure
        // enables it.
        Commands.Add<SwitchgearItem>(OnExportPositionsToExcel, OnCanExportToExcel, "ExportPositionsToExcel", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ExportPositionsToExcel"), null);
        Commands.Add<SwitchgearItem>(OnTemperatureRiseCalculation, OnCanTemperatureRiseCalculation, "TemperatureRiseCalculation", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("TemperatureRiseCalculation"), null);
        Commands.Add(OnUndo, OnCanUndo, "Undo", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Undo"), null);
        Commands.Add(OnRedo, OnCanRedo, "Redo", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Redo"), null);
		Commands.Add<object>(OnAddProductsToProject, null, "AddProductsToProject", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddProductsToProject"), null);

		// Product specific
		Commands.Add(OnCheckProductsAgainstDB, null, "CheckProductsAgainstDB", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("CheckProductsAgainstDB"), null);

		// Component Specific
		LorsaRa.Common.MVVM.Helper.AddRemoveCommand<object>(Commands, OnRemove, OnCanRemove);
		Commands.Add<object>(OnRemoveAll, OnCanRemoveAll, CommandHelper.RemoveAllCommand.Name, CommandHelper.RemoveAllCommand.Text, null);
		Commands.Add(OnAddCabinet, OnCanAddCabinet, "AddCabinet", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddCabinet"), null);
		Commands.Add<Product>(OnReplaceCabinet, OnCanReplaceCabinet, "ReplaceCabinet", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReplaceCabinet"), null);
        Commands.Add<object>(OnReplaceComponentItem, OnCanReplaceComponentItem, "ReplaceComponentItem", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Replace"), null);
        Commands.Add<object>(OnReplaceComponent, OnCanReplaceComponent, "ReplaceComponent", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Replace"), null);
		Commands.Add(OnCancel, null, "Cancel", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Cancel"), null);
        // Labelled with the resource text stored under "HidePartList", not a text named after the
        // command.
        Commands.Add<SwitchgearItem>(OnSelectNextEnclosure, OnCanSelectNextEnclosure, "SelectNextEnclosure", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("HidePartList"), null);
		
		// The clipboard commands run on the application's ProjectsViewModel. The as-cast gives
		// null for any other type, and the member access on the next line then throws.
		var projectsViewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel as ProjectsViewModel;
		Commands.Add(projectsViewModel.OnCopy, projectsViewModel.OnCanCopy, "ClipboardCopy", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Copy"), null);
		Commands.Add(projectsViewModel.OnPaste, projectsViewModel.OnCanPaste, "ClipboardPaste", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Paste"), null);

        // Drag'n Drop
        Commands.Add<DragDropEventArgs>(OnDragEnter, null, "DragEnter", "DragEnter", null);
        Commands.Add<DragDropEventArgs>(OnDragLeave, null, "DragLeave", "DragLeave", null);
        Commands.Add<DragDropData>(OnDragDrop, null, "DragDrop", "DragDrop", null);
        Commands.Add<object>(OnDragStart, null, "DragStart", "DragStart", null);
        Commands.Add<DragDropEventArgs>(OnDragOver, null, "DragOver", "DragOver", null);
    }

    /// <summary>
    /// If the product right after productIndex is a terminal, adds it to additionalProducts and
    /// returns the index moved past it, so the drafting loop does not draft it separately. Example:
    /// batch [F, T, M] with index 0 adds T and returns 1; the loop's increment then reaches M at 2.
    /// </summary>
    private static int AddTerminalToAdditionalProducts(List<Product> batch, int productIndex, List<Product> additionalProducts)
    {
        // The bounds check guarantees productIndex + 1 is a valid position before the terminal
        // test.
        if (productIndex < batch.Count - 1 && Helper.IsTerminal(batch[productIndex + 1]))
        {
            additionalProducts.Add(batch[productIndex + 1]);
            productIndex++;
        }
        return productIndex;
    }

    /// <summary>
    /// Scans the products after productIndex for main fuses that are single-pole once limited to
    /// their multi-line symbol. Each one found moves to just after the current index and joins
    /// additionalProducts. The scan stops at two. Example: [F1, M, F2, F3] from index 0 becomes
    /// [F1, F2, F3, M] and returns 2.
    /// </summary>
    private static int AddMainFusesToAdditionalProducts(List<Product> batch, int productIndex, List<Product> additionalProducts)
    {
        for (var i = productIndex + 1; i < batch.Count; i++)
        {
            var product = batch[i];
            if (Helper.IsMainFuse(product))
            {
                // The pole count comes from the product's pole-count string property and is then
                // capped by the multi-line symbol. Only a result of exactly 1 qualifies.
                var polesCount = PhaseConnection.GetPolesCount(product.Value<string>(CalreLor.Core.Helper.PoleCountProperty));
                polesCount = PhaseConnection.LimitPolesCountAccToMultiLineSymbol(product, polesCount);
                if (polesCount == 1)
                {
                    var fuse = batch[i];
                    // Removing at i and inserting at an earlier position shifts the skipped
                    // entries right by one. The entry after i stays at i + 1, so the loop's
                    // increment still visits every remaining product.
                    batch.RemoveAt(i);
                    batch.Insert(productIndex + 1, fuse);
                    additionalProducts.Add(fuse);
                    productIndex++;
                    // Counts main fuses in additionalProducts, which the caller passes in empty.
                    // The second single-pole fuse found therefore ends the scan.
                    if (additionalProducts.Count(p => Helper.IsMainFuse(p)) >= 2)
                    {
                        break;
                    }
                }
            }
        }
        return productIndex;
    }

    /// <summary>
    /// The base handler runs first. This override then reacts to two properties: a CurrentView
    /// change may draft a scheme and resyncs SelectedNodes, and a SelectedNodes change is mapped to
    /// component selection.
    /// </summary>
    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
        base.DoOnPropertyChanged(propertyName, newValue, oldValue);

        if (propertyName == nameof(CurrentView))
        {
            // Drafting is attempted only when the setting is Auto and the new view is one of the
            // two schemes. Switching to the front view goes straight to the selection resync.
            if (ApplicationSettings.Instance.GetValue<SchemeDraftingMode>(Core.Helper.AutomaticSchemeDrawingProperty) == SchemeDraftingMode.Auto && CurrentView != ProjectView.Model)
            {
                var productsToDraw = new List<Product>();
                var relevantNodes = new List<ISceneNode<Vector2>>();
                var cabinetBoundings = new List<IBoundingBox<Vector2>>();

                // collect the front view symbols which are relevant for the scheme
                foreach (var node in FrontViewViewModel.Editor.Scene.Children)
                {
                    // Front-view nodes without a Product tag cannot be drafted and are skipped.
                    var product = node.Tag as Product;
                    if (product == null)
                    {
                        continue;
                    }
                    if (Core.Helper.IsCabinet(product))
                    {
                        // For a cabinet, ProcessCabinetFrontViewSymbol may tag child symbols
                        // inside the cabinet drawing with content products and add them. The
                        // cabinet's global bounding box is kept for grouping nodes by cabinet.
                        ProcessCabinetFrontViewSymbol(product, node, CurrentView, relevantNodes);
                        if (node.GlobalBoundingBox != null)
                        {
                            cabinetBoundings.Add(node.GlobalBoundingBox);
                        }
                    }
                    else if (ShouldUseForAutomaticSchemeDrafting(product))
                    {
                        relevantNodes.Add(node);
                    }
                }

                // The scheme grid step is used later for finding connected phases. The model grid
                // step feeds the comparer that orders front-view nodes.
                var schemeGridStep = ApplicationSettings.Instance.GetValue<double>(Core.Helper.SchemeGridStepProperty);
                var modelGridStep = ApplicationSettings.Instance.GetValue<double>(Core.Helper.ModelGridStepProperty);
                var verticalDirection = ApplicationSettings.Instance.GetValue<ComponentDeploymentDirection>(Core.Helper.ComponentVerticalDeploymentDirectionProperty);
                // The order follows the configured vertical direction and always runs left to
                // right horizontally, with positions measured on the model grid.
                var comparer = new SchemeDraftingComparer(modelGridStep, verticalDirection, ComponentHorizontalDeploymentDirection.FromLeftToRight);
                // Sorting here also matters later: GetResetPhaseProducts walks relevantNodes in
                // this order.
                relevantNodes.Sort(comparer);

                // assign the nodes to the cabinets, the last list holds the nodes outside of any cabinet
                var nodesPerCabinet = new List<List<ISceneNode<Vector2>>>(cabinetBoundings.Count);
                // Builds one list per cabinet plus one trailing list for nodes outside all
                // cabinets. Two cabinets give three lists, and index 2 collects the rest.
                foreach (var cabinetBounding in cabinetBoundings)
                {
                    nodesPerCabinet.Add(new List<ISceneNode<Vector2>>());
                }
                nodesPerCabinet.Add(new List<ISceneNode<Vector2>>());
                foreach (var node in relevantNodes)
                {
                    var bounding = node.GlobalBoundingBox;
                    // A node without a global bounding box cannot be assigned to a cabinet and is
                    // left out of drafting altogether.
                    if (bounding == null)
                    {
                        continue;
                    }
                    var assigned = false;
                    for (var i = 0; i < cabinetBoundings.Count; i++)
                    {
                        // The first cabinet that intersects the node, with a 0.001 tolerance,
                        // wins. A node overlapping two cabinets goes to the one listed earlier.
                        if (cabinetBoundings[i].Intersects(bounding, 0.001))
                        {
                            nodesPerCabinet[i].Add(node);
                            assigned = true;
                            break;
                        }
                    }
                    if (!assigned)
                    {
                        nodesPerCabinet.Last().Add(node);
                    }
                }
                // Cabinets are handled in front-view child order, and the outside-cabinet list
                // comes last. Products of the first cabinet are therefore queued before those of
                // the next, each group in comparer order.
                foreach (var cabinetNodes in nodesPerCabinet)
                {
                    cabinetNodes.Sort(comparer);
                    foreach (var node in cabinetNodes)
                    {
                        var product = node.Tag as Product;
                        if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
                        {
                            productsToDraw.Add(product);
                        }
                    }
                }

                // skip products which are already drawn in the current view
                foreach (var node in CurrentViewViewModel.Editor.Scene.Children)
                {
                    var product = node.Tag as Product;
                    if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
                    {
                        // Remove drops only the first matching occurrence. One product is removed
                        // for each node that already draws it in the target scheme, so only
                        // undrawn products remain.
                        productsToDraw.Remove(product);
                    }
                }

                // The question appears only when something is left to draw. Any answer except Yes
                // leaves the scheme unchanged.
                if (productsToDraw.Count > 0)
                {
                    var question = new MessageBoxData(ResourceValue<string>.GetValue("GenerateSchemeFromFrontViewQuestion"), ResourceValue<string>.GetValue("SchemeDraft"), BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.None);
                    if (NavigationService.Current.ShowMessageBox(question) == BradazaMessageBoxResult.Yes)
                    {
                        // The view's default phases are used until an MCB or terminal replaces
                        // them with phases taken from its connected symbol.
                        var phases = SchemeDraftingViewModel.CreateDefaultPhases(CurrentView);
                        var batches = SchemeDraftingViewModel.SplitToBatches(productsToDraw);
                        // Computed from the sorted front-view nodes. A product in this set
                        // restarts phase numbering in the drafting loop.
                        var resetPhaseProducts = GetResetPhaseProducts(relevantNodes);
                        var mainFuses = batches.SelectMany(b => b).Where(p => Core.Helper.IsMainFuse(p)).ToArray();
                        // A single main fuse moves to the front of the first batch containing it,
                        // so it is drafted before the other products of that batch.
                        if (mainFuses.Length == 1)
                        {
                            foreach (var batch in batches)
                            {
                                if (batch.Remove(mainFuses[0]))
                                {
                                    batch.Insert(0, mainFuses[0]);
                                    break;
                                }
                            }
                        }
                        else if (mainFuses.Length > 1)
                        {
                            // With several main fuses, the user pairs fuses with RCCBs only if
                            // RCCBs exist. Without RCCBs the batches stay as split.
                            var rccbs = productsToDraw.Where(p => Core.Helper.IsRCCB(p)).ToArray();
                            if (rccbs.Length != 0)
                            {
                                Array.Sort(mainFuses, new ProductPositionTextComparer());
                                var connectionsViewModel = new MainFuseConnectionsViewModel(mainFuses.ToArray(), rccbs);
                                // A null dialog result counts as cancel. On acceptance, each fully
                                // paired fuse moves into its RCCB's batch.
                                if (NavigationService.Current.NavigateTo(connectionsViewModel, false).GetValueOrDefault())
                                {
                                    foreach (var connection in connectionsViewModel.Model)
                                    {
                                        if (connection.Rccb != null && connection.MainFuse != null)
                                        {
                                            SchemeDraftingViewModel.MoveMainFuseToRCCBBatch(batches, connection.MainFuse, connection.Rccb);
                                        }
                                    }
                                }
                                else
                                {
                                    // On cancel, each main fuse listed in the dialog is taken out
                                    // of the first batch that holds it, so it is not drafted.
                                    foreach (var connection in connectionsViewModel.Model)
                                    {
                                        foreach (var batch in batches)
                                        {
                                            if (batch.Remove(connection.MainFuse))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                // batches containing only main fuses and terminals are drawn last
                                var onlyMainFusesAndTerminals = batches.Select(b => b.All(c => Core.Helper.IsMainFuse(c) || Core.Helper.IsTerminal(c))).ToArray();
                                var movedBatches = new List<List<Product>>();
                                for (var i = 0; i < onlyMainFusesAndTerminals.Length; i++)
                                {
                                    if (onlyMainFusesAndTerminals[i])
                                    {
                                        movedBatches.Add(batches[i]);
                                    }
                                }
                                // The flagged batches are taken out and appended in their original
                                // relative order, so they are drafted after every other batch.
                                LorsaRa.Common.Collections.Helper.Remove(batches, movedBatches);
                                batches.AddRange(movedBatches);
                            }
                        }

                        // All generated symbols belong to one action-stack transaction named after
                        // the GenerateScheme resource.
                        using (Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("GenerateScheme")))
                        {
                            for (var batchIndex = 0; batchIndex < batches.Count; batchIndex++)
                            {
                                var batch = batches[batchIndex];
                                // Phase numbering and the after-RCCB flag start fresh for every
                                // batch.
                                var phaseIndex = 0;
                                var afterRccb = false;
                                for (var productIndex = 0; productIndex < batch.Count; productIndex++)
                                {
                                    var product = batch[productIndex];
                                    // An exception while drafting one product is caught and
                                    // ignored, so the remaining products of the batch are still
                                    // drafted.
                                    try
                                    {
                                        var draftingViewModel = new SchemeDraftingViewModel(this, product, CurrentView);
                                        if (Core.Helper.IsMCB(product))
                                        {
                                            // An MCB connects to the first RCCB of its own batch
                                            // when that batch has one.
                                            var rccb = batch.FirstOrDefault(p => Core.Helper.IsRCCB(p));
                                            if (rccb != null)
                                            {
                                                draftingViewModel.ComponentConnection.Model = rccb;
                                            }
                                        }
                                        if (Core.Helper.IsMCB(product) || SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product))
                                        {
                                            // Finds the scheme symbol of whatever the MCB or
                                            // terminal connects to, picks a drag point on it and
                                            // takes the phases from that point. These phases
                                            // replace the current list for the rest of the batch.
                                            var connectedNode = CurrentViewViewModel.Editor.Scene.Children.FirstOrDefault(n => n.Tag == (object)draftingViewModel.ComponentConnection.Model);
                                            var dragPoint = CurrentViewViewModel.SelectDragPoint(connectedNode);
                                            phases = SchemeDraftingViewModel.GetConnectedPhases(CurrentViewViewModel as SchemeViewModel, dragPoint, schemeGridStep, 4).NonNull().ToArray();
                                            // Only the first MCB or terminal after an RCCB
                                            // restarts at phase 0. The flag is cleared immediately
                                            // afterwards.
                                            if (afterRccb)
                                            {
                                                phaseIndex = 0;
                                            }
                                            afterRccb = false;
                                        }
                                        else if (Core.Helper.IsRCCB(product))
                                        {
                                            afterRccb = true;
                                            // An RCCB marks later MCBs as following it. If the
                                            // batch holds a main fuse, that fuse's first
                                            // appearance in the current view becomes the
                                            // page-border selection node.
                                            var mainFuse = batch.FirstOrDefault(p => Core.Helper.IsMainFuse(p));
                                            if (mainFuse != null)
                                            {
                                                var mainFuseNodes = new List<ISceneNode<Vector2>>();
                                                Core.Helper.AddSceneNodeAppearances(mainFuse, CurrentView, mainFuseNodes);
                                                draftingViewModel.PageBorderSelectionNode = mainFuseNodes.FirstOrDefault();
                                            }
                                        }

                                        var additionalProducts = new List<Product>();
                                        if (Core.Helper.IsMainFuse(product))
                                        {
                                            // A main fuse pulls up to two following single-pole
                                            // main fuses and then a terminal into
                                            // AdditionalProducts. It advances productIndex past
                                            // them, so those products are not drafted on their
                                            // own.
                                            productIndex = AddMainFusesToAdditionalProducts(batch, productIndex, additionalProducts);
                                            productIndex = AddTerminalToAdditionalProducts(batch, productIndex, additionalProducts);
                                            if (additionalProducts.Count > 0)
                                            {
                                                draftingViewModel.AdditionalProducts = additionalProducts.ToArray();
                                            }
                                        }
                                        // A reset product restarts phase numbering at 0 unless
                                        // numbering is already at 0.
                                        if (phaseIndex != 0 && resetPhaseProducts.Contains(product))
                                        {
                                            phaseIndex = 0;
                                        }
                                        // phaseIndex is passed by ref, so the next product
                                        // continues from whatever value SetupConnectedContacts
                                        // leaves.
                                        draftingViewModel.PhaseConnection.SetupConnectedContacts(CurrentView, product, phases, ref phaseIndex);
                                        if (draftingViewModel.OutputLoadConnection != null)
                                        {
                                            var memo = draftingViewModel.Model.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty)?.Current;
                                            if (string.IsNullOrEmpty(memo))
                                            {
                                                // An empty or missing memo becomes a single space,
                                                // so the load label is always given a non-empty
                                                // text.
                                                memo = " ";
                                            }
                                            draftingViewModel.OutputLoadConnection.Text = memo;
                                        }
                                        draftingViewModel.ExecuteCommand("GenerateScheme", null);
                                        // Each drafting view model is used for one product and
                                        // cleared right after its GenerateScheme command runs.
                                        draftingViewModel.Clear();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Runs on every CurrentView change. The new editor's scene selection is copied into
            // SelectedNodes with the skip flag set, so the enclosure's selected items are not
            // overwritten.
            SkipSelectedNodesChange = true;
            SelectedNodes = CurrentViewViewModel.Editor.SceneManager.SelectedNodes.ToArray();
            SkipSelectedNodesChange = false;
            OnPropertyChanged(nameof(CurrentViewViewModel));
        }
        else if (propertyName == nameof(SelectedNodes))
        {
            // Selection coming from inside this class, or arriving when no project is loaded, is
            // not mapped.
            if (TypeHelper.IsNull(Model) || SkipSelectedNodesChange)
            {
                return;
            }
            var currentEnclosureItem = Model.EnclosureItems.Current;
            if (currentEnclosureItem == null) { return; }
            // A null or empty node selection clears the enclosure selection. It does this without
            // setting the skip flag and returns early.
            if (SelectedNodes.IsNullOrEmpty())
            {
                currentEnclosureItem.SelectedItems.Clear();
                return;
            }
            SkipSelectedNodesChange = true;

            var selectedItems = new HashSet<object>();
            foreach (var selectedNode in SelectedNodes)
            {
                // A node with no Product tag may be a memo text node. Its owning product is then
                // read from the memo-owner property.
                var model = selectedNode.Tag as Product;
                if (TypeHelper.IsNull(model))
                {
                    model = selectedNode.Value<Product>(Helper.MemoOwnerProperty);
                }
                if (!TypeHelper.IsNull(model))
                {
                    // Components are found by catalog-number path. The HashSet collapses several
                    // symbols of one component into a single selected item.
                    var selectedComponent = currentEnclosureItem.FindComponentItem(ComponentItem.ProductCatalogNumberPath(model));
                    if (selectedComponent != null)
                    {
                        selectedItems.Add(selectedComponent);
                    }
                }
            }
	        
            // The editor's own skip flag stops its selected-items handler from pushing this
            // selection back into the scene.
            CurrentViewViewModel.SkipSelectedItemsChange = true;
            currentEnclosureItem.SelectedItems.SetFrom(selectedItems.ToList());
            CurrentViewViewModel.SkipSelectedItemsChange = false;

	        SkipSelectedNodesChange = false;
        }
    }

    /// <summary>
    /// Moves the undo/redo hooks from the old project to the new one, recomputes positions and
    /// hands the new project to the editors. When the project is removed, the old supplier is saved
    /// as the default supplier and the commands are cleared.
    /// </summary>
    protected override void OnModelChanged(Core.Project.Project newValue, Core.Project.Project oldValue)
	{
        base.OnModelChanged(newValue, oldValue);
        if (oldValue != null)
        {
            RegisterActionStackChanges(oldValue, false);
        }
        if (newValue != null)
        {
            RegisterActionStackChanges(newValue, true);
            RecomputeComponentPositions();
        }
        // One field is enough to check, because all three editors are created together and cleared
        // together.
        if (_onePoleSchemeViewModel != null)
        {
            _onePoleSchemeViewModel.Model = Model;
            _threePoleSchemeViewModel.Model = Model;
            _frontViewViewModel.Model = Model;
        }
        if (newValue == null)
        {
            var project = oldValue;
            if (!TypeHelper.IsNull(project))
            {
                var company = project.Supplier as Company;
                // Always written in the finally block, even if reading a company field throws. A
                // missing supplier stores an empty list, and a failure part-way stores the fields
                // read so far.
                var company1 = new List<IUserSettings>();
                try
                {
                    if (company != null)
                    {
                        company1.Add(company.Name.CurrentOrDefault().ToValueUserSettings("Name"));
                        company1.Add(company.Address.Street.CurrentOrDefault().ToValueUserSettings("Street"));
                        company1.Add(company.Address.City.CurrentOrDefault().ToValueUserSettings("City"));
                        company1.Add(company.Address.ZipCode.ToValueUserSettings("ZipCode"));
                        company1.Add(company.Email.Value.ToValueUserSettings("Email"));
                        company1.Add(company.PhoneNumber.Value.ToValueUserSettings("PhoneNumber"));
                        company1.Add(company.WebSite.Value.ToValueUserSettings("WebSite"));
                        company1.Add(company.ContactPerson.GivenName.ToValueUserSettings("ContactPerson"));
                        company1.Add(company.VATRegistrationNumber.Value.ToValueUserSettings("VATRegistrationNumber"));
                        company1.Add(company.CompanyRegistrationNumber.Value.ToValueUserSettings("CompanyRegistrationNumber"));
                    }
                }
                finally
                {
                    AppInitialization<CalreLorInitialization>.Instance.UserSettings["DefaultSupplier"] = company1;
                }

                // Commands are cleared only when there was a previous project to release.
                ClearCommands();
            }
        }
	}

	/// <summary>
	/// Always unsubscribes first, so calling it twice with register true never attaches the
	/// handlers twice. With register false it only detaches.
	/// </summary>
	private void RegisterActionStackChanges(Core.Project.Project project, bool register)
	{
		project.ActionStack.UndoCompleted -= OnUndoCompleted;
		project.ActionStack.RedoCompleted -= OnRedoCompleted;
		if (register)
		{
			project.ActionStack.UndoCompleted += OnUndoCompleted;
			project.ActionStack.RedoCompleted += OnRedoCompleted;
		}
	}

	/// <summary>
	/// Does the same refresh as OnUndoCompleted: rebuilds node links in both scheme editors and
	/// recalculates every enclosure. The work runs inside the action stack's Suppress scope.
	/// </summary>
	private void OnRedoCompleted(object sender, EventArgs e)
	{
		using (Model.ActionStack.Suppress())
		{
			OnePoleSchemeViewModel.UpdateNodeLinks();
			ThreePoleSchemeViewModel.UpdateNodeLinks();
            foreach (var item in Model.EnclosureItems)
			{
				item.CalculationsData.Calculate();
			}
		}
	}

	private void OnUndoCompleted(object sender, EventArgs e)
	{
		using (Model.ActionStack.Suppress())
		{
			OnePoleSchemeViewModel.UpdateNodeLinks();
			ThreePoleSchemeViewModel.UpdateNodeLinks();
            foreach (var item in Model.EnclosureItems)
			{
				item.CalculationsData.Calculate();
			}
		}
	}

	/// <summary>
	/// A SwitchgearItem or a cabinet Product can always be removed. Any other enumerable needs at
	/// least one ComponentItem, and all of them must share one Parent. Two top-level items give
	/// true; a top-level item mixed with a child item gives false.
	/// </summary>
	private bool OnCanRemove(object parameter)
	{
	    // remove special items
	    if (parameter is SwitchgearItem || (parameter is Product && Core.Helper.IsCabinet(parameter as Product)))
	    {
	        return true;
	    }

	    // remove normal items
		if (parameter is IEnumerable)
		{
			var componentItems = (parameter as IEnumerable).OfType<ComponentItem>();
			var first = componentItems.FirstOrDefault();
			if (first != null)
			{
				var selectedParent = first.Parent;
				return componentItems.All(c => c.Parent == selectedParent);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Asks for confirmation first; only an explicit No aborts. After any branch, the selection of
	/// the enclosure that was current before removal and the editor's node selection are cleared.
	/// Positions are recomputed last.
	/// </summary>
	private void OnRemove(object parameter)
	{
		var project = Model;
		if (TypeHelper.IsNull(project))
		{
			return;
		}

		if (NavigationService.Current.ShowMessageBox(new MessageBoxData(ResourceValue<string>.GetValue("RemoveItemQuestion"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.None)) == BradazaMessageBoxResult.No)
		{
			return;
		}

		var switchgearItem = project.EnclosureItems.Current;
		
		// An enclosure (a cabinet list entry) is removed as a whole. A cabinet is removed from the
		// current enclosure. Any other enumerable is treated as a list of component items, and
		// non-component entries are ignored.
		if (parameter is SwitchgearItem)
		{
			project.RemoveEnclosure(parameter as SwitchgearItem);
		}
		else if (parameter is Product && Core.Helper.IsCabinet(parameter as Product))
		{
			project.RemoveCabinet(parameter as Product, switchgearItem);
		}
		else if (parameter is IEnumerable componentList)
        {
            var components = componentList.OfType<ComponentItem>().ToArray();

			project.RemoveComponents(components);

            // Only the component-list branch recalculates the enclosure data right away.
            switchgearItem.CalculationsData.Calculate();
		}
        switchgearItem.SelectedItems.Clear();
        CurrentViewViewModel.Editor.SceneManager.SelectedNodes.Clear();

        RecomputeComponentPositions();
	}
	
	/// <summary>
	/// Uses the same component rule as the list case of OnCanRemove, but never accepts an enclosure
	/// or a cabinet.
	/// </summary>
	private bool OnCanRemoveAll(object parameter)
	{
		if (parameter is IEnumerable)
		{
			var componentItems = (parameter as IEnumerable).OfType<ComponentItem>();
			var first = componentItems.FirstOrDefault();
			if (first != null)
			{
				var selectedParent = first.Parent;
				return componentItems.All(c => c.Parent == selectedParent);
			}
		}
		return false;
	}

	/// <summary>
	/// After confirmation, removes the components through RemoveAll. It then drops only those items
	/// from the enclosure selection, so other selected items stay selected.
	/// </summary>
	private void OnRemoveAll(object parameter)
	{
		var project = Model;
		if (TypeHelper.IsNull(project))
		{
			return;
		}
		if (NavigationService.Current.ShowMessageBox(new MessageBoxData(ResourceValue<string>.GetValue("RemoveItemQuestion"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.None)) == BradazaMessageBoxResult.No)
		{
			return;
		}
		// The can-execute check ensures the parameter is an enumerable holding ComponentItems.
		var items = (parameter as IEnumerable).OfType<ComponentItem>().ToArray();
        
        project.RemoveAll(items);
		var switchgearItem = project.EnclosureItems.Current;
		if (switchgearItem != null)
		{
			switchgearItem.CalculationsData.Calculate();
			foreach (var item in items)
			{
				switchgearItem.SelectedItems.Remove(item);
			}
        }

        CurrentViewViewModel.Editor.SceneManager.SelectedNodes.Clear();

		RecomputeComponentPositions();
	}

	/// <summary>
	/// Enabled only when every selected component is top-level. With no ComponentItem selected, All
	/// is true, and the handler then returns at its empty-products check.
	/// </summary>
	private bool OnCanSetComponentQuantity(IEnumerable<object> selectedItems)
	{
        if (selectedItems != null)
        {
            return selectedItems.OfType<ComponentItem>().All(c => c.Parent == null);
        }
        return false;
	}

	/// <summary>
	/// Opens a quantity dialog that starts at the largest selected quantity and allows zero. Each
	/// component is then brought to the chosen quantity one unit at a time. Going from 3 to 1 calls
	/// RemoveComponents twice; going from 1 to 4 adds three clones.
	/// </summary>
	private void OnSetComponentQuantity(IEnumerable<object> selectedItems)
	{
		var project = Model;
		var switchgearItem = project.EnclosureItems.Current;
		if (switchgearItem == null)
		{
			return;
		}
		if (TypeHelper.IsNull(project) || TypeHelper.IsNull(selectedItems))
		{
			return;
		}
		var selectedComponentItems = selectedItems.OfType<ComponentItem>().ToArray();
		// Both arrays come from the same OfType filter in the same order. That keeps products[i]
		// paired with selectedComponentItems[i].
		var products = selectedItems.OfType<ComponentItem>().Select(ci => ci.Item).ToArray();
		if (products.Length == 0)
		{
			return;
		}

        // The maximum quantity goes through Convert.ToInt32, which rounds to the nearest integer
        // instead of truncating.
        var quantityData = new ProductWizard.Data(products, System.Convert.ToInt32(selectedComponentItems.Max(c => c.Quantity)), false)
        {
            AllowZeroQuantity = true
        };
        // A cancelled or null dialog result releases the dialog data and changes nothing.
        if (!NavigationService.Current.NavigateTo(quantityData, false).GetValueOrDefault())
        {
            quantityData.Clear();
            return;
        }

        var actionName =
            Core.Helper.GetActionName(ResourceValue<string>.GetValue("SetComponentQuantity"),
                selectedComponentItems.Select(i => i.Item));
        using (project.ActionStack.BeginTransaction(actionName))
        {
            for (var i = 0; i < selectedComponentItems.Length; i++)
            {
                var c = selectedComponentItems[i];
                var p = products[i];
                if (c.Quantity > quantityData.QuantityViewModel.Model)
                {
                    // The cast truncates any fractional difference. A difference of 2.5 removes
                    // two units.
                    var itemsToBeRemoved = (int)(c.Quantity - quantityData.QuantityViewModel.Model);
                    for (var j = 0; j < itemsToBeRemoved; j++)
                    {
                        project.RemoveComponents(new[] { c });
                    }
                }
                else if (c.Quantity < quantityData.QuantityViewModel.Model)
                {
                    var itemsToBeAdded = (int)(quantityData.QuantityViewModel.Model - c.Quantity);
                    for (var j = 0; j < itemsToBeAdded; j++)
                    {
                        project.AddProductClone(p);
                    }
                }
            }
        }
        quantityData.Clear();
		switchgearItem.CalculationsData.Calculate();
        switchgearItem.RecomputeComponentPositions();
	}
	private bool OnCanRedo()
	{
		var project = Model;
		return project != null && project.ActionStack.CanRedo;
	}

	/// <summary>
	/// A failing redo is logged and the action stack cleared instead of rethrown. Positions are
	/// recomputed only when the redo succeeds.
	/// </summary>
	private void OnRedo()
	{
		try
		{
			Model.ActionStack.Redo();
            RecomputeComponentPositions();
        }
		catch (Exception ex)
		{
			ApplicationLog.Instance.AddException(ex);
			Model.ActionStack.Clear();
		}
	}

	private bool OnCanUndo()
	{
		var project = Model;
		return project != null && project.ActionStack.CanUndo;
	}

	/// <summary>
	/// A failing undo is handled the same way as a failing redo: logged, stack cleared, no position
	/// recompute.
	/// </summary>
	private void OnUndo()
	{
		try
		{
			Model.ActionStack.Undo();
            RecomputeComponentPositions();
        }
		catch (Exception ex)
		{
			ApplicationLog.Instance.AddException(ex);
			Model.ActionStack.Clear();
		}
	}

	private bool OnCanReplaceCabinet(Product cabinet)
	{
		return !TypeHelper.IsNull(Model) && cabinet != null;
	}

	/// <summary>
	/// Opens the cabinet search modally for the cabinet being replaced. Only a confirmed search
	/// clears the front view's last-moved nodes. The zoom and the position recompute happen either
	/// way.
	/// </summary>
	private void OnReplaceCabinet(Product cabinet)
	{
		var project = Model;

		if (NavigationService.Current.NavigateTo(new CabinetSearchViewModel(project, project.EnclosureItems.Current, cabinet), true).GetValueOrDefault())
        {
			FrontViewViewModel.ClearLastMovedNodes();
        }

        if (CurrentView == ProjectView.Model)
        {
            CurrentViewViewModel.ExecuteCommand("ZoomAll", null);
        }

		RecomputeComponentPositions();
    }

	/// <summary>
	/// Disabled when there is no project or enclosure, and when the enclosure holds only the single
	/// default cabinet.
	/// </summary>
	private bool OnCanAddCabinet()
	{
		var project = Model;
		if (TypeHelper.IsNull(project))
		{
			return false;
		}
		var currentEnclosure = project.EnclosureItems.Current;
		if (TypeHelper.IsNull(currentEnclosure))
		{
			return false;
		}
		if (!currentEnclosure.HasMultipleCabinets && Core.Helper.IsDefaultCabinet(currentEnclosure.Cabinet))
		{
			return false;
		}
        return true;
	}

	/// <summary>
	/// Passing a null cabinet to the search dialog adds a cabinet instead of replacing one. Zoom,
	/// recalculation and recompute run whatever the dialog returns.
	/// </summary>
	private void OnAddCabinet()
	{
		var project = Model;
		var switchGearItem = project.EnclosureItems.Current;
        
		NavigationService.Current.NavigateTo(new CabinetSearchViewModel(project, switchGearItem, null), true);

		if (CurrentView == ProjectView.Model)
		{
			CurrentViewViewModel.ExecuteCommand("ZoomAll", null);
		}
		switchGearItem.CalculationsData.Calculate();
		RecomputeComponentPositions();
	}
	
	/// <summary>
	/// Takes products from the parameter, or from the catalog selection when the parameter is null
	/// or empty. Products flagged as empty products are dropped. After the quantity wizard is
	/// confirmed, every product is cloned that many times in one transaction.
	/// </summary>
	private void OnAddProductsToProject(object parameter)
	{
		var project = Model;
		if (TypeHelper.IsNull(project))
		{
			return;
		}
		var items = parameter as IEnumerable;
		if (items.IsNullOrEmpty())
		{
			// The catalog selection is used only as a fallback. OnDragDrop passes its product
			// explicitly, so a drop never picks up the catalog selection.
			items = AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.SelectedItems;
		}
		if (items.IsNullOrEmpty())
		{
			return;
		}
		var products = items.OfType<Product>().Where(p => !p.Value<bool>(CalreLor.Core.Helper.IsEmptyProductProperty)).ToArray();
		if (products.Length == 0)
		{
			return;
		}

		var data = new ProductWizard.Data(products, 1, true);

		if (NavigationService.Current.NavigateTo(data, false).GetValueOrDefault())
		{
			string name = Core.Helper.GetActionName(ResourceValue<string>.GetValue("AddProductsToProject"), data.Products);
			using (project.ActionStack.BeginTransaction(name))
			{
				foreach (var product in data.Products)
				{
					// The int counter is compared against the wizard quantity directly. A quantity
					// of 3 adds three clones of each product, and a fractional 2.5 would also add
					// three.
					for (int i = 0; i < data.QuantityViewModel.Model; i++)
					{
						project.AddProductClone(product);
					}
				}
			}
			var enclosureItem = project.EnclosureItems.Current;
            if (enclosureItem != null)
			{
				enclosureItem.CalculationsData.Calculate();
				enclosureItem.RecomputeComponentPositions();
			}
		}
        // The wizard data is released on both the confirm and the cancel path.
        data.Clear();
	}
	
	/// <summary>
	/// Compares every non-default cabinet and every group of component products in each enclosure
	/// with both catalogs. Results are sorted into removed enclosures, removed components and
	/// changed items. When nothing differs, an info message appears; otherwise the update dialog
	/// opens, and every enclosure is recalculated afterwards.
	/// </summary>
	private void OnCheckProductsAgainstDB()
	{
		var project = Model;
        if (project == null)
        {
            return;
        }
		var catalogsContainer = AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer;
		var productsTable = catalogsContainer.ProductCatalog.DataSource;
		var importedProductsTable = catalogsContainer.ImportedProductCatalog.DataSource;
		// Only the main catalog's availability is checked. The imported catalog is queried
		// regardless.
		if (!productsTable.IsAvailable)
		{
			return;
		}
		// Both catalogs are loaded once into lists, so each FindProduct call searches memory
		// instead of querying again.
		var allProducts = productsTable.Query<Product>().ToList();
        var allImportedProducts = importedProductsTable.Query<Product>().ToList();
        var removedComponents = new List<ProductsUpdateViewModel.Item>();
		var removedEnclosures = new List<ProductsUpdateViewModel.Item>();
		var changedItems = new List<ProductsUpdateViewModel.ChangedItem>();
		foreach (var switchgearItem in project.EnclosureItems)
		{
			foreach (var cabinet in switchgearItem.Cabinets)
			{
                if (!Core.Helper.IsDefaultCabinet(cabinet))
                {
					// A cabinet is looked up by its catalog number and current name. Without a
					// match, the whole cabinet is reported as removed from its enclosure.
					var matchingDbProduct = FindProduct(allProducts, allImportedProducts,
                        (cabinet.Value<string>(Core.Helper.CatalogNumberProperty), cabinet.Name?.Current));
					if (matchingDbProduct == null)
					{
						removedEnclosures.Add(new ProductsUpdateViewModel.Item(switchgearItem, cabinet, false));
					}
					else
					{
						var changedItem = new ProductsUpdateViewModel.ChangedItem(switchgearItem);
						foreach (var prop in matchingDbProduct.AvailableProperties)
						{
							changedItem.CheckPropertyValueChange(prop, cabinet, matchingDbProduct);
						}
						changedItem.CheckApearaceChanges(cabinet, matchingDbProduct);
						// A changed item is kept only when at least one property or appearance
						// differs from the catalog product.
						if (!changedItem.ChangedProperties.IsNullOrEmpty() || changedItem.ChangedAppearances.Count > 0)
						{
							changedItems.Add(changedItem);
						}
					}
                }
			}
			// Group products with same catalog number and name to avoid search the whole product catalog again and again
			var groupedProducts = switchgearItem.Cabinet.AllContent().Select(i => i.Item).ToArray().GroupBy(p => (p.Value<string>(Core.Helper.CatalogNumberProperty), p.Name?.Current));
			foreach (var group in groupedProducts)
			{
				// A group whose catalog number and name are both empty cannot be looked up and is
				// skipped.
				if (!String.IsNullOrEmpty(group.Key.Item1) || !String.IsNullOrEmpty(group.Key.Item2))
				{
					var matchingDbProduct = FindProduct(allProducts, allImportedProducts, group.Key);
					if (matchingDbProduct == null)
					{
						var removedComponent = new ProductsUpdateViewModel.Item(switchgearItem, false);
						foreach (var product in group)
						{
							removedComponent.AddProduct(product);
						}
						removedComponents.Add(removedComponent);
					}
					else
					{
						var changedItem = new ProductsUpdateViewModel.ChangedItem(switchgearItem);
						foreach (var prop in matchingDbProduct.AvailableProperties)
						{
							// Property differences are checked on the group's first product only.
							// All products in the group are then attached, so an update applies to
							// each of them.
							changedItem.CheckPropertyValueChange(prop, group.First(), matchingDbProduct);
						}
						foreach (var product in group)
						{
							changedItem.AddProduct(product);
						}
						changedItem.CheckApearaceChanges(group.First(), matchingDbProduct);
						if (!changedItem.ChangedProperties.IsNullOrEmpty() || changedItem.ChangedAppearances.Count > 0)
						{
							changedItems.Add(changedItem);
						}
					}
				}
			}
		}
		if (removedComponents.Count == 0 && removedEnclosures.Count == 0 && changedItems.Count == 0)
		{
			NavigationService.Current.ShowMessageBox(new MessageBoxData(ResourceValue<string>.GetValue("AllProductsAreUpToDate"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Information, BradazaMessageBoxResult.None));
			return;
		}
		var viewModel = new ProductsUpdateViewModel(Model)
		{
			RemovedComponents = removedComponents.ToArray(),
			RemovedEnclosures = removedEnclosures.ToArray(),
			ChangedItems = changedItems.ToArray(),
			Project = project
		};
		
		// Opens modally. All enclosures are recalculated afterwards, whatever the dialog's
		// outcome.
		NavigationService.Current.NavigateTo(viewModel, true);
		foreach (var item in project.EnclosureItems)
		{
			item.CalculationsData.Calculate();
		}
	}

	/// <summary>
	/// Sends the enclosure to the webshop with the stored user name and password, decrypted first,
	/// and the server's country shortcut. A false result shows an invalid-login message and then
	/// opens the login dialog. The pending field blocks the command until the await completes.
	/// </summary>
	private async Task OnAddToCart(SwitchgearItem switchgearItem)
	{
		if (switchgearItem == null)
		{
			return;
		}

		_shopBasketSwitchgearItem = switchgearItem;

		// Execute the webrequest asynchronously.
		var userName = DeploymentManager.Instance.DecryptString(Properties.Settings.Default.UserName);
		var userPassword = DeploymentManager.Instance.DecryptString(Properties.Settings.Default.UserPassword);
		var countryShortcut = DeploymentManager.Instance.ServerConfiguration.CountryShortcut;
		var added = await _webshopService.AddToTheCart(countryShortcut, userName, userPassword, switchgearItem);
		if (!added)
		{
			NavigationService.Current.ShowMessageBox(new MessageBoxData(ResourceValue<string>.GetValue("LoginDataAreInvalid"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Error, BradazaMessageBoxResult.None));

            var serviceProvider = AppInitialization<CalreLorInitialization>.Instance.ServiceProvider;
			var loginService = serviceProvider.GetService<ILoginService>();
			var serverConfigurationManager = serviceProvider.GetService<IServerConfigurationService>();
            NavigationService.Current.NavigateTo(new LoginDialogViewModel(loginService, serverConfigurationManager), false);
        }
		_shopBasketSwitchgearItem = null;
	}

	private void OnExportToTalratixCalculator()
	{
		((ProjectsViewModel)AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel).Model.SaveCurrentAs(new TalratixCalculatorFacotry());
	}

    /// <summary>
    /// Also used as the positions export's check, so any non-null enclosure enables both exports.
    /// </summary>
    private bool OnCanExportToExcel(SwitchgearItem switchgearItem)
    {
        return switchgearItem != null;
    }

    /// <summary>
    /// Writes one row per export item of the enclosure. The columns are catalog number, quantity,
    /// name, power loss and weight. An empty save path cancels the export. Any exception is logged
    /// and reported as a failed export.
    /// </summary>
    private void OnExportToExcel(SwitchgearItem item)
    {
        if (item == null)
        {
            return;
        }

        try
        {
            // Every column except quantity reads a property from the row's Item, so rows are
            // expected to be product-quantity pairs.
            var firstProperties = new IProperty[]
            {
                LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ItemQuantity<Product, double>.ItemProperty, Core.Helper.CatalogNumberProperty.Property, null),
                ItemQuantity<Product, double>.QuantityProperty,
                LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ItemQuantity<Product, double>.ItemProperty, ItemWithNameDescription.NameProperty, null),
                LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ItemQuantity<Product, double>.ItemProperty, Core.Helper.PowerLossProperty.Property, null),
                LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ItemQuantity<Product, double>.ItemProperty, LorsaRa.Products.Helper.WeightProperty.Property, null)
            };
            var saveResult = NavigationService.Current.ShowSaveDialog(new SaveDialogData(null, "Excel (*.xlsx)|*.xlsx", Model.Name.CurrentOrDefault(), null));
            if (string.IsNullOrEmpty(saveResult?.Path))
            {
                return;
            }
            using (OpenDocumentHelper.CreateDocument(saveResult.Path, ResourceValue<string>.GetValue("ComponentsWithPositions"), out var workbookPart, out var worksheet))
            {
                ExportToExcel(workbookPart, worksheet, item.ItemsForExcelExport, firstProperties);
            }
            // The saved file is opened only when a WPF Application exists. Without one, the file
            // is just written.
            if (System.Windows.Application.Current != null)
            {
                OpenDocumentHelper.Open(saveResult.Path);
            }
		}
        catch (Exception ex)
        {
            ApplicationLog.Instance.AddException(ex);

            var args = new MessageBoxData(ResourceValue<string>.GetValue("ExcelExportFailed"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Error, BradazaMessageBoxResult.None);
            NavigationService.Current.ShowMessageBox(args);
        }
    }

    /// <summary>
    /// Ignores the parameter and saves the current project in text format through the
    /// ProjectsViewModel.
    /// </summary>
    private void OnExportToTxt(object parameter)
    {
        ((ProjectsViewModel)AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel).Model.SaveCurrentAs(new TxtExportFactory());
    }

    /// <summary>
    /// Requires a project with a current enclosure.
    /// </summary>
    private bool OnCanExportToTxt(object parameter)
    {
        var project = Model;
        if (TypeHelper.IsNull(project))
        {
            return false;
        }
        return !TypeHelper.IsNull(project.EnclosureItems.Current);
    }

    private bool OnCanAutoDeploy(IEnumerable<object> selectedItems)
    {
        if (selectedItems == null)
        {
            return false;
        }

        return selectedItems.OfType<ComponentItem>().Any();
    }

    /// <summary>
    /// Deploys a chosen number of units of each selected component into the current view. Missing
    /// units are first added as product clones, after a confirmation that lists them. On cancel
    /// nothing is deployed, and the transaction stays empty.
    /// </summary>
    private void OnAutoDeploy(IEnumerable<object> selectedItems)
    {
        if (selectedItems == null)
        {
            return;
        }

        var items = selectedItems.OfType<ComponentItem>().ToArray();
        if (items.Length == 0)
        {
            return;
        }

        var data = new AutoDeployViewModel(items);

        if (NavigationService.Current.NavigateTo(data, false).GetValueOrDefault())
        {
            string actionName = Core.Helper.GetActionName(ResourceValue<string>.GetValue("AutoDeploy"), items.Select(i => i.Item));
            using (Model.ActionStack.BeginTransaction(actionName))
            {
                var missingProducts = new List<Tuple<ComponentItem, int>>();
                foreach (var item in data.ComponentItems)
                {
                    // A negative difference is the shortfall. With 1 unused unit and 3 requested,
                    // missing is -2, so two clones are proposed.
                    var missing = item.GetUnusedQuantity(CurrentView, null) - data.QuantityViewModel.Model;
                    if (missing < 0)
                    {
                        missingProducts.Add(System.Tuple.Create(item, System.Math.Abs(System.Convert.ToInt32(missing))));
                    }
                }

                var addMissingProducts = true;
                if (missingProducts.Count > 0)
                {
                    var args = new MessageBoxData(ResourceValue<string>.GetValue("NeedToAddTheseProducts") + "\n" + missingProducts.ToText(i => $"{Core.Helper.GetCatalogNumberOrName(i.Item1.Item)}: {i.Item2} {ResourceValue<string>.GetValue("Piece_Shortcut")}", "\n"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OKCancel, BradazaMessageBoxImage.Information, BradazaMessageBoxResult.OK);
                    addMissingProducts = NavigationService.Current.ShowMessageBox(args) == BradazaMessageBoxResult.OK;
                }
                if (addMissingProducts)
                {
                    foreach (var item in missingProducts)
                    {
                        for (var j = 0; j < item.Item2; j++)
                        {
                            Model.AddProductClone(item.Item1.Item);
                        }
                    }
                    foreach (var item in data.ComponentItems)
                    {
                        for (var i = 0; i < data.QuantityViewModel.Model; i++)
                        {
                            // Unused nodes are fetched again on each pass, because deploying one
                            // consumes it. When none are left, the pass deploys nothing.
                            var nodes = item.GetUnusedAppearanceNodes(CurrentView, true, null);
                            if (!nodes.IsNullOrEmpty())
                            {
                                CurrentViewViewModel.AutoDeployNode(nodes[0], out var unused);
                            }
                        }
                    }
                }
            }
        }
        data.Clear();
    }

    /// <summary>
    /// Disabled while a cart request is pending and when no webshop page is configured.
    /// </summary>
    private bool OnCanAddToCart(SwitchgearItem switchgearItem)
    {
        var project = Model;
        if (switchgearItem == null || _shopBasketSwitchgearItem != null)
        {
            return false;
        }
        return project != null && !string.IsNullOrEmpty(DeploymentManager.Instance.ServerConfiguration.WebShopPage);
    }

    /// <summary>
    /// Temperature rise is offered only for an enclosure whose cabinet is not the default cabinet.
    /// </summary>
    private bool OnCanTemperatureRiseCalculation(SwitchgearItem switchgearItem)
	{
		var product = switchgearItem?.Cabinet;
		if (product == null)
		{
			return false;
		}
		if (Core.Helper.IsDefaultCabinet(product))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Skips enclosures whose size is zero. Missing calculation data is created; existing data is
	/// recalculated. The calculation view then opens modally.
	/// </summary>
	private void OnTemperatureRiseCalculation(SwitchgearItem switchgearItem)
	{
		if (TypeHelper.IsNull(switchgearItem) || Model == null)
		{
			return;
		}
		if (switchgearItem.GetSwitchgearSize() == Size3.Zero)
		{
			return;
		}

		var calculationData = switchgearItem.CalculationsData;
        if (calculationData == null)
		{
            switchgearItem.CreateTemperatureCalculationData();
			calculationData = switchgearItem.CalculationsData;
		}
		else
		{
            calculationData.Calculate();
        }
        var viewModel = new CalculationViewModel(this, calculationData);
		NavigationService.Current.NavigateTo(viewModel, true);
	}

	/// <summary>
	/// The checks run in order: an enclosure, a scene-node list with at least one Product tag, any
	/// other enumerable holding exactly one ComponentItem, then a single Product.
	/// </summary>
	private bool OnCanShowDetails(object parameter)
	{
		if (parameter is SwitchgearItem)
		{
			return true;
		}
		if (parameter is IList<ISceneNode<Vector2>>)
		{
			return (parameter as IList<ISceneNode<Vector2>>).Any(n => n.Tag is Product);
		}
		if (parameter is IEnumerable)
		{
			return (parameter as IEnumerable).OfType<ComponentItem>().Count() == 1;
		}
		if (parameter is Product)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A cabinet opens the cabinet properties for the enclosure that contains it. Any other
	/// parameter is reduced to one product: a quantity's item, an enclosure's cabinet, a node
	/// list's first tagged product, or a list's first quantity item. The wizard's collection flag
	/// is false only for a direct Product or a node list.
	/// </summary>
	private void OnShowDetails(object parameter)
	{
		if (parameter is Product && Core.Helper.IsCabinet(parameter as Product))
		{
			var switchGearItem = Model.EnclosureItems.FirstOrDefault(i => i.Cabinets.Contains(parameter as Product));
			var data = new CabinetPropertiesWizard.Data(Model, switchGearItem, parameter as Product, false);
			NavigationService.Current.NavigateTo(data, true);
			return;
		}
		var product = parameter;
		var collection = true;
		// Starting as true means an enclosure or a component list is shown as a collection, even
		// though one product is picked.
		if (product is Product)
		{
			collection = false;
		}
		if (product is IItemQuantity<Product, double>)
		{
			product = (product as IItemQuantity<Product, double>).Item;
		}
		else if (product is SwitchgearItem)
		{
			product = (product as SwitchgearItem).Cabinet;
		}
		else if (product is IList<ISceneNode<Vector2>>)
		{
			var item = (product as IList<ISceneNode<Vector2>>).FirstOrDefault(n => n.Tag is Product);
			if (!TypeHelper.IsNull(item))
			{
				product = item.Tag as Product;
			}
			collection = false;
		}
		else if (product is IEnumerable)
		{
			var productQuantity = (product as IEnumerable).OfType<IItemQuantity<Product, double>>().FirstOrDefault();
			if (productQuantity != null)
			{
				product = productQuantity.Item;
			}
		}
        var productToShow = product as Product;
		if (productToShow == null)
		{
			return;
		}

        var productToShowData = new ShowPropertiesWizard.Data(productToShow, collection);

        NavigationService.Current.NavigateTo(productToShowData, true);
    }

    /// <summary>
    /// Starts a copy drag. A ComponentItem drags alone when fewer than two items are selected in
    /// its enclosure; otherwise the whole selection travels as an array. A plain Product is wrapped
    /// in a one-unit ComponentItem of the current enclosure, so it is handled like a component when
    /// entering.
    /// </summary>
    private void OnDragStart(object parameter)
	{
		if (parameter is ComponentItem componentItem)
		{
			var dataContainer = new DataContainer();
			if (componentItem.SwitchgearItem.SelectedItems.Count < 2)
			{
				dataContainer.SetData(parameter.GetType(), parameter);
			}
			else
			{
				var items = componentItem.SwitchgearItem.SelectedItems.ToArray();
				dataContainer.SetData(items.GetType(), items);
			}

			NavigationService.Current.DragStart(dataContainer, DragDropOperation.Copy);
			return;
		}
		if (parameter is SwitchgearItem)
		{
			var dataContainer = new DataContainer(parameter);
			NavigationService.Current.DragStart(dataContainer, DragDropOperation.Copy);
			return;
		}
		if (parameter is Product)
		{
			var product = parameter as Product;
            var component = new ComponentItem(Model.EnclosureItems.Current, null, product, 1);
			var dataContainer = new DataContainer();
			dataContainer.SetData(component.GetType(), component);
			NavigationService.Current.DragStart(dataContainer, DragDropOperation.Copy);
		}
	}

	/// <summary>
	/// Serves as the FindParent predicate that finds a ViewHost showing either a project or its
	/// render window.
	/// </summary>
	private static bool IsProjectViewHost(DependencyObject element)
	{
		var viewModel = (element as LorsaRa.UI.WPF.MVVM.ViewHost)?.ViewModel;
		return viewModel is ProjectViewModel || viewModel is RenderWindowViewModel;
	}

	/// <summary>
	/// Chooses the drag operation and adorner. A Product moves, with a right-side adorner on the
	/// enclosure container. A ComponentItem over a tree row copies, with a top or bottom adorner.
	/// Over a project host it hands off to the current editor's TryStartDrag. Any other target gets
	/// None.
	/// </summary>
	private void OnDragEnter(DragDropEventArgs args)
	{
        var source = args.Source as DependencyObject;
        if (TypeHelper.IsNull(source))
        {
            return;
        }

        if (!TypeHelper.IsNull(args.Data.GetData(typeof(Product)) as Product))
        {
            args.Operation = DragDropOperation.Move;

            var enclosureContainer = source.FindParent(p => p is FrameworkElement && (p as FrameworkElement).Name == "_enclosureContainer") as FrameworkElement;
            if (enclosureContainer != null)
            {
                var adorner = new DnDAdorner(enclosureContainer, DnDAdorner.Placement.Right);
                adorner.Pen = Helper.DragDropPen;
                AdornerManager.Instance.SetAdorner(adorner);
            }
            return;
        }

		var source2 = args.Data.GetData(typeof(ComponentItem)) as ComponentItem;
		if (source2 != null)
		{
			args.Operation = DragDropOperation.Copy;
			var treeViewItem = source.FindParent(p => p is System.Windows.Controls.TreeViewItem) as System.Windows.Controls.TreeViewItem;
			if (treeViewItem != null)
			{
				var target = treeViewItem.DataContext as ComponentItem;
				if (!TypeHelper.IsNull(target))
				{
					ComponentItemCollection items = source2.SwitchgearItem.Items;
					// Positions come from the source's enclosure list. Source 5 over target 2
					// places the adorner on top; source 1 over target 4 places it at the bottom. A
					// target from another enclosure has index -1, which also gives top.
					int sourceIndex = items.IndexOf(source2);
					int targetIndex = items.IndexOf(target);
					DnDAdorner adorner = new DnDAdorner(treeViewItem, sourceIndex > targetIndex ? DnDAdorner.Placement.Top : DnDAdorner.Placement.Bottom);
					adorner.Pen = Helper.DragDropPen;
                    AdornerManager.Instance.SetAdorner(adorner);
					return;
				}
				args.Operation = DragDropOperation.None;
				return;
			}
			// The host of the project (or of its render window), past the current view's own host.
			var viewHost = source.FindParent(IsProjectViewHost) as LorsaRa.UI.WPF.MVVM.ViewHost;
			if (viewHost != null)
			{
				var viewModel = viewHost.ViewModel;
				if (viewModel is ProjectViewModel)
				{
					// While a separate render window is open, the project host does not start the
					// editor drag. The render-window host branch handles it instead.
					if ((viewModel as ProjectViewModel).RenderWindowViewModel == null)
					{
						(viewModel as ProjectViewModel).CurrentViewViewModel.TryStartDrag(new ComponentItem[] { source2 });
					}
					return;
				}
				if (viewModel is RenderWindowViewModel)
				{
					(viewModel as RenderWindowViewModel).ProjectViewModel.CurrentViewViewModel.TryStartDrag(new ComponentItem[] { source2 });
					return;
				}
				args.Operation = DragDropOperation.None;
				return;
			}
			args.Operation = DragDropOperation.None;
			return;
		}
		// An array payload, from a multi-item drag, starts the editor drag only over a project
		// host. Over a render-window host the as-cast is null and nothing happens.
		var array = args.Data.GetData(typeof(object[])) as object[];
		if (array != null)
		{
			var viewHost = source.FindParent(IsProjectViewHost) as LorsaRa.UI.WPF.MVVM.ViewHost;
			if (viewHost != null)
			{
				var viewModel = viewHost.ViewModel as ProjectViewModel;
				if (viewModel != null)
				{
					var components = array.OfType<ComponentItem>();
					viewModel.CurrentViewViewModel.TryStartDrag(components.ToArray());
				}
			}
		}
		else if (args.Data.GetData(typeof(SwitchgearItem)) is SwitchgearItem)
		{
			var enclosureContainer = source.FindParent(p => p is FrameworkElement && (p as FrameworkElement).Name == "_enclosureContainer") as FrameworkElement;
			if (enclosureContainer != null)
			{
                var adorner = new DnDAdorner(enclosureContainer, DnDAdorner.Placement.Right);
				adorner.Pen = Helper.DragDropPen;
                AdornerManager.Instance.SetAdorner(adorner);
			}
		}
		else
		{
			args.Operation = DragDropOperation.None;
		}
	}

	/// <summary>
	/// Applies a drop. A Product on an enclosure makes it current and runs AddProductsToProject. A
	/// ComponentItem on another item of the same group is moved and resorted. An enclosure on a
	/// different enclosure with horizontally combinable cabinets is merged into it. The adorner is
	/// removed and focus restored in every case.
	/// </summary>
	private void OnDragDrop(DragDropData data)
	{
		if (data.Data.ContainsData(typeof(Product)))
		{
			var product = data.Data.GetData(typeof(Product));
			if (data.Item is SwitchgearItem)
			{
				Model.EnclosureItems.Current = data.Item as SwitchgearItem;
				// Wrapping the product in an array makes OnAddProductsToProject use it instead of
				// the catalog selection. The quantity wizard still runs.
				ExecuteCommand("AddProductsToProject", new object[] { product });
			}
		}
		else if (data.Data.ContainsData(typeof(ComponentItem)))
		{
			var component = data.Data.GetData(typeof(ComponentItem)) as ComponentItem;
			if (data.Item is ComponentItem)
			{
				var item2 = data.Item as ComponentItem;
				if (!TypeHelper.IsNull(item2))
				{
					if (component.Group.Equals(item2.Group))
					{
						var items = component.SwitchgearItem.Items;
						int sourceIndex = items.IndexOf(component);
						int targetIndex = items.IndexOf(item2);
						// Both items must be in the source's enclosure list. A target from another
						// enclosure gives -1 and is ignored.
						if (sourceIndex >= 0 && targetIndex >= 0)
						{
							items.Move(sourceIndex, targetIndex);
							component.SwitchgearItem.SortProducts();
						}
					}
				}
			}
		}
		else if (data.Data.ContainsData(typeof(SwitchgearItem)) && data.Item is SwitchgearItem)
		{
			var sourceItem = data.Data.GetData(typeof(SwitchgearItem)) as SwitchgearItem;
			var targetItem = data.Item as SwitchgearItem;
			if (sourceItem != targetItem && Core.Helper.CanCombineCabinets(sourceItem.Cabinet, targetItem.Cabinet, CabinetOrientation.Horizontal))
			{
				var name = ResourceValue<string>.GetValue("Add") + ResourceValue<string>.GetValue("ProductType_Cabinet");
				using (Model.ActionStack.BeginTransaction(name))
				{
					// The source enclosure's three scenes are emptied before its cabinets are
					// appended to the target and the source enclosure is removed. All of this
					// happens inside one action-stack transaction.
					sourceItem.Model.Children.ClearOneByOne();
					sourceItem.Scheme.Children.ClearOneByOne();
					sourceItem.ThreePoleScheme.Children.ClearOneByOne();
					foreach (var product in sourceItem.Cabinets)
					{
						targetItem.AddCabinet(product, -1);
					}
					Model.EnclosureItems.Remove(sourceItem);
				}
			}
		}
		AdornerManager.Instance.RemoveAdorner();
		Focus();
	}

    private void OnDragLeave(DragDropEventArgs args)
    {
        AdornerManager.Instance.RemoveAdorner();
    }

    private void OnDragOver(DragDropEventArgs args)
    {
        // Each drag-over event goes to the current editor's snapper. Before Clear has run, an
        // editor is always available here.
        CurrentViewViewModel.UpdateSnapper(args);
    }

    private void OnCancel()
	{
		// The null-conditional call lets Cancel do nothing once Clear has removed the editors.
		CurrentViewViewModel?.ExecuteCommand("Cancel", null);
	}

	/// <summary>
	/// Enabled only when there are at least two enclosures, the parameter is the current one, and
	/// it is not the last. With three enclosures, index 1 passes and index 2 does not.
	/// </summary>
	private bool OnCanSelectNextEnclosure(SwitchgearItem switchgearItem)
	{
		if (Model == null || Model.EnclosureItems.Count < 2)
		{
			return false;
		}
		if (Model.EnclosureItems.Current != switchgearItem)
		{
			return false;
		}
		return Model.EnclosureItems.CurrentIndex < Model.EnclosureItems.Count - 1;
	}

	private void OnSelectNextEnclosure(SwitchgearItem switchgearItem)
	{
		Model.EnclosureItems.CurrentIndex += 1;
	}

	/// <summary>
	/// Looks only at the first selected ComponentItem. Items whose product carries the is-component
	/// flag cannot be replaced.
	/// </summary>
	private bool OnCanReplaceComponentItem(object obj)
	{
		if (!(obj is IEnumerable enumerable))
		{
			return false;
		}

        var selectedComponentItem = enumerable.OfType<ComponentItem>().FirstOrDefault();
		if (selectedComponentItem == null)
		{
			return false;
		}
		if (selectedComponentItem.Item.Value<bool>(Core.Helper.IsComponentProperty))
		{
			return false;
		}

        return true;
    }

    private void OnReplaceComponentItem(object obj)
	{
        if (!(obj is IEnumerable enumerable))
        {
            return;
        }

        var selectedComponentItem = enumerable.OfType<ComponentItem>().FirstOrDefault();
        if (selectedComponentItem == null)
        {
            return;
        }

        var catalogNumber = selectedComponentItem.Item.Value<string>(Core.Helper.CatalogNumberProperty);

		// Replacement candidates exclude products with the same catalog number and all cabinets.
		var condition = new PredicateCondition<Product>(p =>
		{
			if (string.Equals(catalogNumber, p.Value<string>(Core.Helper.CatalogNumberProperty)))
			{
				return false;
			}
			if (Core.Helper.IsCabinet(p))
			{
				return false;
			}

			return true;
		});
		var data = new ComponentReplaceWizard.Data(this, selectedComponentItem.SwitchgearItem, selectedComponentItem, condition);

		NavigationService.Current.NavigateTo(data, true);

		// Positions are recomputed after the modal wizard closes, whatever it returned.
		RecomputeComponentPositions();
	}

	/// <summary>
	/// Works from scene nodes instead of component items. The first node must carry a Product that
	/// is neither flagged as a component nor a cabinet.
	/// </summary>
	private bool OnCanReplaceComponent(object obj)
	{
		if (!(obj is IEnumerable enumerable))
		{
			return false;
		}

		var relevantNode = enumerable.OfType<ISceneNode<Vector2>>().FirstOrDefault();
		if (relevantNode == null)
		{
			return false;
		}

		if (!(relevantNode.Tag is Product product))
		{
			return false;
		}
		if (product.Value<bool>(Core.Helper.IsComponentProperty))
		{
			return false;
		}
		if (Core.Helper.IsCabinet(product))
		{
			return false;
		}

		return true;
	}
    
    private void OnReplaceComponent(object parameter)
	{
        if (!(parameter is IEnumerable enumerable))
        {
            return;
        }

        var relevantNode = enumerable.OfType<ISceneNode<Vector2>>().FirstOrDefault();
        if (relevantNode == null)
        {
            return;
        }
        
        if (!(relevantNode.Tag is Product product))
        {
            return;
        }

        // Always targets the current enclosure, not the enclosure that owns the node.
        var inputData = new ComponentReplaceWizard.Data(this, Model.EnclosureItems.Current, product);
		NavigationService.Current.NavigateTo(inputData, true);
		
		RecomputeComponentPositions();
    }

	private void RecomputeComponentPositions()
	{
        // Does nothing when there is no current enclosure, but Model itself must be set.
        Model.EnclosureItems.Current?.RecomputeComponentPositions();
    }

    /// <summary>
    /// Decides which drafted products restart phase numbering at 0. Placeholder rectangles are
    /// collected from the cabinet symbols in use. If any rectangle is narrow, every product whose
    /// sorted node's X2 position changes from the previous node's starts a new phase count. No
    /// placeholders means an empty set.
    /// </summary>
    private HashSet<Product> GetResetPhaseProducts(List<ISceneNode<Vector2>> relevantNodes)
    {
        // A placeholder counts as narrow when its width holds at most this many default-width
        // components, within a 0.001 tolerance.
        const int placeholderMinimalCount = 16;

        var result = new HashSet<Product>();
        var cabinetSymbols = new List<ISceneNode<Vector2>>();
        var lastX = 0.0;

        foreach (var cabinet in Model.EnclosureItems.Current.Cabinets)
        {
            // Collects the front-view symbols of every cabinet in the current enclosure. The next
            // loop adds any scene nodes that carry placeholder rectangles.
            Helper.AddSceneNodeAppearances(cabinet, ProjectView.Model, cabinetSymbols);
        }

        // add cabinet place holders
        foreach (var cabinetPlaceHolder in FrontViewViewModel.Editor.Scene.Children)
        {
            if (cabinetPlaceHolder.DP.Contains(Helper.ComponentPlaceHoldersProperty))
            {
                cabinetSymbols.Add(cabinetPlaceHolder);
            }
        }

        if (Model.EnclosureItems.Current.HasMultipleCabinets)
        {
            // remove cabinets which contain none of the relevant nodes
            var relevantNodeBoundings = relevantNodes.Select(n => n.GlobalBoundingBox).NonNull().ToArray();
            // With several cabinets, symbols without a bounding box or touching none of the
            // drafted nodes are dropped. Only the cabinets actually used decide the reset rule.
            cabinetSymbols.Remove(n =>
            {
                var cabinetBoundingBox = n.GlobalBoundingBox;
                if (cabinetBoundingBox == null)
                {
                    return true;
                }
                return !relevantNodeBoundings.Any(nb => nb.Intersects(cabinetBoundingBox, 0.001));
            });
        }

        // collect the component place holders of the cabinets
        var forbiddenPlaces = new List<Rectangle>();
        foreach (var cabinetFrontViewSymbol in cabinetSymbols)
        {
            var forbidden = cabinetFrontViewSymbol.Value<Rectangle[]>(Helper.ComponentPlaceHoldersProperty);
            // Appends each remaining symbol's placeholder rectangles. Symbols without any
            // contribute nothing.
            if (!forbidden.IsNullOrEmpty()) forbiddenPlaces.Add(forbidden);
        }

        if (forbiddenPlaces.Count == 0) 
            return result;

        // Width is twice the half-width divided by the default component width. A half-width of
        // 144 over a default width of 18 gives 16, which is narrow enough to trigger resets.
        if (forbiddenPlaces.Select(p =>p.HalfSize.Width*2/Helper.DefaultComponentWidth).Any(c => c < placeholderMinimalCount + 0.001))
        {
            for (int i = 0; i < relevantNodes.Count; i++)
            {
                var node = relevantNodes[i];
                var x = node.GlobalBoundingBox.Position.X2;
                // Walks the nodes in the comparer order set before the call. Positions 10, 10.05
                // and 50 add only the third node's product, because 10.05 lies within the 0.09
                // tolerance of 10.
                if (i == 0)
                {
                    lastX = x;
                }
                else if (!DoubleHelper.Equal(lastX, x, 0.09))
                {
                    lastX = x;
                    result.Add(node.Tag as Product);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Exports the enclosure's components sorted by model position. An export dialog first chooses
    /// product types and a save dialog then picks the path. Only the filtered products are written,
    /// using the position-and-memo columns. A null enclosure or empty data exports nothing.
    /// </summary>
    private void OnExportPositionsToExcel(SwitchgearItem switchgearItem)
    {
		var data = switchgearItem?.FlatComponentsSortedByModelPosition;
		if (data.IsNullOrEmpty())
		{
			return;
		}

		try
		{
            var exportViewModel = new ExcelExportViewModel(data);
            if (NavigationService.Current.NavigateTo(exportViewModel, false).GetValueOrDefault())
            {
                var saveResult = NavigationService.Current.ShowSaveDialog(new SaveDialogData(null, "Excel (*.xlsx)|*.xlsx", Model.Name.CurrentOrDefault(), null));
                if (string.IsNullOrEmpty(saveResult?.Path))
                {
                    return;
                }
                var products = ExcelExportViewModel.FilterProducts(data, exportViewModel.ExportedProductTypes);
                using (OpenDocumentHelper.CreateDocument(saveResult.Path, ResourceValue<string>.GetValue("ComponentsWithPositions"), out var workbookPart, out var worksheet))
                {
                    ExportToExcel(workbookPart, worksheet, products, Core.Helper.ProductsWithPositionAndMemoProperties2);
                }
                if (System.Windows.Application.Current != null)
                {
                    OpenDocumentHelper.Open(saveResult.Path);
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.Instance.AddException(ex);

			var args = new MessageBoxData(ResourceValue<string>.GetValue("ExcelExportFailed"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Error, BradazaMessageBoxResult.None);
			NavigationService.Current.ShowMessageBox(args);
        }
	}

	/// <summary>
	/// Reacts only when the navigation reports the render window that is currently open. That
	/// window is cleared and forgotten, and the handler detaches itself.
	/// </summary>
	private void OnNavigated(object sender, NavigatedEventArgs e)
	{
		if (e.ViewModel is RenderWindowViewModel renderWindowViewModel && renderWindowViewModel == RenderWindowViewModel)
		{
			renderWindowViewModel.Clear();
			RenderWindowViewModel = null;
			NavigationService.Current.Navigated -= OnNavigated;
		}
	}

	/// <summary>
	/// Writes headers in row 1 starting at column A and one item per row from row 2. Each property
	/// fills the next column. A null value leaves its cell empty but still advances the column, so
	/// values stay aligned: with three properties and a null second value, A and C are filled.
	/// </summary>
	private static void ExportToExcel(WorkbookPart workBookPart, Worksheet workSheet, IEnumerable<object> groupedItems, IList<IProperty> properties)
	{
		var columnName = "A";
		OpenDocumentHelper.GenerateStyleSheet(workBookPart);
		OpenDocumentHelper.AddHeaders(workSheet, properties, 1, columnName);
		uint rowIndex = 2;
		foreach (var item in groupedItems)
		{
			var cellColumn = columnName;
			foreach (var property in properties)
			{
				var value = property[item, null];
				if (TypeHelper.IsNull(value))
				{
					cellColumn = OpenDocumentHelper.NextColumnName(cellColumn);
					continue;
				}
				var cell = OpenDocumentHelper.GetCell(workSheet, rowIndex, cellColumn);
				// The catalog-number column becomes a hyperlink built from the row's product. That
				// requires each item to be a product-quantity pair.
				if (property.Name == "Item.CatalogNumber")
				{
					OpenDocumentHelper.SetCellValueToHyperlink((item as ItemQuantity<Product, double>).Item, cell, workBookPart, workSheet.WorksheetPart);
				}
				else
				{
					OpenDocumentHelper.SetValue(cell, value);
				}
				cellColumn = OpenDocumentHelper.NextColumnName(cellColumn);
			}
			rowIndex++;
		}
		// Column definitions cover exactly as many columns as there are properties, starting at
		// the first.
		OpenDocumentHelper.GenerateColumns(workSheet, 1, properties.Count);
	}

    /// <summary>
    /// The product kinds the scheme drafting works with: MCBs, RCCBs, RCCB/MCB sets, main fuses and
    /// terminals that need a scheme.
    /// </summary>
    private static bool ShouldUseForAutomaticSchemeDrafting(Product tag)
    {
        return Core.Helper.IsMCB(tag)
            || Core.Helper.IsRCCB(tag)
            || Core.Helper.IsRCCBMCBSet(tag)
            || Core.Helper.IsMainFuse(tag)
            || SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(tag);
    }

    /// <summary>
    /// Looks for an exact catalog-number match in the main catalog first. Only when that fails does
    /// it match by current name, and only among imported products. Null is returned when neither
    /// matches.
    /// </summary>
    private static Product FindProduct(
        List<Product> products,
        List<Product> importedProducts,
        (string, string) catalogNumberAndName)
    {
        var productFound = products.FirstOrDefault(p => p.Value<string>(Core.Helper.CatalogNumberProperty) == catalogNumberAndName.Item1);
        
        // if the CatalogNumber is not updated yet, search by name
        if (productFound == null)
        {
            productFound = importedProducts.FirstOrDefault(p => p.Name?.Current == catalogNumberAndName.Item2);
        }

        return productFound;
    }

    /// <summary>
    /// Finds symbols inside a cabinet's front-view drawing that stand for draftable content
    /// products. Matching uses the text child tagged "ARTICLE_NUMBER". If the cabinet already has a
    /// parented appearance in the target view, nothing is done.
    /// </summary>
    private static void ProcessCabinetFrontViewSymbol(Product cabinet, ISceneNode<Vector2> cabinetFrontViewSymbol, ProjectView projectView, List<ISceneNode<Vector2>> relevantNodes)
    {
        var appearances = new List<ISceneNode<Vector2>>();
        Core.Helper.AddSceneNodeAppearances(cabinet, projectView, appearances);
        if (appearances.Any(n => n.Parent != null))
        {
            return;
        }

        // Each matched product is removed from this set. With two children showing the same number
        // and one matching product, only the first child is tagged.
        var contentProducts = new HashSet<Product>(cabinet.AllContent(1d).Select(i => i.Item));
        foreach (var child in cabinetFrontViewSymbol.Children)
        {
            var catalogNumberNode = child.Children.OfType<TextNode<Vector2>>().FirstOrDefault(n => object.Equals(n.Tag, "ARTICLE_NUMBER"));
            var catalogNumber = catalogNumberNode?.Value;
            if (string.IsNullOrEmpty(catalogNumber))
            {
                continue;
            }
            // The symbol text is compared with each content product's catalog number, or its name
            // when it has none.
            var product = contentProducts.FirstOrDefault(p => Core.Helper.GetCatalogNumberOrName(p) == catalogNumber);
            if (product != null && ShouldUseForAutomaticSchemeDrafting(product))
            {
                // The tag is set inside a suppress-change-notifications scope on the child node.
                using (child.SuppressChangeNotifications(null))
                {
                    child.Tag = product;
                }
                relevantNodes.Add(child);
                contentProducts.Remove(product);
            }
        }
    }

}

/// <summary>
/// The view type of a project.
/// </summary>
public enum ProjectView
{
    /// <summary>
    /// Front view of switchgear components,
    /// </summary>
    Model,
    /// <summary>
    /// Three pole diagram editor.
    /// </summary>
    ThreePoleScheme,
    /// <summary>
    /// One pole diagram editor.
    /// </summary>
    Scheme
}
