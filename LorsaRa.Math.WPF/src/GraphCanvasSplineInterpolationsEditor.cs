/*
 * Hosts spline interpolation functions on a graph canvas and lets the user create, edit and remove
 * them, and edit their control points on a child points editor canvas. AddSpline and
 * EditSplinePoints fill the points editor through SynchronizeSplinePoints(true, ...), either from
 * one start point or from the edited spline. They then listen to the editor's point collection.
 * Each later change there calls SynchronizeSplinePoints(false, ...), which copies the points back
 * and then creates a new spline through a factory chosen by point count, recreates the edited one,
 * or removes splines left without enough points. EdittedItem is the shared state linking these
 * steps, and the context menu commands bound in the constructor act on the last mouse-up point and
 * element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.UI.WPF;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Represents a graph canvas used to create and edit spline interpolations.
    /// </summary>
    public class GraphCanvasSplineInterpolationsEditor : GraphCanvasFunctions 
    {
        /// <inheritdoc cref="AllowExtrapolation"/>
        public static readonly DependencyProperty AllowExtrapolationProperty =
            DependencyProperty.Register("AllowExtrapolation", typeof(bool), typeof(GraphCanvasSplineInterpolationsEditor),
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnAllowExtrapolationChanged)));

        /// <summary>
        /// Command used to edit the points of a spline.
        /// </summary>
        public static readonly RoutedUICommand EditSplinePointsCommand = new RoutedUICommand(ResourceValue<string>.GetValue("GraphCanvasSplineInterpolationsEditor_EditSplinePoints"), "EditSplinePoints", typeof(GraphCanvasSplineSetInterpolationEditor));

        /// <summary>
        /// Occurs before the edited spline points are synchronized.
        /// </summary>
        public event EventHandler EdittedSplinePointsSynchronizing;

        /// <summary>
        /// Occurs after the edited spline points are synchronized.
        /// </summary>
        public event EventHandler EdittedSplinePointsSynchronized;

        /// <summary>
        /// Raises the EdittedSplinePointsSynchronizing event.
        /// </summary>
        protected virtual void OnEdittedSplinePointsSynchronizing()
        {
            // Raised by SynchronizeSplinePoints inside its deferred item creation scope, before
            // the editor's points are copied into the spline.
            if (EdittedSplinePointsSynchronizing != null)
                EdittedSplinePointsSynchronizing(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the EdittedSplinePointsSynchronized event.
        /// </summary>
        protected virtual void OnEdittedSplinePointsSynchronized()
        {
            // Raised after the spline has been created, recreated or removed, while item creation
            // is still deferred.
            if (EdittedSplinePointsSynchronized != null)
                EdittedSplinePointsSynchronized(this, EventArgs.Empty);
        }

        /// <remarks>
        /// Gets or sets if the spline extrapolates to the founded points extremes. 
        /// Dependency property.
        /// </remarks>
        public bool AllowExtrapolation
        {
            get { return (bool)GetValue(AllowExtrapolationProperty); }
            // Setting a new value runs OnAllowExtrapolationChanged, which pushes it into every
            // spline function.
            set { SetValue(AllowExtrapolationProperty, value); }
        }

        /// <remarks>
        /// Gets the factories used to create spline interpolation graph items.
        /// </remarks>   
        public SplineInterpolationGraphItemFactories SplineFactories
        {
            get { return _splineFactories; }
        }

        /// <inheritdoc />
        public override GraphCanvas[] SubCanvases
        {
            // The points editor is reported as the single sub canvas, even while it is collapsed.
            get { return new GraphCanvas[] { PointsEditor }; }
        }

        /// <inheritdoc />
        public override IInterval<double> XAutoRange
        {
            get
            {
                // With no functions there is no auto range, and callers get null.
                if (this.Functions.Count == 0)
                    return null;
                Points points;
                DoubleInterval? xRange = null;

                foreach (GraphItemFunction function in this.Functions)
                {
                    if (function.Function is SplineInterpolation)
                    {
                        points = (function.Function as SplineInterpolation).Points;
                        // Order is called on the spline's own point collection, so reading this
                        // property can reorder that collection before its FullInterval is read.
                        points.Order(true);
                        if (points.Count > 0)
                        {
                            // The first spline with points seeds the range and later ones widen
                            // it, so splines spanning [0, 2] and [1, 5] give [0, 5]. Splines with
                            // no points are skipped.
                            if (xRange == null)
                                xRange = LorsaRa.Common.Containments.Helper.ToDoubleInterval(points.FullInterval);
                            else
                            {
                                // DoubleInterval is a struct: it is widened as a copy and stored back.
                                DoubleInterval range = xRange.Value;
                                range.Include(points.FullInterval, false);
                                xRange = range;
                            }
                        }
                    }          
                }

                // Null is returned when no spline had points or the union has zero length, for
                // example when every point shares one x.
                if (xRange == null || xRange.Value.Length == 0)
                    return null;

                return xRange;
            }
        }

        /// <inheritdoc />
        public override bool CanXAutoRange
        {
            // This is true whenever any function exists, even when XAutoRange returns null because
            // none is a spline with points.
            get { return this.Functions.Count > 0; }
        }

        static GraphCanvasSplineInterpolationsEditor()
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public GraphCanvasSplineInterpolationsEditor()
            : base()
        {
            // The factory collection must exist before CreateSplineFactories runs. That method is
            // virtual, so an override runs during base construction, before a derived constructor
            // body.
            _splineFactories = new SplineInterpolationGraphItemFactories();

            CreateSplineFactories();

            // The points editor starts hidden and shares this canvas's axes. Its context menu gets
            // a Back item whose BrowseBack command targets this canvas, which ends point editing.
            _pointsEditor = new GraphCanvasPointsEditor();
            _pointsEditor.Visibility = Visibility.Collapsed;
            _pointsEditor.BindAxes(this);
            _pointsEditor.ContextMenu.Items.Add(new Separator());

            MenuItem back = new MenuItem();
            back.Header = ResourceValue<string>.GetValue("Back");
            back.Command = NavigationCommands.BrowseBack;
            back.CommandTarget = this;
            _pointsEditor.ContextMenu.Items.Add(back);

            // BrowseBack from the points editor's Back item lands here, and OnEndPointsEditting
            // collapses the points editor.
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, new ExecutedRoutedEventHandler(this.OnEndPointsEditting)));

            _splineEditor = new GraphItemSplineInterpolationEditor(this);

            // The popup opens at the mouse. When it closes, the edited item is deselected unless
            // the points editor is showing.
            _splineEditorPopup = PopupHelper.ToPopup(_splineEditor);
            _splineEditorPopup.Placement = PlacementMode.Mouse;
            _splineEditorPopup.Closed += new EventHandler(OnSplineEditorPopup_Closed);

            // Properties and EditSplinePointsCommand share OnCanEditItem, so both are enabled only
            // when the last mouse-up element maps to a GraphItemFunction.
            CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Properties,
                      new ExecutedRoutedEventHandler(this.OnEditItem),
                               new CanExecuteRoutedEventHandler(this.OnCanEditItem)
            ));

            CommandBindings.Add(new CommandBinding(
                              EditSplinePointsCommand,
                                      new ExecutedRoutedEventHandler(this.OnEditSplinePoints),
                                               new CanExecuteRoutedEventHandler(this.OnCanEditItem)
            ));

            // New is enabled only when a mouse-up point was recorded, and OnAddItem relies on
            // that.
            CommandBindings.Add(new CommandBinding(
                ApplicationCommands.New,
                      new ExecutedRoutedEventHandler(this.OnAddItem),
                               new CanExecuteRoutedEventHandler(this.OnCanAddItem)
            ));

            CommandBindings.Add(new CommandBinding(
                GraphCanvas.RemoveSelectedCommand,
                      new ExecutedRoutedEventHandler(this.OnRemoveSelectedItems),
                               new CanExecuteRoutedEventHandler(this.OnCanRemoveSelectedItems)
            ));

            CommandBindings.Add(new CommandBinding(
                GraphCanvas.RemoveAllCommand,
                      new ExecutedRoutedEventHandler(this.OnRemoveAllItems),
                               new CanExecuteRoutedEventHandler(this.OnCanRemoveAllItems)
            ));
        }

        /// <summary>
        /// Sets the AllowExtrapolation value in all spline graph items.
        /// </summary>
        public virtual void SetAllowExtrapolation()
        {
            // This is the overridable path taken on property change, while DoCreateItems calls the
            // internal version directly.
            SetAllowExtrapolationInternal();
        }

        /// <summary>
        /// Removes the selected spline graph items. 
        /// </summary>
        public void RemoveSelectedSplines()
        {
            // The loop runs backward so RemoveAt does not shift indices that have not been visited
            // yet.
            for (int i = Functions.Count - 1; i >= 0; i--)
            {
                if (Functions[i].IsSelected)
                    Functions.RemoveAt(i);
            }
        }

        /// <summary>
        /// Allows user to create a new spline.
        /// </summary>
        public void AddSpline(Point canvasPoint)
        {
            // A canvas point with no axes equivalent gives null, and then nothing starts.
            Point? point = GetAxesPointFromCanvas(canvasPoint);
            if (point == null)
                return;
            // With no edited item, point changes create a new spline. The editor starts with one
            // point, and each added point triggers a sync. Once a factory accepts the count, the
            // spline is created and EditSpline makes it the edited item, so later changes update
            // that spline instead of creating another.
            EdittedItem = null;
            SynchronizeSplinePoints(true, point);
            PointsEditor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Allows user to edit graphFunction spline.
        /// </summary>
        public void EditSpline(GraphItemFunction graphFunction)
        {
            EdittedItem = graphFunction;
            if (EdittedItem == null)
                return;

            // Resetting to null before assigning makes the editor receive a new value even when
            // the same function was edited last.
            _splineEditor.GraphFunction = null;
            EdittedItem.IsSelected = true;
            _splineEditor.GraphFunction = EdittedItem;
            // Open points editor popups are hidden before the spline popup opens and takes focus.
            PointsEditor.HidePopups();
            PopupHelper.OpenAndFocus(SplineEditorPopup);
        }

        /// <summary>
        /// Allows user to edit the graphFunction spline points.
        /// </summary>
        public void EditSplinePoints(GraphItemFunction graphFunction)
        {
            EdittedItem = graphFunction;
            if (EdittedItem == null)
                return;

            // The properties popup is closed. A null start point makes the points editor copy the
            // spline's existing points.
            SplineEditorPopup.IsOpen = false;
            EdittedItem.IsSelected = true;
            SynchronizeSplinePoints(true, null);
            PointsEditor.Visibility = Visibility.Visible;
        }

        /// <remarks>
        /// Gets the graph canvas used to edit the spline points.
        /// </remarks>  
        protected GraphCanvasPointsEditor PointsEditor
        {
            get { return _pointsEditor; }
        }

        /// <remarks>
        /// Gets the Popup used to edit the spline.
        /// </remarks>  
        protected Popup SplineEditorPopup
        {
            get
            {
                // The popup is added to Children lazily on first access, so any use of this
                // property, even reading IsOpen, attaches it.
                if (!Children.Contains(_splineEditorPopup))
                    Children.Add(_splineEditorPopup);
                return _splineEditorPopup;
            }
        }

        /// <inheritdoc />
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Only the base handling runs.
            base.OnMouseUp(e);
        }

        /// <inheritdoc />
        protected override void DoPrepareContextMenu()
        {
            // Items are inserted from index 0 upward, so they appear in this order above the items
            // added by the base class.
            base.DoPrepareContextMenu();
            MenuItem item;
            int index = 0;

            item = new MenuItem();
            item.Header = ResourceValue<string>.GetValue("Properties");
            item.Command = ApplicationCommands.Properties;
            item.CommandTarget = this;
            ContextMenu.Items.Insert(index++, item);

            item = new MenuItem();
            // No header is set, so WPF shows the RoutedUICommand text loaded from resources.
            item.Command = EditSplinePointsCommand;
            item.CommandTarget = this;
            ContextMenu.Items.Insert(index++, item);

            // The item is kept in a protected field so derived canvases can reach it after the
            // menu is prepared.
            _newSplineMenuItem = item = new MenuItem();
            item.Header = ResourceValue<string>.GetValue("Add");
            item.Command = ApplicationCommands.New;
            item.CommandTarget = this;
            ContextMenu.Items.Insert(index++, item);

            item = new MenuItem();
            item.Command = GraphCanvas.RemoveSelectedCommand;
            item.CommandTarget = this;
            ContextMenu.Items.Insert(index++, item);

            item = new MenuItem();
            item.Command = GraphCanvas.RemoveAllCommand;
            item.CommandTarget = this;
            ContextMenu.Items.Insert(index++, item);

            ContextMenu.Items.Insert(index++, new Separator());

            _allowExtrapolationMenuItem = item = new MenuItem();
            item.Header = ResourceValue<string>.GetValue("GraphCanvasSplineInterpolationsEditor_AllowExtrapolation");
            item.IsCheckable = true;
            // The IsChecked binding reads AllowExtrapolation from this canvas, and toggling the
            // item writes the value back.
            item.SetBinding(MenuItem.IsCheckedProperty, new Binding("AllowExtrapolation") { Source = this });
            ContextMenu.Items.Insert(index++, item);

            ContextMenu.Items.Insert(index++, new Separator());         
        }

        /// <summary>
        /// Should be called to create the spline graph items factories
        /// </summary>
        protected virtual void CreateSplineFactories()
        {
            // Each factory pairs a resource name with a prototype spline built with null points
            // and an optional editor; the linear one has no editor. SynchronizeSplinePoints picks
            // a factory with GetFactory by point count.
            _splineFactories.Add(new SplineInterpolationGraphItemFactory(ResourceValue<string>.GetValue("SplineInterpolationGraphItemFactory_Linear"), new LinearSplineInterpolation(null), null));
            _splineFactories.Add(new SplineInterpolationGraphItemFactory(ResourceValue<string>.GetValue("SplineInterpolationGraphItemFactory_Quadratic"), new QuadraticSplineInterpolation(null), new GraphItemQuadraticSplineInterpolationEditor()));
            _splineFactories.Add(new SplineInterpolationGraphItemFactory(ResourceValue<string>.GetValue("SplineInterpolationGraphItemFactory_Cubic"), new CubicSplineInterpolation(null), new GraphItemCubicSplineInterpolationEditor()));
        }

        /// <inheritdoc />
        protected override void DoCreateItems()
        {
            // Extrapolation is pushed into every spline before the base creates items, so new
            // items reflect the current setting.
            SetAllowExtrapolationInternal();
            base.DoCreateItems();
        }

        /// <inheritdoc />
        protected override void RecreateFunction(GraphItemFunction function)
        {
            // Other functions whose spline holds the very same Points instance are recreated too,
            // since they draw from the shared points. The match is by reference, not by equal
            // contents.
            base.RecreateFunction(function);
            var spline = function.Function as SplineInterpolation;
            if (spline == null )
                return;
            SplineInterpolation otherSpline;
            foreach (var item in Functions)
            {
                if (item != function)
                {
                    otherSpline = item.Function as SplineInterpolation;
                    if (otherSpline != null && otherSpline.Points == spline.Points)
                        base.RecreateFunction(item);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            // While the spline popup is open, base closing handling is skipped. Reading
            // SplineEditorPopup here also attaches the popup.
            if(!SplineEditorPopup.IsOpen)
                base.OnContextMenuClosing(e);
        }

        private GraphItemFunction EdittedItem
        {
            get { return _edittedItem; }
            set 
            { 
                _edittedItem = value;
                // Functions that are not SplineInterpolation are stored as null, so EditSpline and
                // EditSplinePoints return early for them.
                if (value != null && !(value.Function is SplineInterpolation))
                    _edittedItem = null;
            }
        }

        /// <summary>
        /// d is always this type, because the property is registered with this class as owner.
        /// </summary>
        private static void OnAllowExtrapolationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphCanvasSplineInterpolationsEditor).SetAllowExtrapolation();
        }

        /// <summary>
        /// Synchronizes the points between the points editor and the edited spline.
        /// </summary>
        private void SynchronizeSplinePoints(bool toPointsEditor, Point? startPoint)
        {
            // Filling the editor needs either a start point or an edited spline. Without both, the
            // editor keeps its current points.
            if(toPointsEditor && startPoint == null && EdittedItem == null)
                return;

            SplineInterpolation edittedSpline = null;
            if(EdittedItem != null)
                edittedSpline = EdittedItem.Function as SplineInterpolation;

            if (toPointsEditor)
            {
                // The handler is detached while refilling, so Clear and Add do not sync back and
                // overwrite the spline's points with the partial list. It is reattached
                // afterwards.
                PointsEditor.Points.PropertyChanged -= new PropertyChangedEventHandler(OnGraphPointsPropertyChanged); 
                PointsEditor.Points.Clear();
                if (startPoint != null)
                    PointsEditor.Points.Add(startPoint.Value);
                else
                {
                    // edittedSpline is non-null here, because a null start point passed the first
                    // check only with an edited item, and EdittedItem holds only spline functions.
                    foreach (Vector2 point in edittedSpline.Points)
                        PointsEditor.Points.Add(point);
                }
                PointsEditor.Points.PropertyChanged += new PropertyChangedEventHandler(OnGraphPointsPropertyChanged); 
                return;
            }

            bool shouldCreateItems = false;
            using (DeferCreateItems(false))
            {
                OnEdittedSplinePointsSynchronizing();

                // A new spline collects its points into a fresh Points; an existing spline is
                // refilled in place.
                Points splinePoints = edittedSpline == null ? new Points() : edittedSpline.Points;
                using (SuppressFunctionsChangeNotifications())
                {
                    // Function change notifications are suppressed while the collection is
                    // cleared, refilled and ordered, so the empty intermediate state is not
                    // reported.
                    splinePoints.Clear();
                    foreach (GraphItemPoint point in PointsEditor.Points)
                    {
                        splinePoints.Add(point.PointD);
                    }
                    splinePoints.Order(true);
                }
                
                if (edittedSpline == null)
                {
                    // When no factory matches the count, nothing is created and the points stay
                    // only in the editor. The next change tries again with the new count.
                    SplineInterpolationGraphItemFactory factory = SplineFactories.GetFactory(splinePoints.Count);
                    if (factory != null)
                    {
                        GraphItemFunction newFunction = factory.Create(splinePoints);
                        (newFunction.Function as SplineInterpolation).AllowExtrapolation = AllowExtrapolation;
                        Functions.Add(newFunction);
                        RecreateFunction(newFunction);
                        EditSpline(newFunction);
                    }
                }
                else
                {
                    // The spline is told its points changed before HasEnoughPoints is read and
                    // before it is redrawn.
                    edittedSpline.InvalidateIsPrepared();
                    if (edittedSpline.HasEnoughPoints)
                    {
                        RecreateFunction(EdittedItem);
                        // Holding Left Ctrl during the change also opens the properties popup for
                        // the spline.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                            EditSpline(EdittedItem);
                    }
                    else
                    {
                        SplineInterpolation interpolation;
                        // The loop runs backward and removes every spline sharing this Points
                        // instance that now lacks enough points, taking out both its visual
                        // element and its function.
                        for (int i = Functions.Count - 1; i >= 0; i--)
                        {
                            interpolation = Functions[i].Function as SplineInterpolation;
                            if (interpolation != null && interpolation.Points == splinePoints && !interpolation.HasEnoughPoints)
                            {
                                Children.Remove(GetItem(Functions[i]));
                                Functions.RemoveAt(i);
                            }
                        }
                        // With the edit cleared, further changes in the points editor build a new
                        // spline through a factory.
                        EdittedItem = null;
                        shouldCreateItems = true;
                    }
                }
                OnEdittedSplinePointsSynchronized();
            }

            // we need to manually recreate items since user may have hidden all graphs previously
            if (shouldCreateItems)
                CreateItems();
        }

        /// <summary>
        /// Only functions whose Function is a SplineInterpolation receive the value; other
        /// functions are left untouched.
        /// </summary>
        private void SetAllowExtrapolationInternal()
        {
            using (DeferCreateItems(true))
            {
                foreach (GraphItemFunction graphFunction in Functions)
                {
                    if (graphFunction.Function is SplineInterpolation)
                        (graphFunction.Function as SplineInterpolation).AllowExtrapolation = AllowExtrapolation;
                }
            }
        }

        private void OnEndPointsEditting(object sender, ExecutedRoutedEventArgs e)
        {
            // Point editing ends by hiding the points editor and deselecting the edited spline,
            // but EdittedItem keeps its value.
            e.Handled = true;
            PointsEditor.Visibility = Visibility.Collapsed;
            if(EdittedItem != null)
                EdittedItem.IsSelected = false;
        }

        private void OnAddItem(object sender, ExecutedRoutedEventArgs e)
        {
            // Value is safe to read here only because OnCanAddItem enables the command just when
            // MouseUpPoint is set.
            AddSpline(MouseUpPoint.Value);
            e.Handled = true;
        }

        private void OnCanAddItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = MouseUpPoint != null;
        }

        private void OnEditItem(object sender, ExecutedRoutedEventArgs e)
        {
            // A non-function element gives null, and then EditSpline returns without opening the
            // popup.
            GraphItemFunction item = GetGraphItem(MouseUpGraphItemElement) as GraphItemFunction;
            EditSpline(item);
            e.Handled = true;
        }

        private void OnCanEditItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = GetGraphItem(MouseUpGraphItemElement) is GraphItemFunction;
        }


        private void OnEditSplinePoints(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            GraphItemFunction item = GetGraphItem(MouseUpGraphItemElement) as GraphItemFunction;
            // A non-spline function is dropped by EdittedItem, and EditSplinePoints then returns
            // without showing the editor.
            EditSplinePoints(item);
        }

        private void OnRemoveSelectedItems(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            RemoveSelectedSplines();
        }

        private void OnCanRemoveSelectedItems(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled once the first selected function is found.
            e.CanExecute = false;
            foreach (var curve in Functions)
            {
                if (curve.IsSelected)
                {
                    e.CanExecute = true;
                    break;
                }
            }
            e.Handled = true;
        }

        private void OnRemoveAllItems(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // All functions are cleared, whether or not they are splines.
            Functions.Clear();
        }

        private void OnCanRemoveAllItems(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Functions.Count > 0;
            e.Handled = true;
        }

        private void OnGraphPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Collection changes and point sub-property changes sync back into the spline.
            // IsSelected changes are excluded, so selecting a point does not rewrite the spline.
            if (e is IndexedItemsChangedEventArgs<int>) // changes in the collection
                SynchronizeSplinePoints(false, null);
            else if (e is SubPropertyChangedEventArgs && (e as SubPropertyChangedEventArgs).Arguments.SinglePropertyName() != "IsSelected")
                SynchronizeSplinePoints(false, null);       
        }

        private void OnSplineEditorPopup_Closed(object sender, EventArgs e)
        {
            // The spline stays selected while the points editor is visible, because point editing
            // continues after the popup closes.
            if (EdittedItem != null && !PointsEditor.IsVisible)
                EdittedItem.IsSelected = false;
        }

        private GraphCanvasPointsEditor _pointsEditor;
        private Popup _splineEditorPopup;
        private GraphItemSplineInterpolationEditor _splineEditor;
        /// <summary>
        /// This field is written only through EdittedItem, so it is null or a function whose
        /// Function is a SplineInterpolation.
        /// </summary>
        private GraphItemFunction _edittedItem;
        private SplineInterpolationGraphItemFactories _splineFactories;      
        /// <summary>
        /// Assigned in DoPrepareContextMenu, and null until the context menu is first prepared.
        /// </summary>
        protected MenuItem _newSplineMenuItem;
        protected MenuItem _allowExtrapolationMenuItem;
    }
}
