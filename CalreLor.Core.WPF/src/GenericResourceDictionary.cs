/*
 * Event handlers for the controls in this resource dictionary. Each handler finds its context from
 * the sender: a CatalogsContainer in a Tag, an item in a DataContext, an ancestor reached through
 * the visual tree, or the application-wide CalreLorInitialization instance. Catalog property
 * tables get their grouping when initialized, and a context menu whose group and product entries
 * are rebuilt on every opening. Column fitting runs in two one-shot steps: Loaded hooks a column
 * header's SizeChanged, and that event then sizes the first column. Report entries move the
 * current ReportViewer to the page that shows them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorsaRa.Data;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.PropertyDefinitions;
using LorsaRa.Math;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Project;

namespace CalreLor.Core.WPF
{
	public partial class GenericResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// Maps a property table's Name to the catalog it shows. Both "FavoritedProductCatalog" and
		/// "_userProductCatalogTable" resolve to the favorited catalog. A null container or an
		/// unknown name gives null instead of throwing; only a null or empty name throws.
		/// </summary>
		private CatalogBase FindCatalogByPropertyTableName(string name, CatalogsContainer catalogsContainer)
		{
			if (string.IsNullOrEmpty(name))
				throw new InvalidOperationException("property table name is null or empty");

			if (name == "ProductCatalog")
				return catalogsContainer?.ProductCatalog;

			if (name == "FavoritedProductCatalog")
				return catalogsContainer?.FavoritedProductCatalog;

			if (name == "_userProductCatalogTable")
				return catalogsContainer?.FavoritedProductCatalog;

			return null;
		}

		/// <summary>
		/// Double-clicking an item confirms the selection through the CatalogsContainer stored in
		/// the enclosing ListBox's Tag, the same command that Return triggers in OnPreviewKeyDown.
		/// </summary>
		private void OnListBoxItemDoubleClicked(object sender, RoutedEventArgs e)
		{
			var listBox = LorsaRa.UI.WPF.Helper.FindParent<ListBox>(sender as ListBoxItem);
			var catalogsContainer = listBox.Tag as CatalogsContainer;
			catalogsContainer.ExecuteCommand("SelectedItemsConfirmed");
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Marking the event handled stops Return from reaching other handlers, such as a
				// default button, before the selection is confirmed.
				e.Handled = true;

				var element = sender as FrameworkElement;
				var catalogsContainer = element.Tag as CatalogsContainer;
				catalogsContainer.ExecuteCommand("SelectedItemsConfirmed");
			}
		}

		/// <summary>
		/// Accepts the hosting dialog: setting DialogResult to true before Close makes ShowDialog
		/// return true.
		/// </summary>
		private void OnProxyOkButtonClicked(object sender, RoutedEventArgs e)
		{
			var win = LorsaRa.UI.WPF.Helper.FindParent<Window>(sender as Button);
			if (!LorsaRa.Common.TypeHelper.IsNull(win))
			{
				win.DialogResult = true;
				win.Close();
			};
		}

		private void OnBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var border = sender as Border;
			var item = border.DataContext as SwitchgearItem;
			// Clicking a switchgear border makes its item the current enclosure of the project
			// that the ProjectsViewModel reports as current.
			var project = LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.GetCurrentProject() as Project.Project;
			project.EnclosureItems.Current = item;
		}

		private void OnTreeViewExContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var elem = sender as TreeViewEx;
			// Points the menu's DataContext at the tree itself, so menu bindings resolve against
			// the control rather than against the item under the pointer.
			elem.ContextMenu.DataContext = elem;
		}

		private void OnTreeViewExMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A right-click first selects the tree item under the pointer, so the context menu
			// acts on that item. A click on empty space leaves the selection as it was.
			var tvi = LorsaRa.UI.WPF.Helper.FindParent<TreeViewItem>(e.OriginalSource as DependencyObject);
			if (tvi != null)
				tvi.IsSelected = true;
		}

		private void PropertyTable_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var table = sender as PropertyTable;
			var contextMenu = table.ContextMenu;
			if (contextMenu == null)
				return;

			// remove old dynamic items
			{
				contextMenu.DataContext = table.SelectedItems;
				if (contextMenu.Items.Count > 0)
				{
					// Scans from the end and stops at the first entry that is not a tagged
					// MenuItem, so only the trailing run of tagged entries is removed. Static menu
					// entries must therefore stay before all dynamic ones.
					for (int i = contextMenu.Items.Count - 1; i >= 0; i--)
					{
						var menuItem = contextMenu.Items[i] as MenuItem;
						if (menuItem == null)
							break;

						if (!object.Equals(menuItem.Tag, UserProductCatalog.UserGroupTag))
							break;

						contextMenu.Items.RemoveAt(i);
					}
				}
			}

			// create new dynamic items
			var addToGroupMenuItem = new MenuItem()
			{
				Header = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddProductsToGroup"),
				Tag = UserProductCatalog.UserGroupTag,
			};

			// Adds one submenu entry per user group, each passing its group as the parameter of
			// the container's AddProductsToGroup command. The separator is added only when at
			// least one such group exists.
			foreach (var group in DataSource.Instance.Query<Group>())
			{
				if (Helper.IsUserGroup(group))
				{
					var menuItem = new MenuItem()
					{
						Header = LorsaRa.Common.Collections.Helper.CurrentOrDefault(group.Name),
						Command = LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.Commands.FirstOrDefault("AddProductsToGroup"),
						CommandParameter = group,
					};
					addToGroupMenuItem.Items.Add(menuItem);
				}
			}
			if (addToGroupMenuItem.Items.Count > 0)
				addToGroupMenuItem.Items.Add(new Separator());
			// The custom-group entry calls the same command but sets no CommandParameter.
			var addCustomGroupMenuItem = new MenuItem()
			{
				Command = LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.Commands.FirstOrDefault("AddProductsToGroup"),
				Header = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddCustomGroup"),
				Icon = new Image() { Source = IconProvider.Instance.GetIcon("Add", 16) },
			};
			addToGroupMenuItem.Items.Add(addCustomGroupMenuItem);
			table.ContextMenu.Items.Add(addToGroupMenuItem);

			// Only the user-catalog table gets a Remove entry, and it is tagged so the next
			// opening strips it.
			if (table.Name == "_userProductCatalogTable")
			{
				var removeMenuItem = new MenuItem()
				{
					Command = LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer.Commands.FirstOrDefault("RemoveProductsFromGroup"),
					Header = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Remove"),
					Icon = new Image() { Source = IconProvider.Instance.GetIcon("Remove", 16) },
					Tag = UserProductCatalog.UserGroupTag
				};
				table.ContextMenu.Items.Add(removeMenuItem);
			}

			// The projects' ShowDetails, AddToFavorited and RemoveFromFavorited act on the table's
			// selected products; tagged like the entries above, so the next opening strips them too.
			foreach (var commandName in new[] { "ShowDetails", "AddToFavorited", "RemoveFromFavorited" })
			{
				var command = LorsaRa.Common.AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Commands.FirstOrDefault(commandName);
				table.ContextMenu.Items.Add(new MenuItem()
				{
					Header = command.Text,
					Command = command,
					CommandParameter = table.SelectedItems,
					Tag = UserProductCatalog.UserGroupTag
				});
			}
		}

		/// <summary>
		/// Grouping is set up only once, while the table has none. Four GroupsGroupDescription
		/// levels are added, each built on the catalog resolved from the table's Name and the
		/// container in its Tag.
		/// </summary>
		private void OnPropertyTableInitialized(object sender, EventArgs e)
		{
			var propertyDataGrid = sender as PropertyTable;
			var groupDescriptions = propertyDataGrid.GroupDescriptions;
			if (groupDescriptions.Count == 0)
			{
				var catalogsContainer = propertyDataGrid.Tag as CatalogsContainer;
				var catalog = FindCatalogByPropertyTableName(propertyDataGrid.Name, catalogsContainer);

				groupDescriptions.Add(new GroupsGroupDescription(catalog));
				groupDescriptions.Add(new GroupsGroupDescription(catalog));
				groupDescriptions.Add(new GroupsGroupDescription(catalog));
				groupDescriptions.Add(new GroupsGroupDescription(catalog));
			}
		}

		/// <summary>
		/// Variant of the handler above for tables grouped by a single UserGroupGroupDescription
		/// level.
		/// </summary>
		private void OnPropertyTableInitialized2(object sender, EventArgs e)
		{
			var propertyDataGrid = sender as PropertyTable;
			var groupDescriptions = propertyDataGrid.GroupDescriptions;
			if (groupDescriptions.Count == 0)
			{
				var catalogsContainer = propertyDataGrid.Tag as CatalogsContainer;
				var catalog = FindCatalogByPropertyTableName(propertyDataGrid.Name, catalogsContainer);

				groupDescriptions.Add(new UserGroupGroupDescription(catalog));
			}
		}

		private void OnConnectionStatusControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// XOR with true flips the flag on every click.
			DeploymentManager.Instance.SearchUsingWebService ^= true;
		}

		private void OnVerticalSplitterMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicking the splitter resets the first column of its grid to Auto, so the
			// column fits its content again.
			var grid = LorsaRa.UI.WPF.Helper.FindParent<Grid>(sender as GridSplitter);
			if (grid != null)
			{
				var colDef = grid.ColumnDefinitions[0];
				colDef.Width = GridLength.Auto;
			}
		}

		private void OnTreeViewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				var elem = sender as TreeViewEx;
				// Delete passes the tree's selected items to RemoveAll on the nearest ancestor
				// ProjectViewModel. Without such an ancestor, nothing happens.
				var projectsViewModel = LorsaRa.UI.WPF.MVVM.Helper.FindParentViewModel<CalreLor.Core.Project.ProjectViewModel>(sender as TreeView);
				if (projectsViewModel != null)
					projectsViewModel.ExecuteCommand("RemoveAll", elem.SelectedItems);
			}
		}

		void WebBrowser_Loaded(object sender, RoutedEventArgs e)
		{
			var wb = sender as System.Windows.Controls.WebBrowser;
			// The browser navigates only when its DataContext is a Uri. Clearing Source on unload
			// drops the loaded page.
			if (wb.DataContext is System.Uri)
				wb.Navigate(wb.DataContext as System.Uri);
		}

		void WebBrowser_UnLoaded(object sender, RoutedEventArgs e)
		{
			var wb = sender as System.Windows.Controls.WebBrowser;
			wb.Source = null;
		}

		private void OnPropertyTableLoaded(object sender, RoutedEventArgs e)
		{
			var pd = sender as PropertyTable;
			if (pd == null)
				return;

			// Unsubscribing makes this run once per table. The last column header is hooked so
			// that OnHeaderSizeChanged can fit the first column once the headers have a size.
			pd.Loaded -= OnPropertyTableLoaded;

			var lastColumnHeader = LorsaRa.UI.WPF.Helper.AllChildrenWithLeafFilter(pd, (dobj) =>
			{
				return dobj is System.Windows.Controls.Primitives.DataGridColumnHeader;
			}).OfType<System.Windows.Controls.Primitives.DataGridColumnHeader>().LastOrDefault();
			if (lastColumnHeader == null)
				return;

			lastColumnHeader.SizeChanged += OnHeaderSizeChanged;
		}

		private void OnPropertyTableLoaded2(object sender, RoutedEventArgs e)
		{
			var pd = sender as PropertyTable;
			if (pd == null)
				return;

			pd.Loaded -= OnPropertyTableLoaded2;

			var headers = LorsaRa.UI.WPF.Helper.AllChildrenWithLeafFilter(pd, (dobj) =>
			{
				return dobj is System.Windows.Controls.Primitives.DataGridColumnHeader;
			}).OfType<System.Windows.Controls.Primitives.DataGridColumnHeader>().ToArray();

			// Works like OnPropertyTableLoaded, but hooks the fourth header, and only when more
			// than three headers exist.
			if (headers.Length > 3)
				headers[3].SizeChanged += OnHeaderSizeChanged;
		}

		private void OnHeaderSizeChanged(object sender, SizeChangedEventArgs e)
		{
			var header = sender as System.Windows.Controls.Primitives.DataGridColumnHeader;
			if (header == null)
				return;

			// Runs once per header. It stretches column 0 to fill the width the other columns
			// leave, minus 50. Example: a table 800 wide with other columns of 300 and 200 gives
			// column 0 a width of 800 - 500 - 50 = 250.
			header.SizeChanged -= OnHeaderSizeChanged;

			var pd = LorsaRa.UI.WPF.Helper.FindParent<PropertyTable>(header);
			if (pd == null)
				return;

			double width = 0;
			for (int colIndex = 1; colIndex < pd.Columns.Count; colIndex++)
				width += pd.Columns[colIndex].ActualWidth;

			pd.Columns[0].Width = pd.ActualWidth - width - 50;
		}

		/// <summary>
		/// Collects a ComponentItem's ancestors by following Parent, nearest first, without the
		/// item itself. Anything that is not a ComponentItem gives an empty list.
		/// </summary>
		private List<object> FindParents(object item)
		{
			var list = new List<object>();
			var componentItem = item as ComponentItem;
			while (componentItem != null)
			{
				componentItem = componentItem.Parent;
				if (componentItem != null)
					list.Add(componentItem);
			}
			return list;
		}

		private void OnReportSettingsItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var itemUIElement = sender as FrameworkElement;
			if (itemUIElement == null)
				return;

			// Clicking a report settings entry moves the viewer to the page that shows that report
			// item.
			var item = itemUIElement.DataContext as CalreLor.Core.Report.Item;
			if (LorsaRa.Common.TypeHelper.IsNull(item))
				return;

			NavigateToItem(item);
		}

		private void NavigateToItem(CalreLor.Core.Report.Item item)
		{
			var viewer = LorsaRa.UI.WPF.Reports.ReportViewer.Current;
			if (viewer == null)
				return;

			var report = viewer.Report;
			if (report == null)
				return;

			var template = report.Template;
			if (template == null)
				return;

			var p2d = template.PageIndexToDataContexts;
			// Nothing happens while the report is busy or when no page mapping exists.
			if (p2d.Count == 0 || viewer.Report.IsBusy())
				return;

			int pageIndex = -1;
			// A page matches when its first data context is a string equal to the item's Id, and
			// its page number is the key plus 1. The first match is kept unless a later one lies
			// past MasterPageNumber, in which case that one wins. Example: matches at keys 2 and 7
			// with MasterPageNumber 5 give 3 first, then 8, so the viewer goes to page 8.
			foreach (var entry in p2d)
			{
				if (entry.Value.Count > 0)
				{
					if (entry.Value[0] is string && string.Equals((string)entry.Value[0], item.Id))
					{
						if (pageIndex == -1)
							pageIndex = entry.Key + 1;

						if (entry.Key + 1 > viewer.MasterPageNumber)
						{
							pageIndex = entry.Key + 1;
							break;
						}
					}
				}
			}
			if (pageIndex > -1)
				viewer.GoToPage(pageIndex);
		}
	}
}
