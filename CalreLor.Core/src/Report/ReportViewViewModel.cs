/*
 * Extends the library report view with a list of report sections, the Items of ReportSettingsData.
 * The user can reorder them by drag and drop, turn them all on or off, and edit two of them.
 * DragStart wraps the item for a Move, DragEnter draws a line above or below the hovered row,
 * DragDrop moves the dragged item to the target's index, and DragLeave or the drop clears the
 * line. Edit opens a dialog seeded from ReportSettings and writes back only when the dialog
 * returns true.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.Reports;
using CalreLor.Core.Project;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalreLor.Core.Report
{
    public class ReportViewViewModel : LorsaRa.UI.WPF.Reports.ReportViewViewModel, IDragDropTarget
    {
        public ReportViewViewModel(ReportViewer reportViewer)
            :base(reportViewer, ReportViewer.GetDefaultPrinterName(), true)
        {
        }

        public RelayCommand<DragDropEventArgs> DragEnterCommand { get; private set; }
        public RelayCommand<DragDropEventArgs> DragLeaveCommand { get; private set; }
        public RelayCommand<DragDropData> DragDropCommand { get; private set; }
        public RelayCommand<DragDropEventArgs> DragOverCommand { get; private set; }


        /// <summary>
        /// Turns a WPF drag event into DragDropData. The target Item is taken from the DataContext
        /// of the element under the pointer, and the index is passed as -1. It returns null when
        /// the source is not a FrameworkElement or the data holds no Item, and marks the event
        /// handled only when it accepts.
        /// </summary>
        public DragDropData CreateDragDropData(EventArgs e)
        {
            DragEventArgs args = e as DragEventArgs;
            FrameworkElement elem = args.OriginalSource as FrameworkElement;
            if (elem == null)
            {
                return null;
            }
            if (args.Data.GetDataPresent(typeof(Item)))
            {
                DataContainer data = args.Data.Convert();
                args.Handled = true;
                return new DragDropData(data, elem.DataContext as Item, -1);
            }
            else
            {
                return null;
            }
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            // Only these four commands are kept in properties so the view can bind to them.
            // DragStart, SelectAll, SelectNone and Edit are reached by name.
            DragEnterCommand = Commands.Add<DragDropEventArgs>(OnDragEnter, null, "DragEnter", "DragEnter");
            DragLeaveCommand = Commands.Add<DragDropEventArgs>(OnDragLeave, null, "DragLeave", "DragLeave");
            DragDropCommand = Commands.Add<DragDropData>(OnDragDrop, null, "DragDrop", "DragDrop");
            DragOverCommand = Commands.Add<DragDropEventArgs>(OnDragOver, null, "DragOver", "DragOver");
            Commands.Add<object>(OnDragStart, null, "DragStart", "DragStart");
            Commands.Add(OnSelectAll, null, "SelectAll", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SelectAll"));
            Commands.Add(OnSelectNone, null, "SelectNone", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SelectNone"));
            Commands.Add<Item>(OnEdit, OnCanEdit, "Edit", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Edit"));

        }

        private void OnDragStart(object parameter)
        {
            // Only Item parameters start a drag, and only as a Move.
            if(parameter is Item item)
            {
                NavigationService.Current.DragStart(new DataContainer(parameter), DragDropOperation.Move);
            }
        }

        private void OnDragEnter(DragDropEventArgs args)
        {
            if (!(args.OriginalSource is FrameworkElement fe))
            {
                return;
            }
            // The adorner is attached to the nearest enclosing Grid rather than to the inner
            // element the pointer happens to hit.
            if (!(fe is Grid))
            {
                fe = fe.FindParent<Grid>();
            }
            if(fe == null)
            {
                return;
            }
            Item item = args.Data.GetData(typeof(Item)) as Item;
            if (item != null)
            {
                args.Operation = DragDropOperation.Move;
                var items = (ReportSettings as ReportSettingsData).Items;
                // fromIndex is the hovered row and toIndex is the dragged item. Dragging index 4
                // over row 1 gives Top, matching where Move will place it (before the old row 1).
                // Dragging index 1 over row 4 gives Bottom.
                var fromIndex = items.IndexOf(fe.DataContext as Item);
                var toIndex = items.IndexOf(item);
                DnDAdorner.Placement placement = DnDAdorner.Placement.Bottom;
                if(fromIndex < toIndex)
                {
                    placement = DnDAdorner.Placement.Top;
                }
                // Hovering over the dragged item itself draws no indicator.
                if (fromIndex != toIndex)
                {
                    DnDAdorner adorner = new DnDAdorner(fe, placement);
                    adorner.Pen = Helper.DragDropPen;
                    AdornerManager.Instance.SetAdorner(adorner);
                }
            }
        }

        private void OnDragDrop(DragDropData data)
        {
            if (data.Data.ContainsData(typeof(Item)))
            {
                if (data.Item is Item item)
                {
                    // If ReportSettings is not ReportSettingsData or has no items, nothing moves,
                    // but the adorner is still cleared below.
                    var items = (ReportSettings as ReportSettingsData)?.Items;
                    if (items?.Count > 0)
                    {
                        var dragItem = data.Data.GetData(typeof(Item)) as Item;
                        if (dragItem.IsNull())
                        {
                            return;
                        }
                        var dragIndex = items.IndexOf(dragItem);
                        var targetIndex = items.IndexOf(item);
                        // The dragged item is taken from its old index and placed at the target's
                        // index, shifting the items in between.
                        items.Move(dragIndex, targetIndex);
                    }
                }
            }
            // The indicator is removed on every drop, including drops that moved nothing.
            AdornerManager.Instance.RemoveAdorner();
        }

        private void OnDragLeave(DragDropEventArgs args)
        {
            AdornerManager.Instance.RemoveAdorner();
        }

        private void OnDragOver(DragDropEventArgs args)
        {
        }

        /// <summary>
        /// Sets IsEnabled on every item. Only items whose value actually changes raise a
        /// notification.
        /// </summary>
        private void OnSelectAll()
        {
            if (!(this.ReportSettings is ReportSettingsData reportSettingsData))
            {
                return;
            }
            foreach (var item in reportSettingsData.Items)
            {
                item.IsEnabled = true;
            }
        }

        private void OnSelectNone()
        {
            if (!(this.ReportSettings is ReportSettingsData reportSettingsData))
            {
                return;
            }
            foreach (var item in reportSettingsData.Items)
            {
                item.IsEnabled = false;
            }
        }

        private bool OnCanEdit(Item item)
        {
            // Only the "ComponentsWithPositions" and "Model" sections have an edit dialog. A null
            // item gives false.
            return item?.Id == "ComponentsWithPositions" || item?.Id == "Model";
        }

        private void OnEdit(Item item)
        {
            // The project comes from the current project view model. Without a project or
            // ReportSettings, there is nothing to seed the dialogs, so the method returns.
            var project = CalreLorInitialization.Instance?.ProjectsViewModel?.CurrentProjectViewModel?.Model as Project.Project;
            if(project == null || this.ReportSettings == null)
            {
                return;
            }
            if (item?.Id == "ComponentsWithPositions")
            {
                var products = new System.Collections.Generic.List<Product>();
                // Components are gathered from every enclosure, with those excluded from the
                // positions table removed, so the dialog offers only product types that can appear
                // in the table.
                foreach (SwitchgearItem switchgearItem in project.EnclosureItems)
                {
                    var componentList = switchgearItem.FlatComponentList;
                    SwitchgearItem.RemoveComponentsForPositionsTable(componentList);
                    products.AddRange(componentList);
                }
                var allProductTypes = ExcelExportViewModel.GetProductTypes(products);
                // The stored selection may be null. PositionsTableViewModel then preselects every
                // available type.
                var selectedProductTypes = this.ReportSettings.Value<ProductType[]>(Helper.PositionsTableProductTypesProperty);
                var componentOrder = this.ReportSettings.Value<PositionTableOrder>(Helper.PositionsTableProductOrderProperty);
                var vm = new PositionsTableViewModel(allProductTypes, selectedProductTypes, componentOrder);
                // Settings change only when the dialog closes through SaveAndClose. Cancel leaves
                // them as they were.
                if(NavigationService.Current.NavigateTo(vm) == true)
                {
                    this.ReportSettings.SetValue(Helper.PositionsTableProductTypesProperty, vm.SelectedProductTypes.ToArray());
                    this.ReportSettings.SetValue(Helper.PositionsTableProductOrderProperty, vm.ComponentOrder);
                }
            }
            else if(item?.Id == "Model")
            {
                // The orientation dialog starts from the stored orientation and writes its Model
                // back only on true.
                var vm = new FrontViewOrientationViewModel() { WindowTitle = ResourceValue<string>.GetValue("Orientation")};
                vm.Model = this.ReportSettings.Value<LorsaRa.Common.Reports.PageOrientation > (Helper.FrontViewOrientationProperty);
                if (NavigationService.Current.NavigateTo(vm) == true)
                {
                    this.ReportSettings.SetValue(Helper.FrontViewOrientationProperty, vm.Model);
                }
            }
        }
    }
}
