/*
 * Edits a page of placed spline-set graphs on one canvas. Each page item gets a
 * GraphsSplineSetsWithAxesEditor child, and its box comes from the item's Origin and Size mapped
 * through the canvas range transforms plus the child's own CanvasMargin. Assigning Page moves the
 * weak property listeners to the new page and rebuilds the children, and axis ranges flow between
 * page and axes in DoCreateItems and Page_PropertyChanged. The place-edit entry in an item's
 * context menu shows a hidden points-editor sub-canvas with three handles (origin corner, opposite
 * corner, center); these are written from the item and, when dragged, write Origin and Size back
 * until the BrowseBack command hides them. Item context menus get a Page submenu inserted at the
 * top, which is rebuilt whenever that menu is reset.
 */
using LorsaRa.Common.Events;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRa.Math.WPF
{
    public class GraphCanvasSplineSetsWithAxesPageEditor : GraphCanvas
    {
        #region DependencyProperties
        /// <summary>
        /// Changes run OnPageChanged, which swaps listeners from the old page to the new one and
        /// rebuilds the item editors.
        /// </summary>
        public static readonly DependencyProperty PageProperty;
        public static readonly DependencyProperty PlaceResizePointStyleProperty;
        public static readonly DependencyProperty PlaceMovePointStyleProperty;
        #endregion

        #region constructor
        /// <summary>
        /// Registers the three dependency properties; only Page has a change callback, while the
        /// two point styles are read when handles are created in SynchronizeItemPlacePoints.
        /// </summary>
        static GraphCanvasSplineSetsWithAxesPageEditor()
        {
            PageProperty = DependencyProperty.Register(nameof(Page),
                                                       typeof(SplineSetsWithAxesPage),
                                                       typeof(GraphCanvasSplineSetsWithAxesPageEditor),
                                                       new UIPropertyMetadata(OnPageChanged));
            PlaceResizePointStyleProperty = DependencyProperty.Register(nameof(PlaceResizePointStyle),
                                                                        typeof(Style),
                                                                        typeof(GraphCanvasSplineSetsWithAxesPageEditor));
            PlaceMovePointStyleProperty = DependencyProperty.Register(nameof(PlaceMovePointStyle),
                                                                      typeof(Style),
                                                                      typeof(GraphCanvasSplineSetsWithAxesPageEditor));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphCanvasSplineSetsWithAxesPageEditor), new FrameworkPropertyMetadata(typeof(GraphCanvasSplineSetsWithAxesPageEditor)));
        }
        /// <summary>
        /// The points editor starts collapsed and shares this canvas's axes, so its handles use the
        /// same data coordinates as the item editors.
        /// </summary>
        public GraphCanvasSplineSetsWithAxesPageEditor()
        {
            _pointsEditor = new GraphCanvasPointsEditor();
            _pointsEditor.Visibility = Visibility.Collapsed;
            _pointsEditor.BindAxes(this);

            // Its context menu gets a Back entry whose command targets this canvas, so the
            // BrowseBack binding registered below ends place editing.
            _pointsEditor.ContextMenu.Items.Add(new Separator { });

            MenuItem backMenuItem = new MenuItem { };
            backMenuItem.Header = Common.Collections.ResourceValue<string>.GetValue("Back");
            backMenuItem.Command = NavigationCommands.BrowseBack;
            backMenuItem.CommandTarget = this;
            _pointsEditor.ContextMenu.Items.Add(backMenuItem);
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnEndPointsEditting));
        }
        #endregion

        #region properties
        public SplineSetsWithAxesPage Page
        {
            get { return (SplineSetsWithAxesPage)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }
        /// <summary>
        /// Exposes the points editor as the only sub-canvas, building a new array on each read.
        /// </summary>
        public override GraphCanvas[] SubCanvases => new GraphCanvas[] { PointsEditor };

        /// <summary>
        /// Auto ranges come from the page; with no page both are null.
        /// </summary>
        public override Common.Containments.IInterval<double>? XAutoRange => Page?.XAutoRange;

        public override Common.Containments.IInterval<double>? YAutoRange => Page?.YAutoRange;

        public Style PlaceResizePointStyle
        {
            get => (Style)GetValue(PlaceResizePointStyleProperty);
            set => SetValue(PlaceResizePointStyleProperty, value);
        }
        public Style PlaceMovePointStyle
        {
            get => (Style)GetValue(PlaceMovePointStyleProperty);
            set => SetValue(PlaceMovePointStyleProperty, value);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clears the edited item first, so an unknown key or a null item value leaves place
        /// editing without a target; otherwise the handles are rebuilt from the item before the
        /// points editor is shown.
        /// </summary>
        public void EditItemPlace(object? itemKey)
        {
            _edittedItem = null;
            if(!Page.Items.ContainsKey(itemKey))
            {
                return;
            }

            _edittedItem = Page.Items[itemKey];
            if (_edittedItem == null)
            {
                return;
            }
            SynchronizeItemPlacePoints(true, null);

            PointsEditor.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Scans child editors for one whose Tag is the key. The comparison is by reference on
        /// object, so the key must be the same instance that CreateItemEditor stored in Tag.
        /// Returns null when no child matches.
        /// </summary>
        public GraphsSplineSetsWithAxesEditor? GetItemEditor(object itemKey)
        {
            GraphsSplineSetsWithAxesEditor editor;
            foreach (UIElement item in this.Children)
            {
                if (item is GraphsSplineSetsWithAxesEditor)
                {
                    editor = item as GraphsSplineSetsWithAxesEditor;
                    if (editor.Tag == itemKey)
                    {
                        return editor;
                    }
                }
            }
            return null;
        }
        #endregion

        #region protected implementation
        protected GraphCanvasPointsEditor PointsEditor => _pointsEditor;
        /// <summary>
        /// Starts from the points editor's margin and widens each side to cover any item editor
        /// sticking out past that canvas edge, but only while the overhang is no deeper than the
        /// editor's own CanvasMargin on that side.
        /// </summary>
        protected override Thickness DoneExtraMargin
        {
            get
            {
                Thickness pointsEditorExtraMargin = PointsEditor.ExtraMarginInternal,
                          itemMargin;
                GraphsSplineSetsWithAxesEditor editor;
                foreach (UIElement child in Children)
                {
                    if (child is GraphsSplineSetsWithAxesEditor)
                    {
                        editor = child as GraphsSplineSetsWithAxesEditor;
                        // Distances from each canvas edge to the editor's edge; a negative value
                        // means the editor extends beyond that edge.
                        itemMargin = new Thickness(Canvas.GetLeft(editor), Canvas.GetTop(editor), 0, 0);
                        itemMargin.Right = ActualWidth - (itemMargin.Left + editor.ActualWidth);
                        itemMargin.Bottom = ActualHeight - (itemMargin.Top + editor.ActualHeight);

                        // Example: Left -8 with CanvasMargin.Left 10 gives 2, so the left margin
                        // grows to at least 8; Left -15 with a margin of 10 gives -5 and is
                        // ignored.
                        if (itemMargin.Left < 0)
                        {
                            if ((itemMargin.Left + editor.CanvasMargin.Left) >= _greaterThenZeroThreshold)
                            {
                                pointsEditorExtraMargin.Left = System.Math.Max(pointsEditorExtraMargin.Left, -itemMargin.Left);
                            }
                        }
                        if (itemMargin.Right < 0)
                        {
                            if ((itemMargin.Right + editor.CanvasMargin.Right) >= _greaterThenZeroThreshold)
                            {
                                pointsEditorExtraMargin.Right = System.Math.Max(pointsEditorExtraMargin.Right, -itemMargin.Right);
                            }
                        }
                        if (itemMargin.Top < 0)
                        {
                            if ((itemMargin.Top + editor.CanvasMargin.Top) >= _greaterThenZeroThreshold)
                            {
                                pointsEditorExtraMargin.Top = System.Math.Max(pointsEditorExtraMargin.Top, -itemMargin.Top);
                            }
                        }
                        if (itemMargin.Bottom < 0)
                        {
                            if ((itemMargin.Bottom + editor.CanvasMargin.Bottom) >= _greaterThenZeroThreshold)
                            {
                                pointsEditorExtraMargin.Bottom = System.Math.Max(pointsEditorExtraMargin.Bottom, -itemMargin.Bottom);
                            }
                        }
                    }
                }
                return pointsEditorExtraMargin;
            }
        }
        protected override void DoPrepareContextMenu()
        {
            // Without a page no page entries are added.
            if(Page == null)
            {
                return;
            }
            var menu = ContextMenu;

            PrepareMenu(menu);
        }
        /// <summary>
        /// After the base items, adds the X and Y range editors for the page and a Background
        /// submenu; also used to fill the Page submenu of each item editor menu.
        /// </summary>
        protected void PrepareMenu(ItemsControl menu)
        {
            base.PrepareMenu(menu);

            MenuItem xRangeEditorMenuItem = GraphsSplineSetsWithAxesEditor.CreateRangeEditorMenuItem(Page, true),
                     yRangeEditorMenuItem = GraphsSplineSetsWithAxesEditor.CreateRangeEditorMenuItem(Page, false);

            MenuItem backgroundMenuItem = new MenuItem { };
            backgroundMenuItem.Header = Common.Collections.ResourceValue<string>.GetValue("Background");
            // The submenu's DataContext is bound with path Page, and the URI control and opacity
            // slider below bind relative to it.
            backgroundMenuItem.SetBinding(DataContextProperty, nameof(Page));

            ValueControl backgroundUriValueControl = new ValueControl { ValueType = typeof(Common.UriContainer) };
            backgroundUriValueControl.SetBinding(ValueControl.ValueProperty, "BackgroundUri");
            backgroundUriValueControl.Background = System.Windows.Media.Brushes.Transparent;
            backgroundUriValueControl.ToolTip = Common.Collections.ResourceValue<string>.GetValue("Uri");
            backgroundMenuItem.Items.Add(backgroundUriValueControl);

            // Opacity is edited in the range 0 to 1.
            Slider sliderBackgoundOpacity = new Slider { Minimum = 0, Maximum = 1 };
            sliderBackgoundOpacity.SetBinding(Slider.ValueProperty, nameof(Page.BackgroundOpacity));
            sliderBackgoundOpacity.MinWidth = 100;
            sliderBackgoundOpacity.ToolTip = Common.Collections.ResourceValue<string>.GetValue("ColorComponent_A");
            backgroundMenuItem.Items.Add(sliderBackgoundOpacity);

            menu.Items.Add(xRangeEditorMenuItem);
            menu.Items.Add(yRangeEditorMenuItem);
            menu.Items.Add(backgroundMenuItem);
        }

        protected override void DoCreateItems()
        {
            if(Page == null)
            {
                return;
            }

            // With auto ranging the axes own the range and it is copied into the page; otherwise
            // the page's stored ranges are applied to the axes.
            if (AutoRanging)
            {
                Page.XRange = XAxis.Range;
                Page.YRange = YAxis.Range;
            }
            else
            {
                XAxis.Range = Page.XRange;
                YAxis.Range = Page.YRange;
            }

            GraphsSplineSetsWithAxesEditor editor;
            // One editor per page item is added as a child; its box is set later by
            // PlaceItemEditor, reached from UpdateRange and the editor's size and margin events.
            foreach(var item in Page.Items)
            {
                editor = CreateItemEditor(item);
                Children.Add(editor);
            }
            PrepareContextMenu();
        }
        /// <summary>
        /// Repositions item editors after a range change; other children are ignored.
        /// </summary>
        protected override void UpdateRange(UIElement item)
        {
            if(item is GraphsSplineSetsWithAxesEditor)
            {
                PlaceItemEditor(item as GraphsSplineSetsWithAxesEditor);
            }
        }

        /// <summary>
        /// Events the base handles end here. Collection changes come from item editor menus
        /// registered in PrepareItemEditorContextMenu, and property changes are passed on only when
        /// raised by the current page.
        /// </summary>
        protected override bool DoReceiveWeakEvent(Type managerType, object? sender, EventArgs e)
        {
            if(base.DoReceiveWeakEvent(managerType, sender, e))
            {
                return false;
            }
            if(managerType == typeof(CollectionChangedEventManager))
            {
                OnItemEditorContextMenuItemsChanged(sender, e as NotifyCollectionChangedEventArgs);
                return true;
            }
            if(managerType == typeof(PropertyChangedEventManager))
            {
                if(sender == Page)
                {
                    Page_PropertyChanged(sender, e as PropertyChangedEventArgs);
                }
            }
            return false;
        }
        #endregion

        #region event handling
        /// <summary>
        /// Listeners on the old page are removed before the children are rebuilt and added to the
        /// new page afterwards, so the rebuild runs with neither page listening. Besides the weak
        /// page listener, OnItemPropertyChanged is registered on the page with true and removed
        /// with false.
        /// </summary>
        static private void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = d as GraphCanvasSplineSetsWithAxesPageEditor;

            if (e.OldValue != null)
            {
                var page = e.OldValue as SplineSetsWithAxesPage;
                PropertyChangedEventManager.RemoveListener(page, editor, string.Empty);
                page.RegisterPropertyChangedHandler(editor.OnItemPropertyChanged, false);
            }
            editor.CreateItems();
            if(e.NewValue != null)
            {
                var page = e.NewValue as SplineSetsWithAxesPage;
                PropertyChangedEventManager.AddListener(page, editor, string.Empty);
                page.RegisterPropertyChangedHandler(editor.OnItemPropertyChanged, true);
            }
        }

        /// <summary>
        /// Reacts either to the page replacing XRange or YRange, or to a change reported with the
        /// range object itself as sender, and copies that range to the matching axis; other
        /// properties are ignored.
        /// </summary>
        private void Page_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            if(e.PropertyName == nameof(Page.XRange) || Page.XRange == sender)
            {
                XAxis.Range = Page.XRange;
                return;
            }
            if (e.PropertyName == nameof(Page.YRange) || Page.YRange == sender)
            {
                YAxis.Range = Page.YRange;
                return;
            }
        }
        /// <summary>
        /// Margin and size changes both enter the editor's position, so either one places it again.
        /// </summary>
        private void ItemEditor_CanvasMarginChanged(object? sender, EventArgs e)
        {
            PlaceItemEditor(sender as GraphsSplineSetsWithAxesEditor);
        }
        private void ItemEditor_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            PlaceItemEditor(sender as GraphsSplineSetsWithAxesEditor);
        }
        /// <summary>
        /// The menu item's Tag holds the item key set in PrepareItemEditorContextMenu.
        /// </summary>
        private void EditItemPlaceMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            EditItemPlace((sender as MenuItem)?.Tag);
        }
        /// <summary>
        /// Only Origin and Size affect placement. The matching editor is repositioned and, while an
        /// item is being edited, the handles are rewritten from that edited item.
        /// </summary>
        private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName != nameof(PlacedSplineSetsWithAxes.Origin) && e.PropertyName != nameof(PlacedSplineSetsWithAxes.Size))
            {
                return;
            }
            var key = Page.GetItemKey(sender as PlacedSplineSetsWithAxes);
            PlaceItemEditor(GetItemEditor(key));
            if (_edittedItem != null)
            {
                SynchronizeItemPlacePoints(true);
            }
        }
        /// <summary>
        /// Extra margin is recomputed here because PlaceItemEditor skips that step while the points
        /// editor is visible.
        /// </summary>
        private void OnEndPointsEditting(object? sender, ExecutedRoutedEventArgs e)
        {
            PointsEditor.Visibility = Visibility.Collapsed;
            _edittedItem = null;
            UpdateExtraMargin();

            e.Handled = true;
        }
        /// <summary>
        /// An indexed-items change on the handle collection is treated as a resize from handles 0
        /// and 1; a change of one handle's Point passes that handle on, so a drag of the center
        /// handle moves the item instead.
        /// </summary>
        private void GraphPoints_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(e is IndexedItemsChangedEventArgs<int>)
            {
                SynchronizeItemPlacePoints(false);
                return;
            }
            if(e is SubPropertyChangedEventArgs)
            {
                var sub = e as SubPropertyChangedEventArgs;

                if(sub.Sender is GraphItemPoint && Common.Events.Helper.SinglePropertyName(sub.Arguments) == nameof(GraphItemPoint.Point))
                {
                    SynchronizeItemPlacePoints(false, sub.Sender as GraphItemPoint);
                }
            }
        }
        #endregion

        #region private implementation

        /// <summary>
        /// Tag stores the key used by GetItemEditor and PlaceItemEditor; the tooltip shows the key
        /// except for the page's single-item key.
        /// </summary>
        private GraphsSplineSetsWithAxesEditor CreateItemEditor(KeyValuePair<object, PlacedSplineSetsWithAxes> item)
        {
            GraphsSplineSetsWithAxesEditor editor = new GraphsSplineSetsWithAxesEditor { };
            editor.Tag = item.Key;

            if (item.Key != SplineSetsWithAxesPage.SingleItemKey)
            {
                editor.ToolTip = item.Key;
            }
            editor.SplineSetsWithAxes = item.Value;
            editor.CanvasMarginChanged += ItemEditor_CanvasMarginChanged;
            editor.SizeChanged += ItemEditor_SizeChanged;

            PrepareItemEditorContextMenu(editor.ContextMenu.Items, item.Key);

            return editor;
        }
        /// <summary>
        /// Inserts a Page submenu at the top of an item editor's menu, holding the place-edit entry
        /// followed by the page menu. The weak collection listener is removed first and added again
        /// at the end, so repeated calls after a reset keep one registration and the inserts made
        /// here happen while it is off.
        /// </summary>
        private void PrepareItemEditorContextMenu(System.Windows.Controls.ItemCollection menuItems, object itemKey)
        {
            CollectionChangedEventManager.RemoveListener(menuItems, this);
            var parentMenuItems = menuItems;

            MenuItem pageMenuItem = new MenuItem { },
                     itemPlaceMenuItem = new MenuItem { Tag = itemKey };
            pageMenuItem.Header = Common.Collections.ResourceValue<string>.GetValue("GraphCanvasSplineSetsWithAxesPageEditor_Page");
            itemPlaceMenuItem.Header = Common.Collections.ResourceValue<string>.GetValue("GraphCanvasSplineSetsWithAxesPageEditor_EditItemPlace");
            itemPlaceMenuItem.Click += EditItemPlaceMenuItem_Click;

            menuItems.Insert(0, pageMenuItem);
            menuItems = pageMenuItem.Items;
            menuItems.Add(itemPlaceMenuItem);

            PrepareMenu(pageMenuItem);
            CollectionChangedEventManager.AddListener(parentMenuItems, this);
        }
        /// <summary>
        /// A reset clears the item menu, including the Page submenu, so the menu is rebuilt for the
        /// item whose editor owns that collection.
        /// </summary>
        private void OnItemEditorContextMenuItemsChanged(object? sender, NotifyCollectionChangedEventArgs? e)
        {
            if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                var menuItems = sender as ItemCollection;
                var key = GetItemKeyFromItemEditorMenuItems(menuItems);
                PrepareItemEditorContextMenu(menuItems, key);
            }
        }
        /// <summary>
        /// Finds the page key whose editor's context menu uses this exact items collection; returns
        /// null without a page or a match.
        /// </summary>
        private object? GetItemKeyFromItemEditorMenuItems(ItemCollection menuItems)
        {
            var page = Page;
            if(page == null)
            {
                return null;
            }
            return page.Items.Keys.
                   FirstOrDefault(k =>
                   {
                       GraphsSplineSetsWithAxesEditor editor = GetItemEditor(k);
                       if (editor == null)
                       {
                           return false;
                       }

                       var ctxMenu = editor.ContextMenu;
                       if (ctxMenu == null)
                       {
                           return false;
                       }

                       return ctxMenu.Items == menuItems;
                   });
        }
        /// <summary>
        /// The item's Origin maps to the bottom-left of the plotted area. After mapping to canvas
        /// space the box is shifted left and down by the editor's margins, the size is scaled and
        /// enlarged by the margins, and Top is the shifted bottom minus the height.
        /// </summary>
        private void PlaceItemEditor(GraphsSplineSetsWithAxesEditor editor)
        {
            PlacedSplineSetsWithAxes item = Page.Items[editor.Tag];

            Point o = RangeTransform.Transform(new Point(item.Origin.X1, item.Origin.X2));
            Vector2 p = new Vector2(o.X, o.Y);

            // Example: origin at canvas (100, 200), margins 10 left and right, 5 top and bottom,
            // scaled size 50 by 40. Position becomes (90, 205) and size 70 by 50, so Left is 90
            // and Top is 155, leaving the plot area from y 160 to 200.
            p += new Vector2(-editor.CanvasMargin.Left, editor.CanvasMargin.Bottom);

            Size2 s = item.Size;
            // Only a size with circumference is scaled through the range; absolute values keep
            // both dimensions non-negative whatever the sign of the scale.
            if (s.HasCircumference)
            {
                Point i = RangeScaleTransform.Transform(new Point(s.Width, s.Height));
                s = new Size2(System.Math.Abs(i.X), System.Math.Abs(i.Y));
            }
            s += (Vector2)new Size2(editor.CanvasMargin.Left + editor.CanvasMargin.Right, editor.CanvasMargin.Top + editor.CanvasMargin.Bottom);

            editor.Width = s.Width;
            editor.Height = s.Height;
            Canvas.SetLeft(editor, p.X1);
            Canvas.SetTop(editor, p.X2 - s.Height);

            // Extra margin is left alone while ranges are updating or handles are shown.
            if (!UpdatingRange && !PointsEditor.IsVisible)
            {
                UpdateExtraMargin();
            }
        }
        /// <summary>
        /// With toPointsEditor set, writes the edited item into three handles: 0 at Origin, 1 at
        /// Origin plus Size, 2 at the center. Otherwise reads the handles back into the item.
        /// </summary>
        private void SynchronizeItemPlacePoints(bool toPointsEditor, GraphItemPoint? point = null)
        {
            if(_edittedItem == null)
            {
                return;
            }

            if (toPointsEditor)
            {
                // The handler is detached while the handles are written, so these writes are not
                // read back as user drags.
                PointsEditor.Points.PropertyChanged -= GraphPoints_PropertyChanged;
                // Existing handles are reused only when exactly three are present; any other count
                // clears them and creates new ones with the resize and move styles.
                var exists = PointsEditor.Points.Count == 3;
                if (!exists)
                {
                    PointsEditor.Points.Clear();
                }
                GraphItemPoint item_point = null;

                //origin point
                if (!exists)
                {
                    item_point = new GraphItemPoint((Point)default, null, PlaceResizePointStyle);
                    PointsEditor.Points.Add(item_point);
                }
                else
                {
                    item_point = PointsEditor.Points[0];
                }
                item_point.PointD = _edittedItem.Origin;

                //sec point
                if (!exists)
                {
                    item_point = new GraphItemPoint((Point)default, null, PlaceResizePointStyle);
                    PointsEditor.Points.Add(item_point);
                }
                else
                {
                    item_point = PointsEditor.Points[1];
                }
                item_point.PointD = _edittedItem.Origin + (Vector2)_edittedItem.Size;

                //move point
                if (!exists)
                {
                    item_point = new GraphItemPoint((Point)default, null, PlaceMovePointStyle);
                    PointsEditor.Points.Add(item_point);
                }
                else
                {
                    item_point = PointsEditor.Points[2];
                }
                item_point.PointD = _edittedItem.Origin + (Vector2)(_edittedItem.Size / 2);

                PointsEditor.Points.PropertyChanged += GraphPoints_PropertyChanged;
                return;
            }

            // Nothing is written back with fewer than two handles.
            if (PointsEditor.Points.Count >= 2)
            {
                //move item
                if(PointsEditor.Points.Count >= 3 && point == PointsEditor.Points[2])
                {
                    _edittedItem.Origin = PointsEditor.Points[2].PointD - (Vector2)(_edittedItem.Size / 2);
                    return;
                }


                //resize item
                var a = PointsEditor.Points[0].PointD;
                var b = PointsEditor.Points[1].PointD;
                // Any other change resizes. The two corners are ordered per axis so Origin is the
                // minimum and Size non-negative: a = (5, 1), b = (2, 4) becomes a = (2, 1), b =
                // (5, 4), giving Size (3, 3).
                if (a.X1 > b.X1)
                {
                    var tmp = a;
                    a = b;
                    b = tmp;
                }
                if (a.X2 > b.X2)
                {
                    var tmpw = a.X2;
                    a.X2 = b.X2;
                    b.X2 = tmpw;
                }
                _edittedItem.Origin = a;
                _edittedItem.Size = (Size2)(b - a);
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Tolerance slightly below zero, so an overhang equal to the margin still counts despite
        /// rounding.
        /// </summary>
        private const double _greaterThenZeroThreshold = -0.000001;

        /// <summary>
        /// Created once in the constructor and shown only during place editing.
        /// </summary>
        private GraphCanvasPointsEditor _pointsEditor;
        /// <summary>
        /// Item whose place is being edited; null when editing is off, which makes
        /// SynchronizeItemPlacePoints return at once.
        /// </summary>
        private PlacedSplineSetsWithAxes? _edittedItem;
        #endregion
    }
}
