/*
 * An abstract WPF canvas that maps values on two axes onto its own pixel area and rebuilds its
 * child elements when an axis, an axis property or its size changes. Replacing an axis moves a
 * weak PropertyChanged subscription to the new axis and calls CreateItems. CreateItems clears
 * Children, recomputes the translate-then-scale RangeTransform from the axes' InverseRange and the
 * actual size, lets the subclass add elements in DoCreateItems, then repositions every child
 * through UpdateRange. Mouse down and up record the hit elements so that a still single click can
 * change a GraphItem's selection. Margins that subclasses request are merged across sibling
 * canvases so that overlaid plots line up.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using LorsaRa.Math;
using LorsaRa.Common.Containments;

using MyResources = LorsaRa.Math.WPF.Properties.Resources;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Implements IWeakEventListener so the canvas can hear axis PropertyChanged events through
    /// PropertyChangedEventManager without the axes holding a strong reference to it.
    /// </summary>
    public abstract class GraphCanvas : Canvas, IWeakEventListener
    {
        /// <summary>
        /// The metadata default for both axis properties is a single Axis created once and shared
        /// by all instances; the constructor replaces it per instance through InitializeAxes.
        /// </summary>
        public static readonly DependencyProperty XAxisProperty;
        public static readonly DependencyProperty YAxisProperty;
        public static readonly RoutedUICommand AutoRangeCommand;
        public static readonly RoutedUICommand XAutoRangeCommand;
        public static readonly RoutedUICommand YAutoRangeCommand;
        public static readonly RoutedUICommand RemoveSelectedCommand;
        public static readonly RoutedUICommand RemoveAllCommand;

        /// <summary>
        /// True while CreateItems runs, so a nested call, for example one caused by an axis change
        /// inside DoCreateItems, returns at once.
        /// </summary>
        bool _creatingItems;
        bool _autoRanging;
        bool _updatingRange;
        /// <summary>
        /// Last margin taken from DoneExtraMargin; the ExtraMargin setter compares against it to
        /// skip merging when nothing changed.
        /// </summary>
        Thickness _extraMargin;
        TransformGroup _rangeTransform;
        /// <summary>
        /// Read only by OnAxisChanged: while AutoRange runs, replacing an axis object does not
        /// trigger its own CreateItems, because AutoRange calls CreateItems once at the end.
        /// </summary>
        bool _skipAxisChange;
        /// <summary>
        /// Mouse state from the last press and release; the up values are kept after the release so
        /// the context menu can find the item under the pointer.
        /// </summary>
        Nullable<Point> _mouseDownPoint;
        Nullable<Point> _mouseUpPoint;
        int _mouseClickCount;
        UIElement _mouseDownElement, _mouseUpElement,
            _mouseDownGraphItemElement, _mouseUpGraphItemElement;
        /// <summary>
        /// Item under the pointer when the context menu opened; it is deselected again when the
        /// menu closes.
        /// </summary>
        GraphItem _contextMenuGraphItem;
        /// <summary>
        /// Set after the first rebuild that had a nonzero width; from then on Loaded and
        /// SizeChanged only reposition items instead of rebuilding them.
        /// </summary>
        bool _itemsCreated;
        /// <summary>
        /// Non-null while a deferral is active; CreateItems does nothing until the deferrer is
        /// disposed.
        /// </summary>
        CreateItemsDeferrer _createItemsDeferrer;

        #region Construktoren und Destruktoren

        /// <summary>
        /// Registers the axis properties, which reject null through ValidateValueNotNull, and
        /// creates the commands with display text from the resources.
        /// </summary>
        static GraphCanvas()
        {
            XAxisProperty = DependencyProperty.Register("XAxis", typeof(Axis),
                typeof(GraphCanvas), new UIPropertyMetadata(CreateDefaultAxis(),
                OnAxisChanged), ValidateValueNotNull);
            YAxisProperty = DependencyProperty.Register("YAxis", typeof(Axis),
                typeof(GraphCanvas), new UIPropertyMetadata(CreateDefaultAxis(),
                OnAxisChanged), ValidateValueNotNull);

            AutoRangeCommand = new RoutedUICommand(MyResources.GraphCanvas_AutoRange,
                "AutoRange", typeof(GraphCanvas));
            XAutoRangeCommand = new RoutedUICommand(MyResources.GraphCanvas_XAutoRange,
                "XAutoRange", typeof(GraphCanvas));
            YAutoRangeCommand = new RoutedUICommand(MyResources.GraphCanvas_YAutoRange,
                "YAutoRange", typeof(GraphCanvas));

            RemoveSelectedCommand = new RoutedUICommand
                (MyResources.RemoveSelected, "RemoveSelected", typeof(GraphCanvas));
            RemoveAllCommand = new RoutedUICommand(MyResources.RemoveAll,
                "RemoveAll", typeof(GraphCanvas));

            // Delete is bound to removing the selection and Ctrl+Delete to removing everything;
            // this class adds no handlers for these two commands.
            RemoveSelectedCommand.InputGestures.Add(new KeyGesture(Key.Delete));
            RemoveAllCommand.InputGestures.Add(new KeyGesture(Key.Delete,
                ModifierKeys.Control));
        }

        /// <summary>
        /// Axes are set first so the canvas never works on the shared default axes.
        /// </summary>
        public GraphCanvas()
        {
            InitializeAxes();
            Loaded += OnLoaded;
            // A transparent brush, unlike a null background, makes empty areas hit-testable, so
            // mouse events and GetElementAtPoint also work between items.
            Background = Brushes.Transparent;

            // Only gestures are attached for these standard commands; this class adds no command
            // bindings for them, so they take effect only where a binding up the tree or in a
            // subclass handles them.
            InputBindings.Add(new InputBinding(ApplicationCommands.New,
                new KeyGesture(Key.Insert)));
            InputBindings.Add(new InputBinding(ApplicationCommands.New,
                new MouseGesture(MouseAction.MiddleClick)));
            InputBindings.Add(new InputBinding(ApplicationCommands.Properties,
                new MouseGesture(MouseAction.MiddleClick)));
            InputBindings.Add(new InputBinding(NavigationCommands.BrowseBack,
                new MouseGesture(MouseAction.MiddleDoubleClick)));

            // Runs the virtual DoPrepareContextMenu from the constructor, so an override executes
            // before the derived constructor body and must not depend on state set there.
            PrepareContextMenu();
            CommandBindings.Add(new CommandBinding(AutoRangeCommand,
                OnAutoRange, OnCanAutoRange));
            CommandBindings.Add(new CommandBinding(XAutoRangeCommand,
                OnXAutoRange, OnCanXAutoRange));
            CommandBindings.Add(new CommandBinding(YAutoRangeCommand,
                OnYAutoRange, OnCanYAutoRange));

            SizeChanged += OnSizeChanged;
        }

        #endregion

        #region Ereignsis-Handler

        /// <summary>
        /// Raised from OnAxisChanged after the items have been rebuilt for the new axis.
        /// </summary>
        protected virtual void OnXAxisChanged()
        {
            if (XAxisChanged != null)
            {
                XAxisChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnYAxisChanged()
        {
            if (YAxisChanged != null)
            {
                YAxisChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Ereignisse

        public event EventHandler XAxisChanged;

        public event EventHandler YAxisChanged;

        #endregion

        #region Eigenschaften

        public Axis XAxis
        {
            get { return ((Axis)(GetValue(XAxisProperty))); }
            set { SetValue(XAxisProperty, value); }
        }

        public Axis YAxis
        {
            get { return ((Axis)(GetValue(YAxisProperty))); }
            set { SetValue(YAxisProperty, value); }
        }

        /// <summary>
        /// Relies on the child order set up in RangeTransform: index 0 holds the translation and
        /// index 1 the scale.
        /// </summary>
        public TranslateTransform RangeTranslateTransform
        {
            get { return RangeTransform.Children[0] as TranslateTransform; }
        }

        public ScaleTransform RangeScaleTransform
        {
            get { return RangeTransform.Children[1] as ScaleTransform; }
        }

        /// <summary>
        /// Created on first use; because the translation comes first, a range point p maps to (p +
        /// translate) * scale on the canvas.
        /// </summary>
        public TransformGroup RangeTransform
        {
            get
            {
                if (_rangeTransform == null)
                {
                    _rangeTransform = new TransformGroup();
                    _rangeTransform.Children.Add(new TranslateTransform());
                    _rangeTransform.Children.Add(new ScaleTransform());
                }
                return _rangeTransform;
            }
        }

        /// <summary>
        /// True only when a subclass overrides XAutoRange to return an interval; the base class
        /// returns null, which disables auto-ranging.
        /// </summary>
        public virtual bool CanXAutoRange
        {
            get { return XAutoRange != null; }
        }

        public virtual bool CanYAutoRange
        {
            get { return YAutoRange != null; }
        }

        public virtual IInterval<double> XAutoRange
        {
            get { return null; }
        }

        public virtual IInterval<double> YAutoRange
        {
            get { return null; }
        }

        public int MouseClickCount
        {
            get { return (_mouseClickCount); }
            set { _mouseClickCount = value; }
        }

        public virtual GraphCanvas[] SubCanvases
        {
            get { return null; }
        }

        /// <summary>
        /// Null unless the direct parent is a Graphs element.
        /// </summary>
        public Graphs Graphs
        {
            get { return (Parent as Graphs); }
        }
        
        public bool IsCreateItemsDeferred
        {
            get { return (_createItemsDeferrer != null); }
        }

        #endregion

        #region Funktionen

        /// <summary>
        /// A null source clears both bindings, and the properties then fall back to the shared
        /// metadata default axis, not to the axes InitializeAxes created. With a source, changes to
        /// its axes reach this canvas through the bindings.
        /// </summary>
        public void BindAxes(GraphCanvas axesSource)
        {
            if (axesSource != null)
            {
                Binding xAxisBinding = new Binding("XAxis");
                xAxisBinding.Source = axesSource;
                SetBinding(XAxisProperty, xAxisBinding);
                Binding yAxisBinding = new Binding("YAxis");
                yAxisBinding.Source = axesSource;
                SetBinding(YAxisProperty, yAxisBinding);
            }
            else
            {
                BindingOperations.ClearBinding(this, XAxisProperty);
                BindingOperations.ClearBinding(this, YAxisProperty);
            }
        }

        /// <summary>
        /// Copies the subclass-computed intervals into the axes' Range for the requested
        /// directions, then rebuilds once; CreateItems runs even when neither axis could be
        /// auto-ranged. The finally block resets both flags if anything throws.
        /// </summary>
        public void AutoRange(bool x, bool y)
        {
            try
            {
                _skipAxisChange = true;
                _autoRanging = true;
                if (x && CanXAutoRange)
                {
                    XAxis.Range = XAutoRange;
                }
                if (y && CanYAutoRange)
                {
                    YAxis.Range = YAutoRange;
                }
                CreateItems();
            }
            finally
            {
                _skipAxisChange = false;
                _autoRanging = false;
            }
        }

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is documented.")]
        public Point GetRangePointFromAxes(double x, double y, out bool isInAxisRanges)
        {
            isInAxisRanges = XAxis.Range.Contains(x) && YAxis.Range.Contains(y);
            return (new Point(XAxis.GetValue(x), YAxis.GetValue(y)));
        }

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is documented.")]
        public Point GetRangePointFromCanvas(Point canvasPoint)
        {
            return (RangeTransform.Inverse.Transform(canvasPoint));
        }

        /// <summary>
        /// Returns null when either axis function cannot be inverted, when inverting throws
        /// ArgumentException, or when the resulting axis values fall outside the axis ranges. The
        /// range check reuses GetRangePointFromAxes and discards the point it returns.
        /// </summary>
        public Nullable<Point> GetAxesPointFromRange(Point rangePoint)
        {
            if (!XAxis.FunctionIsInvertible || !YAxis.FunctionIsInvertible)
            {
                return (null);
            }
            try
            {
                Point result = new Point(XAxis.GetInverseValue(rangePoint.X),
                    YAxis.GetInverseValue(rangePoint.Y));
                bool inRange;
                GetRangePointFromAxes(result.X, result.Y, out inRange);
                if (inRange)
                {
                    return (result);
                }
                else
                {
                    return (null);
                }
            }
            catch (ArgumentException)
            {
                return (null);
            }
        }

        public Nullable<Point> GetAxesPointFromCanvas(Point canvasPoint)
        {
            return (GetAxesPointFromRange(GetRangePointFromCanvas(canvasPoint)));
        }

        /// <summary>
        /// Returns early while a rebuild or a deferral is active. With zero width nothing is
        /// rebuilt and _itemsCreated stays false, so the next Loaded or SizeChanged tries again;
        /// the margin is still updated and becomes zero.
        /// </summary>
        public void CreateItems()
        {
            if (_creatingItems || IsCreateItemsDeferred)
            {
                return;
            }
            if (HasActualSize)
            {
                try
                {
                    _creatingItems = true;
                    Children.Clear();
                    // The transform is prepared before DoCreateItems so the subclass can already
                    // convert between axis, range and canvas coordinates; UpdateRange therefore
                    // gets false and does not prepare it again.
                    PrepareRangeTransform();
                    DoCreateItems();
                    UpdateRange(false);
                }
                finally
                {
                    _creatingItems = false;
                }
                // Reached only when the rebuild did not throw.
                _itemsCreated = true;
            }
            UpdateExtraMargin();
        }

        /// <summary>
        /// Returns null while a deferral is active, so nested using blocks are allowed and only the
        /// outermost one triggers the rebuild when it is disposed.
        /// </summary>
        public IDisposable DeferCreateItems(bool callCreateItems = true)
        {
            if (IsCreateItemsDeferred)
            {
                return (null);
            }
            return (new CreateItemsDeferrer(this, callCreateItems));
        }

        [DebuggerStepThrough]
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            DoReceiveWeakEvent(managerType, sender, e);
            return (true);
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Space a subclass needs around the plot area; the base class asks for none.
        /// </summary>
        protected virtual Thickness DoneExtraMargin
        {
            get { return new Thickness(); }
        }

        protected abstract void DoCreateItems();

        protected bool CreatingItems
        {
            get { return (_creatingItems); }
        }

        protected bool AutoRanging
        {
            get { return (_autoRanging); }
        }

        protected bool UpdatingRange
        {
            get { return (_updatingRange); }
        }

        /// <summary>
        /// Only the width is checked, so a canvas with zero height still counts as sized.
        /// </summary>
        protected bool HasActualSize
        {
            get { return (ActualWidth > 0.0); }
        }

        /// <summary>
        /// Reacts only to PropertyChanged from the current X or Y axis; other senders return false
        /// so an override can handle them.
        /// </summary>
        protected virtual bool DoReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                if (sender == XAxis || sender == YAxis)
                {
                    OnAxisPropertyChanged(sender, e as PropertyChangedEventArgs);
                    return (true);
                }
            }
            return (false);
        }

        protected UIElement MouseDownElement
        {
            get { return _mouseDownElement; }
            set { _mouseDownElement = value; }
        }

        protected UIElement MouseUpElement
        {
            get { return _mouseUpElement; }
            set { _mouseUpElement = value; }
        }

        protected UIElement MouseDownGraphItemElement
        {
            get { return _mouseDownGraphItemElement; }
            set { _mouseDownGraphItemElement = value; }
        }

        protected UIElement MouseUpGraphItemElement
        {
            get { return _mouseUpGraphItemElement; }
            set { _mouseUpGraphItemElement = value; }
        }

        protected Nullable<Point> MouseDownPoint
        {
            get { return _mouseDownPoint; }
            set { _mouseDownPoint = value; }
        }

        protected Nullable<Point> MouseUpPoint
        {
            get { return _mouseUpPoint; }
            set { _mouseUpPoint = value; }
        }

        /// <summary>
        /// Called for each child with the current RangeTransform in place, to position that
        /// element.
        /// </summary>
        protected abstract void UpdateRange(UIElement item);

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is documented.")]
        protected static TextBlock CreateTextBlockAndMeasureIt(string text, Style style)
        {
            TextBlock result = new TextBlock();
            result.Text = text;
            if (style != null)
            {
                result.Style = style;
            }
            result.Measure(new Size(double.MaxValue, double.MaxValue));
            return (result);
        }

        /// <summary>
        /// Meant as a PropertyChangedCallback for subclass properties; it assumes d is a
        /// GraphCanvas.
        /// </summary>
        protected static void OnGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphCanvas).CreateItems();
        }

        protected static bool ValidateValueNotNull(object value)
        {
            return (value != null);
        }

        /// <summary>
        /// Clears the previous release data so OnMouseUp compares only against this press.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            MouseClickCount = e.ClickCount;
            MouseDownPoint = e.GetPosition(this);
            MouseDownElement = GetElementAtPoint(MouseDownPoint.Value);
            MouseDownGraphItemElement = GetGraphItemElement(MouseDownElement);
            MouseUpPoint = null;
            MouseUpElement = null;
            MouseUpGraphItemElement = null;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            MouseUpPoint = e.GetPosition(this);
            MouseUpElement = GetElementAtPoint(MouseUpPoint.Value);
            MouseUpGraphItemElement = GetGraphItemElement(MouseUpElement);
            // Selection changes only for a single click whose release point equals the press point
            // exactly. A right click always selects the item and leaves the event unhandled so the
            // context menu can still open; any other button toggles it and marks the event
            // handled. Example: a selected item clicked with the left button gets false || !true,
            // so it is deselected.
            if (MouseClickCount == 1 && MouseDownPoint == MouseUpPoint)
            {
                GraphItem graphItem = GetGraphItem(MouseUpGraphItemElement);
                if (graphItem != null)
                {
                    graphItem.IsSelected = (e.ChangedButton == MouseButton.Right
                        || !graphItem.IsSelected);
                    e.Handled = (e.ChangedButton != MouseButton.Right);
                }
            }
            // The release data is kept so OnContextMenuOpening can read the element under the
            // pointer.
            MouseDownPoint = null;
            MouseDownElement = null;
            MouseDownGraphItemElement = null;
        }

        /// <summary>
        /// StaysOpen is set before the items are added; a menu that ends up empty is dropped so
        /// right clicks open nothing.
        /// </summary>
        protected void PrepareContextMenu()
        {
            ContextMenu = new ContextMenu();
            ContextMenu.StaysOpen = true;
            DoPrepareContextMenu();
            if (ContextMenu.Items.Count == 0)
            {
                ContextMenu = null;
            }
        }

        protected virtual void DoPrepareContextMenu()
        {
            ContextMenu menu = ContextMenu;
            PrepareMenu(menu);
        }

        /// <summary>
        /// CommandTarget is set because the menu lives in its own popup tree; with it, CanExecute
        /// and Executed reach this canvas' command bindings. Each item's header comes from the
        /// command's text, since no header is set.
        /// </summary>
        protected void PrepareMenu(ItemsControl menu)
        {
            MenuItem autoRange = new MenuItem();
            autoRange.Command = AutoRangeCommand;
            autoRange.CommandTarget = this;
            menu.Items.Add(autoRange);
            MenuItem xAutoRange = new MenuItem();
            xAutoRange.Command = XAutoRangeCommand;
            xAutoRange.CommandTarget = this;
            menu.Items.Add(xAutoRange);
            MenuItem yAutoRange = new MenuItem();
            yAutoRange.Command = YAutoRangeCommand;
            yAutoRange.CommandTarget = this;
            menu.Items.Add(yAutoRange);
        }

        /// <summary>
        /// Sends zero while the canvas has no width, so an unsized canvas does not enlarge the
        /// shared margin.
        /// </summary>
        protected void UpdateExtraMargin()
        {
            if (this.HasActualSize)
            {
                ExtraMargin = DoneExtraMargin;
            }
            else
            {
                ExtraMargin = new Thickness();
            }
        }

        /// <summary>
        /// Sets _updatingRange for subclasses during the loop, then calls OnRangeChanged once after
        /// all children are updated.
        /// </summary>
        protected void UpdateRange(bool prepareRangeTransform)
        {
            if (prepareRangeTransform)
            {
                PrepareRangeTransform();
            }
            try
            {
                _updatingRange = true;
                foreach (UIElement item in Children)
                {
                    UpdateRange(item);
                }
                OnRangeChanged();
            }
            finally
            {
                _updatingRange = false;
            }
        }
        
        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is handled.")]
        protected void SetGraphItem(FrameworkElement item, GraphItem graphItem)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            item.DataContext = graphItem;
        }

        /// <summary>
        /// Linear search over Children that returns the first element linked to graphItem.
        /// </summary>
        protected FrameworkElement GetItem(GraphItem graphItem)
        {
            if (graphItem == null)
            {
                return (null);
            }
            foreach (UIElement item in Children)
            {
                if (GetGraphItem(item) == graphItem)
                {
                    return (item as FrameworkElement);
                }
            }
            return (null);
        }

        protected GraphItem GetGraphItem(UIElement item)
        {
            if (item is FrameworkElement)
            {
                return ((item as FrameworkElement).DataContext as GraphItem);
            }
            return (null);
        }

        /// <summary>
        /// Anything that is not a FrameworkElement, including null, gives false.
        /// </summary>
        protected bool IsGraphItemElement(UIElement item)
        {
            GraphItem graphItem = GetGraphItem(item as FrameworkElement);
            return (graphItem != null);
        }

        protected UIElement GetGraphItemElementAtPoint(Point point)
        {
            FrameworkElement element = GetElementAtPoint(point) as FrameworkElement;
            return (GetGraphItemElement(element));
        }

        /// <summary>
        /// Checks only the element itself and does not walk up to its parents.
        /// </summary>
        UIElement GetGraphItemElement(UIElement item)
        {
            if (IsGraphItemElement(item))
            {
                return (item);
            }
            else
            {
                return (null);
            }
        }

        /// <summary>
        /// Returns the topmost visual hit at point, or null when nothing is hit or the hit visual
        /// is not a UIElement; the canvas itself can be returned because of its transparent
        /// background.
        /// </summary>
        protected UIElement GetElementAtPoint(Point point)
        {
            HitTestResult hitTestResult
                = VisualTreeHelper.HitTest(this, point);
            UIElement element = null;
            if (hitTestResult != null)
            {
                element = hitTestResult.VisualHit as UIElement;
            }
            return (element);
        }

        protected virtual void OnRangeChanged()
        {
        }

        /// <summary>
        /// The right click before the menu opened already selected this item in OnMouseUp.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            _contextMenuGraphItem = GetGraphItem(MouseUpGraphItemElement);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            if (_contextMenuGraphItem != null)
            {
                _contextMenuGraphItem.IsSelected = false;
                _contextMenuGraphItem = null;
            }
        }

        /// <summary>
        /// Gives each instance its own axes instead of the shared default; it is virtual and runs
        /// from the constructor.
        /// </summary>
        protected virtual void InitializeAxes()
        {
            XAxis = CreateDefaultAxis();
            YAxis = CreateDefaultAxis();
        }

        #endregion

        #region Private Funktionen

        /// <summary>
        /// Registers itself on the canvas when created and unregisters when disposed, optionally
        /// rebuilding at that point.
        /// </summary>
        private class CreateItemsDeferrer : IDisposable
        {
            GraphCanvas _canvas;
            bool _callCreateItems;
            [SuppressMessage("Exceedance.Documentation", "EX0001:InvalidOperationExceptionMustBeDocumentedCheck",
                Justification = "exception is documented.")]
            public CreateItemsDeferrer(GraphCanvas canvas, bool callCreateItems)
            {
                // Only one deferral may be active per canvas; DeferCreateItems checks first and
                // returns null instead of reaching this throw.
                if (canvas.IsCreateItemsDeferred)
                {
                    throw new NotSupportedException("CreateItems is already deferred.");
                }
                _canvas = canvas;
                _canvas._createItemsDeferrer = this;
                _callCreateItems = callCreateItems;
            }
            public void Dispose()
            {
                // Cleared before CreateItems, which would otherwise return at once because the
                // deferral is still active.
                _canvas._createItemsDeferrer = null;
                if (_callCreateItems)
                {
                    _canvas.CreateItems();
                }
            }
        }

        /// <summary>
        /// Inside a Panel, takes the side-by-side maximum of ExtraMargin over all sibling
        /// GraphCanvas elements and applies it to each, and to Graphs when the parent is one.
        /// Example: one canvas needs Left 30 and another Left 10 with Bottom 20, so both get Left
        /// 30, Bottom 20. Without a Panel parent the canvas uses its own margin.
        /// </summary>
        private Thickness ExtraMargin
        {
            get { return (_extraMargin); }
            set
            {
                if (_extraMargin == value)
                {
                    return;
                }
                _extraMargin = value;
                if (Parent is Panel)
                {
                    Panel parent = Parent as Panel;
                    Thickness margin, resultMargin;
                    resultMargin = new Thickness();
                    foreach (object item in parent.Children)
                    {
                        GraphCanvas canvas = (item as UIElement) as GraphCanvas;
                        if (canvas != null)
                        {
                            margin = canvas.ExtraMargin;
                            resultMargin.Left = System.Math.Max(resultMargin.Left,
                                margin.Left);
                            resultMargin.Right = System.Math.Max(resultMargin.Right,
                                margin.Right);
                            resultMargin.Top = System.Math.Max(resultMargin.Top,
                                margin.Top);
                            resultMargin.Bottom = System.Math.Max(resultMargin.Bottom,
                                margin.Bottom);
                        }
                    }
                    foreach (object item in parent.Children)
                    {
                        GraphCanvas canvas = (item as UIElement) as GraphCanvas;
                        if (canvas != null)
                        {
                            canvas.Margin = resultMargin;
                        }
                    }
                    if (this.Graphs != null)
                    {
                        this.Graphs.CanvasMargin = resultMargin;
                    }
                }
                else
                {
                    this.Margin = ExtraMargin;
                }
            }
        }

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentExceptionMustBeDocumentedCheck",
            Justification = "exception is documented.")]
        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is documented.")]
        private static Axis CreateDefaultAxis()
        {
            // Default axis over the interval from -1.0 to 1.0.
            return (new Axis(null, new Interval<double>(-1.0, true, 1.0, true, false)));
        }

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exception is handled.")]
        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphCanvas canvas = d as GraphCanvas;
            Axis axis = e.NewValue as Axis;
            if (e.OldValue is Axis)
            {
                PropertyChangedEventManager.RemoveListener(e.OldValue as Axis,
                    canvas, String.Empty);
            }
            PropertyChangedEventManager.AddListener(axis, canvas, String.Empty);
            if (!canvas._skipAxisChange)
            {
                canvas.CreateItems();
            }
            if (axis == canvas.XAxis)
            {
                canvas.OnXAxisChanged();
            }
            else
            {
                canvas.OnYAxisChanged();
            }
        }

        /// <summary>
        /// Each handler marks the event handled so routing stops at this canvas.
        /// </summary>
        private void OnAutoRange(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            AutoRange(true, true);
        }

        private void OnCanAutoRange(object sender, CanExecuteRoutedEventArgs e)
        {
            // Auto-ranging both axes is offered only when both can be auto-ranged.
            e.CanExecute = CanXAutoRange && CanYAutoRange;
            e.Handled = true;
        }

        private void OnXAutoRange(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            AutoRange(true, false);
        }

        private void OnCanXAutoRange(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanXAutoRange;
            e.Handled = true;
        }

        private void OnYAutoRange(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            AutoRange(false, true);
        }

        private void OnCanYAutoRange(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanYAutoRange;
            e.Handled = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            EnsureItems();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            EnsureItems();
        }

        /// <summary>
        /// The first successful pass builds the items; later calls, for example after a resize,
        /// only recompute the transform and reposition the existing children.
        /// </summary>
        private void EnsureItems()
        {
            if (_itemsCreated)
            {
                UpdateRange(true);
            }
            else
            {
                CreateItems();
            }
        }

        /// <summary>
        /// Any change of any axis property rebuilds all items.
        /// </summary>
        private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CreateItems();
        }

        [SuppressMessage("Exceedance.Documentation", "EX0001:ArgumentNullExceptionMustBeDocumentedCheck",
            Justification = "exceptions is documented.")]
        private void PrepareRangeTransform()
        {
            IInterval<double> xRange = XAxis.InverseRange;
            IInterval<double> yRange = YAxis.InverseRange;
            double xFrom = Helper.GetFromValue(xRange, double.Epsilon, true);
            double xTo = Helper.GetToValue(xRange, double.Epsilon, true);
            double yFrom = Helper.GetFromValue(yRange, double.Epsilon, true);
            double yTo = Helper.GetToValue(yRange, double.Epsilon, true);
            double xRangeLength = xTo - xFrom;
            // A zero-length range would divide by zero; double.Epsilon keeps the scale finite
            // though very large.
            if (xRangeLength == 0.0)
            {
                xRangeLength = double.Epsilon;
            }
            double yRangeLength = yTo - yFrom;
            if (yRangeLength == 0.0)
            {
                yRangeLength = double.Epsilon;
            }
            double xScale = ActualWidth / xRangeLength;
            double yScale = ActualHeight / yRangeLength;
            // For a swapped axis the scale is negated and the translation uses the other end, so
            // that end lands at the origin and the direction reverses.
            if (xRange.IsSwapped)
            {
                xScale *= -1.0;
            }
            if (yRange.IsSwapped)
            {
                yScale *= -1.0;
            }
            TranslateTransform translateTransform = RangeTranslateTransform;
            ScaleTransform scaleTransform = RangeScaleTransform;
            translateTransform.X = (xRange.IsSwapped ? -xTo : -xFrom);
            translateTransform.Y = (yRange.IsSwapped ? -yFrom : -yTo);
            scaleTransform.ScaleX = xScale;
            scaleTransform.ScaleY = -yScale;
        }

        #endregion
    }
}
