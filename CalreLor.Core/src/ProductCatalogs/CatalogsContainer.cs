/*
 * A view model that puts four product catalogs (database, imported, favorited and user-defined)
 * behind one selection, one search menu and one set of named commands. The constructor builds the
 * catalogs, gives each the same auto-load flag and extra filter condition, starts their data
 * sources, and subscribes to the favorited catalog and the search menu. SelectedItems points at
 * whichever catalog's selection the search menu last switched on, and most commands act on it.
 * Import and export move products between .db files and the imported-products store, while the
 * group commands edit user-defined groups and then reload the user catalog. Clear cancels, closes
 * and nulls every catalog, so after it the catalog properties return null.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.UI.WPF;
using LorsaRa.Products;
using LorsaRa.UI.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CalreLor.Core.ProductCatalogs
{
    /// <summary>
    /// View Model.
    /// </summary>
    public class CatalogsContainer : SimpleViewModelBase<object>, IDragDropTarget
    {
        #region Fields
        /// <summary>
        /// Starts as the database catalog's selection collection, is switched by
        /// OnSearchMenuPropertyChanged to another catalog's collection, and becomes null when no
        /// search source is active.
        /// </summary>
        private IEnumerable<Product> _selectedItems;

        /// <summary>
        /// The four catalog fields are set once in the constructor and set to null in Clear.
        /// </summary>
        private ProductCatalog _productCatalog;

        private ImportedProductCatalog _importedProductCatalog;

        private FavoritedProductCatalog _favoritedProductCatalog;

        private UserProductCatalog _userProductCatalog;

        /// <summary>
        /// Width of the outer grid's first column, saved when the search column is collapsed to
        /// zero and put back when it gets a non-zero width again.
        /// </summary>
        private GridLength _columnWidth;

        private SearchMenu _searchMenu;

        /// <summary>
        /// Pushed to all four catalogs by SetAdditionalCondition; null passes null to each catalog.
        /// </summary>
        private ICondition<Product> _additionalCondition;

        /// <summary>
        /// Both busy flags are raised before and lowered after their async work, and OnCanExport
        /// reads the export flag.
        /// </summary>
        private bool _isExporting;

        private bool _isImporting;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CatalogsContainer class.
        /// </summary>
        /// <param name="autoLoadItems">Indicates whether the items should be loaded automatically.</param>
        /// <param name="additionalCondition">Additional condition in order to filter out products.</param>
        public CatalogsContainer(bool autoLoadItems, ICondition<Product> additionalCondition = null)
        {
            // Each catalog is fully configured (auto-load flag, condition) before any
            // InitDataSource call, so the data sources start with their final settings.
            _productCatalog = new ProductCatalog();
            _importedProductCatalog = new ImportedProductCatalog();
            _favoritedProductCatalog = new FavoritedProductCatalog();
            // The user catalog is built with the favorited catalog's SelectedItems object, so the
            // two catalogs are tied to the same selection reference.
            _userProductCatalog = new UserProductCatalog(_favoritedProductCatalog.SelectedItems);

            _productCatalog.AutoLoadItems = autoLoadItems;
            _importedProductCatalog.AutoLoadItems = autoLoadItems;
            _favoritedProductCatalog.AutoLoadItems = autoLoadItems;
            _userProductCatalog.AutoLoadItems = autoLoadItems;

            // The field is written directly rather than through the property, so the
            // property-change path does not run here; the catalogs get the condition from the
            // explicit SetAdditionalCondition call below.
            _additionalCondition = additionalCondition;
            RegisterSubChange(true, _additionalCondition, "AdditionalCondition");
            SetAdditionalCondition(additionalCondition);

            // Data sources are initialised only after the condition and auto-load flag are in
            // place.
            _productCatalog.InitDataSource();
            _importedProductCatalog.InitDataSource();
            _favoritedProductCatalog.InitDataSource();
            _userProductCatalog.InitDataSource();

            // Keeps the user catalog's text filter in step with the favorited catalog's; Clear
            // removes this handler.
            _favoritedProductCatalog.PropertyChanged += OnFavoritedProductCatalogPropertyChanged;

            // The database catalog's selection is the one active until the search menu switches
            // sources.
            _selectedItems = _productCatalog.SelectedItems;

            // The search menu starts with a star-sized column; OnSearchMenuPropertyChanged reacts
            // to its flags and width.
            _searchMenu = new SearchMenu(new GridLength(1, GridUnitType.Star));
            _searchMenu.PropertyChanged += OnSearchMenuPropertyChanged;
        }
        #endregion

        #region Events
        /// <summary>
        /// Fires if the selection was confirmed.
        /// </summary>
        public event EventHandler SelectionConfirmed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets the selected items.
        /// </summary>
        public IEnumerable<Product> SelectedItems
        {
            // Holds a catalog's own selection reference, not a copy.
            get { return _selectedItems; }
            // The change flag compares references only, so a different collection with the same
            // products still counts as a change, while assigning the same object again does not.
            set { SetValue(nameof(SelectedItems), !ReferenceEquals(_selectedItems, value), value, ref _selectedItems); }
        }

        /// <summary>
        /// Gets whether an Export is running.
        /// </summary>
        public bool IsExporting
        {
            get { return _isExporting; }
            // The setter is private; only OnExport toggles it, around the file write.
            private set { SetValue(nameof(IsExporting), !(_isExporting == value), value, ref _isExporting); }
        }

        /// <summary>
        /// Gets whether an Import is running.
        /// </summary>
        public bool IsImporting
        {
            get { return _isImporting; }
            // The setter is private; only OnImport toggles it, around reading and storing.
            private set { SetValue(nameof(IsImporting), !(_isImporting == value), value, ref _isImporting); }
        }

        /// <summary>
        /// Gets the filtermenu.
        /// </summary> 
        public SearchMenu SearchMenu => _searchMenu;

        /// <summary>
        /// Gets/Sets an additional condition in order to filter out products.
        /// </summary>
        public ICondition<Product> AdditionalCondition
        {
            get { return _additionalCondition; }
            // The catalogs receive the new condition in DoOnPropertyChanged when it runs for this
            // property name; the setter itself only stores and reports the value.
            set { SetValue(nameof(AdditionalCondition), !ReferenceEquals(_additionalCondition, value), value, ref _additionalCondition); }
        }

        /// <summary>
        /// Gets the ProductCatalog.
        /// </summary>
        public ProductCatalog ProductCatalog => _productCatalog;

        /// <summary>
        /// Gets the ImportedProductCatalog
        /// </summary>
        public ImportedProductCatalog ImportedProductCatalog => _importedProductCatalog;

        /// <summary>
        /// Gets the FavoritedProductCatalog
        /// </summary>
        public FavoritedProductCatalog FavoritedProductCatalog => _favoritedProductCatalog;

        /// <summary>
        /// Gets the UserProductCatalog.
        /// </summary>
        public UserProductCatalog UserProductCatalog => _userProductCatalog;

        /// <summary>
        /// Gets the drag enter command.
        /// </summary>
        public RelayCommand<DragDropEventArgs> DragEnterCommand => Commands.FirstOrDefault("DragEnter") as RelayCommand<DragDropEventArgs>;

        /// <summary>
        /// Gets the drag leave command.
        /// </summary>
        public RelayCommand<DragDropEventArgs> DragLeaveCommand => Commands.FirstOrDefault("DragLeave") as RelayCommand<DragDropEventArgs>;

        /// <summary>
        /// Gets the drag drop command.
        /// </summary>
        public RelayCommand<DragDropData> DragDropCommand => Commands.FirstOrDefault("DragDrop") as RelayCommand<DragDropData>;

        /// <summary>
        /// Gets the drag over command.
        /// </summary>
        public RelayCommand<DragDropEventArgs> DragOverCommand => Commands.FirstOrDefault("DragOver") as RelayCommand<DragDropEventArgs>;
        #endregion

        #region Methods
        /// <summary>
        /// Creates the DragDropData.
        /// </summary>
        /// <param name="e">Drag and Drop event.</param>
        /// <returns>DragDropData, otherwise null.</returns>
        public DragDropData CreateDragDropData(EventArgs e)
        {
            // Expects a WPF DragEventArgs, whose original source is the element under the pointer.
            DragEventArgs dragEventArgs = e as DragEventArgs;
            DependencyObject source = dragEventArgs.OriginalSource as System.Windows.DependencyObject;

            // Drags that start from no dependency object produce no data.
            if (source == null)
            {
                return null;
            }

            // Only drags carrying a Product produce DragDropData; any other payload returns null.
            if (dragEventArgs.Data.GetDataPresent(typeof(Product)))
            {
                DataContainer dataContainer = LorsaRa.UI.WPF.MVVM.Helper.Convert(dragEventArgs.Data);

                // Walks up the parents of the element under the pointer to the first
                // FrameworkElement whose Tag is a Group, so a drop anywhere inside a group's
                // visual targets that group.
                FrameworkElement frameworkElement = LorsaRa.UI.WPF.Helper.FindParent(source, p => (p is FrameworkElement) && (p as FrameworkElement).Tag is Group) as FrameworkElement;

                if (frameworkElement != null)
                {
                    // The event is marked handled in both Product paths so outer elements do not
                    // process the same drop again.
                    dragEventArgs.Handled = true;
                    return new DragDropData(dataContainer, frameworkElement.Tag as Group);
                }
                dragEventArgs.Handled = true;
                // Built without a group. When its Item is not a Group, OnDragDrop passes null, and
                // OnAddProductsToGroup then asks for the name of a new group.
                return new DragDropData(dataContainer);
            }
            return null;
        }

        /// <summary>
        /// Clears all registered views, commands and properties.
        /// </summary>
        public override void Clear()
        {
            // Teardown order: loading is cancelled first, then closable data sources are closed,
            // then sources and items are detached, the user cache is emptied, the fields are
            // nulled, and the base clears its commands and views last.
            _productCatalog.Cancel();
            _importedProductCatalog.Cancel();
            _favoritedProductCatalog.Cancel();
            _userProductCatalog.Cancel();

            (_productCatalog.DataSource as LorsaRa.Data.IDataSourceClosable)?.Close();
            (_importedProductCatalog.DataSource as LorsaRa.Data.IDataSourceClosable)?.Close();
            (_favoritedProductCatalog.DataSource as LorsaRa.Data.IDataSourceClosable)?.Close();
            (_userProductCatalog.DataSource as LorsaRa.Data.IDataSourceClosable)?.Close();

            // Data sources are nulled only after any closable ones were closed.
            _productCatalog.DataSource = null;
            _importedProductCatalog.DataSource = null;
            // The forwarding handler is removed before the favorited catalog's source and items
            // are dropped, so the catalog no longer refers back to this container.
            _favoritedProductCatalog.PropertyChanged -= OnFavoritedProductCatalogPropertyChanged;
            _favoritedProductCatalog.DataSource = null;
            _userProductCatalog.DataSource = null;

            _productCatalog.Items = null;
            _importedProductCatalog.Items = null;
            _favoritedProductCatalog.Items = null;
            _userProductCatalog.Items = null;

            // The user catalog's cache is emptied separately because nulling Items does not do it
            // here.
            _userProductCatalog.ItemsCache.Clear();

            _productCatalog = null;
            _importedProductCatalog = null;
            _favoritedProductCatalog = null;
            _userProductCatalog = null;

            // Runs after the catalogs are gone; from this point the catalog properties return
            // null.
            base.Clear();
        }

        /// <summary>
        /// Gets the names of the used user defined product groups.
        /// </summary>
        /// <returns>Names of the used user defined groups.</returns>
        public string[] GetUsedUserGroupsName()
        {
            // With no loaded user items, an empty array is returned rather than null.
            if(UserProductCatalog.Items == null)
            {
                return new string[0];
            }

            // Takes the groups of every user-catalog product, with no IsUserGroup filter, uses
            // each group's current name, drops null names and removes duplicates. Example:
            // products with groups [A, B] and [A] give ["A", "B"].
            return UserProductCatalog.Items.SelectMany(p => p.Groups).Select(g => g.Name.CurrentOrDefault()).NonNull().Distinct().ToArray();
        }
      
        /// <summary>
        /// Gets the used user defined product groups.
        /// </summary>
        /// <returns>Used user defined groups.</returns>
        public Group[] GetUsedUserGroups()
        {
            // With no loaded user items, an empty array is returned rather than null.
            if (UserProductCatalog.Items == null)
            {
                return new Group[0];
            }

            // No de-duplication: a group shared by two products appears twice, and all of each
            // product's groups are included.
            return UserProductCatalog.Items.SelectMany(p => p.Groups).ToArray();
        }

        /// <summary>
        /// Registers the commands.
        /// </summary>
        protected override void InitCommands()
        {
            // Each registration pairs an execute handler with an optional can-execute check under
            // a name. That name is the key that CanExecuteCommand and the Drag…Command properties
            // look up, and the label comes from resources.
            Commands.Add(OnClear, null, "Clear", ResourceValue<string>.GetValue("Clear"), null);
            Commands.Add(OnImport, null, "Import", ResourceValue<string>.GetValue("Import"), null);
            Commands.Add(OnExport, OnCanExport, "Export", ResourceValue<string>.GetValue("Export"), null);
            Commands.Add(OnClear, null, "Clear", ResourceValue<string>.GetValue("Clear"), null);
            Commands.Add<object>(OnSelectedItemsConfirmed, null, "SelectedItemsConfirmed", ResourceValue<string>.GetValue("AddProductsToProject"), null);
            Commands.Add<object>(OnAddCustomProduct, null, "AddCustomProduct", ResourceValue<string>.GetValue("AddCustomProduct"), null);
            Commands.Add(OnEdit, OnCanEdit, "Edit", ResourceValue<string>.GetValue("Edit"), null);
            Commands.Add(OnRemove, OnCanRemove, "Remove", ResourceValue<string>.GetValue("Remove"), null);
            Commands.Add<Group>(OnRemoveGroup, OnCanRemoveGroup, "RemoveGroup", ResourceValue<string>.GetValue("Remove"), null);
            Commands.Add<object>(OnEditGroup, OnCanEditGroup, "EditGroup", ResourceValue<string>.GetValue("Edit"), null);
            Commands.Add(OnAddCustomGroup, OnCanAddCustomGroup, "AddCustomGroup", ResourceValue<string>.GetValue("AddCustomGroup"), null);
            Commands.Add<Group>(OnAddProductsToGroup, OnCanAddProductsToGroup, "AddProductsToGroup", ResourceValue<string>.GetValue("AddProductsToGroup"), null);
            Commands.Add<object>(OnRemoveProductsFromGroup, OnCanRemoveProductsFromGroup, "RemoveProductsFromGroup", ResourceValue<string>.GetValue("Remove"), null);
            // The drag commands use literal labels instead of resource lookups.
            Commands.Add<object>(OnStartDrag, null, "DragStart", "DragStart", null);
            Commands.Add<DragEventArgs>(OnDragEnter, null, "DragEnter", "DragEnter", null);
            Commands.Add<DragEventArgs>(OnDragLeave, null, "DragLeave", "DragLeave", null);
            Commands.Add<DragDropData>(OnDragDrop, null, "DragDrop", "DragDrop", null);
            Commands.Add<DragEventArgs>(OnDragOver, null, "DragOver", "DragOver", null);
        }
        #endregion

        #region PropertyChanged Event
        /// <summary>
        /// Called when a property has been changed.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="newValue">New value of the property. In order to have the type safe do not use dynamic.</param>
        /// <param name="oldValue">Old value of the property. In order to have the type safe do not use dynamic.</param>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base handling runs first, then the new condition is forwarded to the catalogs.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(AdditionalCondition))
            {
                // A value that is not an ICondition<Product> becomes null, which clears the
                // condition in every catalog.
                SetAdditionalCondition(newValue as ICondition<Product>);
            }
        }
        #endregion

        #region Other
        /// <summary>
        /// Sets a additional condition in order to filter out products.
        /// </summary>
        /// <param name="condition">Additional condition to set.</param>
        private void SetAdditionalCondition(ICondition<Product> condition)
        {
            // The same condition instance goes to all four catalogs.
            ProductCatalog.AdditionalCondition = condition;
            FavoritedProductCatalog.AdditionalCondition = condition;
            ImportedProductCatalog.AdditionalCondition = condition;
            UserProductCatalog.AdditionalCondition = condition;
        }

        /// <summary>
        /// Executes the Clear command.
        /// </summary>
        private void OnClear()
        {
            // The user catalog's filter is not reset directly; it follows the favorited catalog's
            // TextFilter through OnFavoritedProductCatalogPropertyChanged.
            ProductCatalog.TextFilter = null;
            ImportedProductCatalog.TextFilter = null;
            FavoritedProductCatalog.TextFilter = null;

            // Without a view host, only the filters are reset and focus is left unchanged.
            ViewHost viewHost = LorsaRa.UI.WPF.Helper.FindViewHost(this);

            if (viewHost != null)
            {
                // The text boxes are looked up by element name inside the view host; a missing
                // name gives null and is skipped.
                TextBox searchTextBox = LorsaRa.UI.WPF.Helper.FindChild(viewHost, "_searchTextBox") as TextBox;
                TextBox searchImportedProductsTextBox = LorsaRa.UI.WPF.Helper.FindChild(viewHost, "_searchImportedProductsTextBox") as TextBox;
                TextBox searchFavoritedProductsTextBox = LorsaRa.UI.WPF.Helper.FindChild(viewHost, "_searchFavoritedProductsTextBox") as TextBox;

                // Each visible box takes focus in turn, so when several are visible, the favorited
                // box, checked last, keeps focus.
                if (searchTextBox != null && searchTextBox.IsVisible)
                {
                    searchTextBox.Focus();
                }

                if (searchImportedProductsTextBox != null && searchImportedProductsTextBox.IsVisible)
                {
                    searchImportedProductsTextBox.Focus();
                }

                if (searchFavoritedProductsTextBox != null && searchFavoritedProductsTextBox.IsVisible)
                {
                    searchFavoritedProductsTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Executes the SelectedItemsConfirmed command.
        /// </summary>
        /// <param name="parameter">Unused.</param>
        private void OnSelectedItemsConfirmed(object parameter)
        {
            // The parameter is ignored; listeners read SelectedItems themselves.
            SelectionConfirmed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes the AddCustomProduct command.
        /// </summary>
        /// <param name="parameter">Product for edit.</param>
        private void OnAddCustomProduct(object parameter)
        {
            // A parameter that is not a Product passes null to the wizard data; the wizard opens
            // as a modal navigation.
            CustomProductWizard.Data data = new CustomProductWizard.Data(ResourceValue<string>.GetValue("AddCustomProduct"), parameter as Product);
            NavigationService.Current.NavigateTo(data, true);
        }

        /// <summary>
        /// Executes the Import command.
        /// </summary>
        private async void OnImport()
        {
            // Only .db files are offered, and exactly one chosen path is accepted; a cancelled
            // dialog or several files return without importing.
            string[] paths = NavigationService.Current.ShowOpenDialog(new OpenDialogData(ResourceValue<string>.GetValue("Import"), "*.db|*.db"));

            if (paths == null || paths.Length != 1)
            {
                return;
            }

            // Set before the try block and cleared after it, so it returns to false after both
            // success and a logged failure.
            IsImporting = true;

            try
            {
                // The file is read off the calling flow through ProcessAsync; the product reader
                // setup is registered before Query so products are read with it.
                IQueryable<Product> queryableProducts = await LorsaRa.Common.Helper.ProcessAsync(paths[0], f =>
                {
                    using (CompressedXmlDataSource dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Compressed, f))
                    {
                        dataSource.Reader.Initializators.Add(new Action<IReader>(Helper.SetupProductsDataSourceReaders));
                        return dataSource.Query<Product>();
                    }
                });

                // Every product from the query is stored into the imported-products store, which
                // is disposed after the loop.
                if(!TypeHelper.IsNull(queryableProducts))
                {
                    using (DataSourceWritable dataSource = new ImportedProductsDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed))
                    {
                        foreach (Product product in queryableProducts)
                        {
                            dataSource.Store(product);
                        }
                    }
                } 
            }
            catch(Exception exception)
            {
                // Failures are logged and shown as a message box instead of being rethrown from
                // this async void handler.
                ApplicationLog.Instance.AddException(exception);
                NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("ProductImportFailed"));
            }

            // The imported catalog is refreshed whether or not the import succeeded.
            ImportedProductCatalog.Refresh();

            IsImporting = false;
        }

        /// <summary>
        /// Checks whether the export command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanExport()
        {
            // Export needs no running export, a finished load of the imported catalog, and at
            // least one imported item; null Items counts as empty.
            return !IsExporting && !ImportedProductCatalog.IsLoadingItems && !ImportedProductCatalog.Items.IsNullOrEmpty();
        }

        /// <summary>
        /// Executes the Export command.
        /// </summary>
        private async void OnExport()
        {
            // Proposes a file named "export" with a .db filter in the user's desktop folder.
            SaveDialogData data = new SaveDialogData(ResourceValue<string>.GetValue("Export"), "*.db|*.db", "export", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            SaveDialogResult dialogResult = NavigationService.Current.ShowSaveDialog(data);

            // A null result means the dialog was cancelled.
            if (TypeHelper.IsNull(dialogResult))
            {
                return;
            }

            // OnCanExport is evaluated again after the dialog, and a false result shows the
            // export-failed message without writing anything.
            if(!CanExecuteCommand("Export"))
            {
                NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("FailedToExportCustomProducts"));
                return;
            }

            List<Product> products = null;

            // With no selection, every imported product is exported; otherwise only the selection
            // from whichever catalog is active. Example: five imported products and nothing
            // selected gives a list of five.
            if(SelectedItems.IsNullOrEmpty())
            {
                products = new List<Product>(_importedProductCatalog.Items);
            }
            else
            {
                products = SelectedItems.ToList();
            }

            // Set only after the product list is built; cleared after the try block even when the
            // write fails.
            IsExporting = true;

            try
            {
                // ProcessAsync hands the chosen path and the product list to the lambda.
                await LorsaRa.Common.Helper.ProcessAsync(dialogResult.Path, (path, p) =>
                {
                    using (CompressedXmlDataSource dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed, path))
                    {
                        // Existing content at the target is removed first, so the file ends up
                        // holding only this export.
                        dataSource.RemoveAll();
                        dataSource.Reader.Initializators.Add(new Action<IReader>(Helper.SetupProductsDataSourceReaders));

                        // Writer setup is applied before any product is stored.
                        Helper.SetupProductsDataSourceWriters(dataSource);

                        foreach (Product product in p)
                        {
                            dataSource.Store(product);
                        }
                    }
                    // The lambda's result is not used by the caller.
                    return true;
                }, products);
            }
            catch(Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
                NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("FailedToExportCustomProducts"));
            }

            IsExporting = false;
        }

        /// <summary>
        /// Checks whether the remove command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanRemove()
        {
            // Any non-empty selection enables Remove.
            return !SelectedItems.IsNullOrEmpty();
        }

        /// <summary>
        /// Executes the Remove command.
        /// </summary>
        private void OnRemove()
        {
            // Only an explicit No cancels; every other result goes on to remove.
            if (NavigationService.Current.ShowMessageBox(ResourceValue<string>.GetValue("RemoveItemQuestion"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question) == BradazaMessageBoxResult.No)
            {
                return;
            }

            // Each selected product is removed from the imported-products store, which is disposed
            // before the refresh.
            using (DataSourceWritable dataSource = new ImportedProductsDataSource(CompressedXmlDataSource.WriteFormat.Uncompressed))
            {
                foreach (var selectedItem in SelectedItems)
                {
                    dataSource.Remove(selectedItem);
                }
            }

            // Refreshes the imported catalog of the application-wide container instance rather
            // than this instance's field.
            AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.ImportedProductCatalog.Refresh();
        }

        /// <summary>
        /// Checks whether the remove product group command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanRemoveGroup(Group group)
        {
            // Only user groups can be removed.
            return group != null && Helper.IsUserGroup(group);
        }

        /// <summary>
        /// Executes the remove product group command.
        /// </summary>
        private void OnRemoveGroup(Group group)
        {
            // A null group returns before the confirmation is shown.
            if(TypeHelper.IsNull(group))
            {
                return;
            }

            if (NavigationService.Current.ShowMessageBox(ResourceValue<string>.GetValue("RemoveItemQuestion"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question) == BradazaMessageBoxResult.No)
            {
                return;
            }

            // The group is removed from the shared data source, and the user catalog is reloaded
            // to show it.
            DataSource.Instance.RemoveUserDefinedGroup(group);
            UserProductCatalog.LoadItems();
        }

        /// <summary>
        /// Checks whether the edit product group command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanEditGroup(object parameter)
        {
            // The parameter must be a Group and also a user group.
            return parameter is Group && Helper.IsUserGroup(parameter as Group);
        }

        /// <summary>
        /// Executes the edit product group command.
        /// </summary>
        private void OnEditGroup(object parameter)
        {
            Group group = parameter as Group;

            if (TypeHelper.IsNull(group))
            {
                return;
            }

            NameInputViewModel nameInputViewModel = new NameInputViewModel(ResourceValue<string>.GetValue("EditCustomGroup"), true);

            // Existing names of all groups on user products are passed to the name dialog.
            nameInputViewModel.UsedGroupNames = GetUsedUserGroupsName();

            // NavigateTo returns a nullable bool; both null and false count as cancel.
            if (!NavigationService.Current.NavigateTo(nameInputViewModel, true).GetValueOrDefault())
            {
                return;
            }

            // Renames the group object in place with a culture-independent name; no data source
            // call or reload follows here.
            group.Name = new InvariantValue<string>(nameInputViewModel.GroupName);
        }

        /// <summary>
        /// Checks whether the add custom product group command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanAddCustomGroup()
        {
            // Adding a group waits until the user catalog has finished loading.
            return !_userProductCatalog.IsLoadingItems;
        }

        /// <summary>
        /// Executes the add custom product group command.
        /// </summary>
        private void OnAddCustomGroup()
        {
            NameInputViewModel nameInputViewModel = new NameInputViewModel(ResourceValue<string>.GetValue("AddCustomGroup"));
            if(_userProductCatalog.Items != null)
            {
                // The same name list as GetUsedUserGroupsName, built inline; it stays unset when
                // the user catalog has no items.
                nameInputViewModel.UsedGroupNames = _userProductCatalog.Items.SelectMany(p => p.Groups).Select(g => g.Name.CurrentOrDefault()).NonNull().Distinct().ToArray();
            }

            if (!NavigationService.Current.NavigateTo(nameInputViewModel, true).GetValueOrDefault())
            {
                return;
            }

            // Besides storing the group, an empty placeholder product is added for it.
            // OnAddProductsToGroup deletes a group's empty products before adding real ones and
            // skips products flagged with IsEmptyProductProperty.
            Group group = Helper.CreateUserGroup(nameInputViewModel.GroupName);

            DataSource.Instance.AddUserDefinedGroup(group);
            DataSource.Instance.AddEmptyProduct(group);
            UserProductCatalog.LoadItems();
        }

        /// <summary>
        /// Checks whether the edit custom product command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanEdit()
        {
            // Exactly one selected product enables Edit; Count enumerates the whole selection.
            return SelectedItems != null && SelectedItems.Count() == 1;
        }

        /// <summary>
        /// Executes the edit custom product command.
        /// </summary>
        private void OnEdit()
        {
            if(SelectedItems == null)
            {
                return;
            }

            // Only the first product is edited, matching the single-item rule in OnCanEdit.
            Product product = SelectedItems.FirstOrDefault();

            if(TypeHelper.IsNull(product))
            {
                return;
            }

            CustomProductWizard.Data data = new CustomProductWizard.Data(ResourceValue<string>.GetValue("Edit"), product);
            NavigationService.Current.NavigateTo(data, true);
        }

        /// <summary>
        /// Checks whether the add products to group command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanAddProductsToGroup(Group parameter)
        {
            // The group parameter does not affect the check; only a non-empty selection and a
            // finished user-catalog load matter.
            return !SelectedItems.IsNullOrEmpty() && !_userProductCatalog.IsLoadingItems;
        }

        /// <summary>
        /// Executes the add products to group command.
        /// </summary>
        /// <param name="group">Target group; if null, a new user group is created.</param>
        private void OnAddProductsToGroup(Group group)
        {
            // Returns without asking anything when nothing is selected.
            if(SelectedItems.IsNullOrEmpty())
            {
                return;
            }

            // A null group, from the command or from a drop outside any group, triggers the name
            // dialog and creates and stores a new user group.
            if (TypeHelper.IsNull(group))
            {
                NameInputViewModel nameInputViewModel = new NameInputViewModel(ResourceValue<string>.GetValue("AddCustomGroup"));
                if (_userProductCatalog.Items != null)
                {
                    nameInputViewModel.UsedGroupNames = GetUsedUserGroupsName();
                }
                

                if (!NavigationService.Current.NavigateTo(nameInputViewModel, true).GetValueOrDefault())
                {
                    return;
                }

                group = Helper.CreateUserGroup(nameInputViewModel.GroupName);
                DataSource.Instance.AddUserDefinedGroup(group);
                // The dialog's view model is cleared once its name has been read.
                nameInputViewModel.Clear();
            }
            
            // Placeholder products of the target group are deleted before real products are added.
            DataSource.Instance.DeleteEmptyProducts(group);

            foreach (Product selectedItem in SelectedItems)
            {
                // Placeholder products in the selection are skipped completely.
                if (selectedItem.Value<bool>(Helper.IsEmptyProductProperty))
                {
                    continue;
                }

                // Marked as favorited before the membership check, so products already in the
                // group also get the flag.
                selectedItem.SetValue(Helper.IsFavoritedProperty, true);

                // Products already in the target group are otherwise left unchanged.
                if (selectedItem.Groups != null && selectedItem.Groups.Contains(group))
                {
                    continue;
                }

                // A product that is already in another user group is cloned, and the clone gets
                // the target in place of its user groups and is stored; the original keeps its
                // groups. Example: a product in [System, U1] dropped on U2 produces a clone in
                // [System, U2] while the original stays in [System, U1].
                if (selectedItem.Groups != null && selectedItem.Groups.Any(g => Helper.IsUserGroup(g)))
                {
                    Product changedProduct = selectedItem.Clone();
                    changedProduct.Groups = changedProduct.Groups.Where(g => !Helper.IsUserGroup(g)).Concat(new[] { group }).ToArray();

                    DataSource.Instance.AddProduct(changedProduct);
                    continue;
                }

                // Otherwise the target group is added to the product's own Groups array, creating
                // the array when it is null.
                if (selectedItem.Groups == null)
                {
                    selectedItem.Groups = new[] { group };
                }
                else
                {
                    selectedItem.Groups = selectedItem.Groups.Concat(new[] { group }).ToArray();
                }

                // The changed product is dropped from the user catalog's cache before the reload
                // at the end.
                UserProductCatalog.ItemsCache.Remove(selectedItem);
            }

            UserProductCatalog.LoadItems();
        }

        /// <summary>
        /// Checks whether the remove product from group command can be executed.
        /// </summary>
        /// <returns>True, if it can be executed, otherwise false.</returns>
        private bool OnCanRemoveProductsFromGroup(object parameter)
        {
            // The parameter does not affect the check; any selection enables it.
            return !SelectedItems.IsNullOrEmpty();
        }

        /// <summary>
        /// Executes the remove product from group command.
        /// </summary>
        private void OnRemoveProductsFromGroup(object parameter)
        {
            if (SelectedItems.IsNullOrEmpty())
            {
                return;
            }

            // Strips every user group from each selected product and keeps the other groups,
            // whatever the parameter is. Example: [System, U1, U2] becomes [System]; products with
            // null Groups are skipped.
            foreach (Product selectedItem in SelectedItems)
            {
                if(selectedItem.Groups == null)
                {
                    continue;
                }

                selectedItem.Groups = selectedItem.Groups.Where(g => !Helper.IsUserGroup(g)).ToArray();
            }

            UserProductCatalog.LoadItems();
        }

        /// <summary>
        /// Executes the DragStart command.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        private void OnStartDrag(object parameter)
        {
            // Dragging starts only with a payload and always as a copy operation.
            if (TypeHelper.IsNull(parameter))
            {
                return;
            }

            DataContainer dataContainer = new DataContainer(parameter);
            NavigationService.Current.DragStart(dataContainer, DragDropOperation.Copy);
        }

        /// <summary>
        /// Executes the DragEnter command.
        /// </summary>
        /// <param name="args">Drag event arguments.</param>
        private void OnDragEnter(DragEventArgs args)
        {
            // Drags whose original source is not a dependency object are ignored.
            System.Windows.DependencyObject source = args.OriginalSource as System.Windows.DependencyObject;

            if (TypeHelper.IsNull(source))
            {
                return;
            }

            // Only a Product payload gets the copy effect and, over a group element, an adorner.
            if(!TypeHelper.IsNull(args.Data.GetData(typeof(Product)) as Product))
            {
                args.Effects = DragDropEffects.Copy;

                // Uses the same parent search as CreateDragDropData, so the highlighted element is
                // the group that a drop would target.
                FrameworkElement frameworkElement = LorsaRa.UI.WPF.Helper.FindParent(source, p => (p is FrameworkElement) && (p as FrameworkElement).Tag is Group) as FrameworkElement;

                if (frameworkElement != null)
                {
                    DnDAdorner dnDAdorner = new DnDAdorner(frameworkElement, DnDAdorner.Placement.Inside)
                    {
                        Pen = Helper.DragDropPen
                    };
                    // AdornerManager holds the current adorner, and OnDragLeave removes it.
                    AdornerManager.Instance.SetAdorner(dnDAdorner);
                }
            }
        }

        /// <summary>
        /// Executes the DragLeave command.
        /// </summary>
        /// <param name="args">Drag event arguments.</param>
        private void OnDragLeave(DragEventArgs args)
        {
            // The adorner is removed on every leave, even if none was set.
            AdornerManager.Instance.RemoveAdorner();
            args.Handled = true;
        }

        /// <summary>
        /// Executes the DragDrop command.
        /// </summary>
        /// <param name="parameter">Drag and drop data.</param>
        private void OnDragDrop(DragDropData parameter)
        {
            // A drop outside any group passes null, which makes OnAddProductsToGroup create a new
            // group.
            OnAddProductsToGroup(parameter.Item as Group);
        }

        /// <summary>
        /// Executes the DragOver command.
        /// </summary>
        /// <param name="parameter">Drag event arguments.</param>
        private void OnDragOver(DragEventArgs parameter)
        {
        }

        /// <summary>
        /// Forwards the text filter of the favorited catalog to the user catalog.
        /// </summary>
        private void OnFavoritedProductCatalogPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a TextFilter change is forwarded; other property changes of the favorited
            // catalog are ignored.
            FavoritedProductCatalog favoritedProductCatalog = sender as FavoritedProductCatalog;

            if(e.SinglePropertyName() == nameof(favoritedProductCatalog.TextFilter))
            {
                _userProductCatalog.TextFilter = favoritedProductCatalog.TextFilter;
            }
        }

        /// <summary>
        /// Reacts on changes of the search menu.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSearchMenuPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each source branch runs only when its flag was switched on; switching a flag off
            // falls through to the last branch.
            string propertyName = e.SinglePropertyName();
            
            if(propertyName == nameof(SearchMenu.SearchDatabase) && _searchMenu.SearchDatabase)
            {
                SelectedItems = _productCatalog.SelectedItems;
            }
            else if(propertyName == nameof(SearchMenu.SearchFavoritedProducts) && _searchMenu.SearchFavoritedProducts)
            {
                // Both the favorited and the user catalogs are reloaded each time this source is
                // switched on.
                SelectedItems = _favoritedProductCatalog.SelectedItems;
                _favoritedProductCatalog.LoadItems();
                _userProductCatalog.LoadItems();
            }
            else if (propertyName == nameof(SearchMenu.SearchImportedProducts) && _searchMenu.SearchImportedProducts)
            {
                SelectedItems = _importedProductCatalog.SelectedItems;
                // The imported catalog is loaded only the first time, while its Items are still
                // null.
                if (_importedProductCatalog.Items == null)
                {
                    _importedProductCatalog.LoadItems();
                }
            }
            else if( propertyName == nameof(SearchMenu.SearchColumnWidth))
            {
                // The first Grid inside the view host holds the search column as its second
                // column.
                ViewHost viewHost = LorsaRa.UI.WPF.Helper.FindViewHost(this);
                Grid grid = viewHost != null ? LorsaRa.UI.WPF.Helper.FindChild<Grid>(viewHost, false, false) : null;
                
                if( grid != null)
                {
                    // Removes the second column and appends one with the new width; with exactly
                    // two columns the new one takes index 1 again.
                    grid.ColumnDefinitions.RemoveAt(1);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = _searchMenu.SearchColumnWidth });

                    // The outer grid around the view host is resized to match: its first column
                    // shrinks while the search column is collapsed.
                    grid = LorsaRa.UI.WPF.Helper.FindParent<Grid>(viewHost);
                    if(grid != null)
                    {
                        // A zero width saves the outer first column and narrows it to 30 pixels;
                        // any other width restores the saved value. Example: a 300-pixel column
                        // collapses to 30 and later returns to 300.
                        if (_searchMenu.SearchColumnWidth.Value == 0)
                        {
                            _columnWidth = grid.ColumnDefinitions[0].Width;
                            grid.ColumnDefinitions[0].Width = new GridLength(30);
                        }
                        else
                        {
                            grid.ColumnDefinitions[0].Width = _columnWidth;
                        }
                    }
                }
            }
            else if (_searchMenu.SearchDatabase == false && _searchMenu.SearchFavoritedProducts == false && _searchMenu.SearchImportedProducts == false)
            {
                // Reached when a flag was switched off or another property changed while all three
                // source flags are false; the selection then becomes null, which disables the
                // selection-based commands.
                SelectedItems = null;
            }
        }
        #endregion
    }
}
