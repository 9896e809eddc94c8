/*
 * Draws each function in the Functions list as a WPF Path by sampling it across the visible x
 * range. ProcessFunction walks every interval of a function's domain, clipped to the x axis range
 * and to the item's own Range. It steps x by an increment that OnRangeChanged derives from
 * PathIncrement, and hands each interval and each point to callbacks. CreateFunction uses those
 * callbacks to build polyline figures that break where points leave the plotted area, and
 * YAutoRange reuses the same walk to find the lowest and highest y. A change to the list rebuilds
 * all items, a change to one function's properties rebuilds only its path, and the Function
 * dependency property replaces the whole list with a single item.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Math.Functions;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
    public class GraphCanvasFunctions : GraphCanvas
    {
        #region Fields

        /// <summary>
        /// Raises PropertyChanged both for list changes and for property changes inside its items;
        /// ProcessFunction holds these notifications back while it samples, through
        /// SuppressFunctionsChangeNotifications.
        /// </summary>
        private NotifyChangeList<GraphItemFunction> _functions;
        /// <summary>
        /// Sampling step in x axis units, set by OnRangeChanged; zero means it has not been
        /// computed yet, and GetXIncrement uses that as its cue to compute it.
        /// </summary>
        private double _xIncrement;
        /// <summary>
        /// Sampling step measured after RangeScaleTransform; OnRangeChanged maps it back into x
        /// axis units. The PathIncrement setter keeps it positive.
        /// </summary>
        private double _pathIncrement = 1;

        #endregion Fields

        #region Constructors

        public GraphCanvasFunctions()
        {
            _functions = new NotifyChangeList<GraphItemFunction>();
            _functions.PropertyChanged += new PropertyChangedEventHandler(OnFunctionsPropertyChanged);
            // By default, points outside the visible area split a curve into separate figures; see
            // the point callback in CreateFunction.
            CheckPointsPositions = true;
        }

        static GraphCanvasFunctions()
        {
            // Setting Function clears Functions and, when the new value is a GraphItemFunction,
            // adds it, so the property works as a one-function shortcut over the list.
            FunctionProperty = DependencyProperty.Register("Function", typeof(GraphItemFunction), typeof(GraphCanvasFunctions),
                new PropertyMetadata(null, new PropertyChangedCallback(OnFunctionChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphCanvasFunctions), new FrameworkPropertyMetadata(typeof(GraphCanvasFunctions)));
            // Default path style for all instances: blue, 2 units thick. CreateFunction applies it
            // before any style of the function itself.
            var functionStyle = new Style(typeof(Shape));
            functionStyle.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.Blue));
            functionStyle.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 2d));
            FunctionStyleProperty = DependencyProperty.Register("FunctionStyle", typeof(Style), typeof(GraphCanvasFunctions),
                new PropertyMetadata(functionStyle));
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Computes the step lazily by calling OnRangeChanged when no range change has set it yet.
        /// It can still return 0, for example when the scale transform has no inverse, and
        /// ProcessFunction then skips the interval.
        /// </summary>
        private double GetXIncrement()
        {
            if (_xIncrement == 0)
            {
                OnRangeChanged();
            }
            return _xIncrement;
        }

        /// <summary>
        /// A structural change to the list rebuilds all items. A property change inside one
        /// function rebuilds only that function's path, except a change to IsSelected, which
        /// rebuilds nothing.
        /// </summary>
        private void OnFunctionsPropertyChanged(object sender, EventArgs e)
        {
            if (e is IndexedItemsChangedEventArgs<int>)
            {
                CreateItems();
            }
            else if (e is SubPropertyChangedEventArgs)
            {
                SubPropertyChangedEventArgs e1 = e as SubPropertyChangedEventArgs;
                if (e1.Sender is GraphItemFunction && LorsaRa.Common.Events.Helper.SinglePropertyName(e1.Arguments) != nameof(GraphItemFunction.IsSelected))
                {
                    RecreateFunction(e1.Sender as GraphItemFunction);
                }
            }
        }

        private static void OnFunctionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphCanvasFunctions graphFunctions = d as GraphCanvasFunctions;
            // The list is cleared even when the new value is null, so setting Function to null
            // empties Functions.
            graphFunctions.Functions.Clear();
            if (e.NewValue is GraphItemFunction)
            {
                graphFunctions.Functions.Add(e.NewValue as GraphItemFunction);
            }
        }

        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Builds a Path from sampled points. Each run of drawn points becomes its own PathFigure,
        /// whose start point is the run's first point and whose single PolyLineSegment holds the
        /// rest, and each new interval from ProcessFunction starts a new figure. The path gets
        /// FunctionStyle, then the function's own Style, the function as its graph item and Info as
        /// its tooltip, and it is inserted at index or appended when index is negative.
        /// </summary>
        protected Path CreateFunction(GraphItemFunction function, int index)
        {
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = null;
            PolyLineSegment polylineSegment = null;
            bool lastWasInRange = false;
            ProcessFunction(function, i =>
            {
                pathFigure = null;
            },
            (x, y) =>
            {
                bool isInRange;
                // isInRange is reported by the axis mapping together with the mapped point.
                Point pt = GetRangePointFromAxes(x, y, out isInRange);
                if (!CheckPointsPositions)
                {
                    isInRange = true;
                }
                // The first point past the visible area is still drawn so the line reaches the
                // edge, and only the next out-of-range point ends the figure. Example: in, in,
                // out, out, in draws points 1 to 3 as one figure, skips point 4 and starts a new
                // figure at point 5.
                if (!isInRange)
                {
                    if (lastWasInRange)
                    {
                        isInRange = true;
                    }
                    lastWasInRange = false;
                }
                else
                {
                    lastWasInRange = true;
                }
                if (isInRange)
                {
                    if (pathFigure == null)
                    {
                        pathFigure = new PathFigure();
                        pathFigure.StartPoint = pt;
                        pathGeometry.Figures.Add(pathFigure);
                        // The start point belongs to the figure, so the segment starts empty and
                        // collects only the points that follow.
                        pathFigure.Segments.Add(polylineSegment = new PolyLineSegment());
                    }
                    else
                    {
                        polylineSegment.Points.Add(pt);
                    }
                }
                else
                {
                    pathFigure = null;
                }
            });

            Path path = new Path();
            if (FunctionStyle != null)
            {
                path.Style = FunctionStyle;
            }
            // The function's Style is combined through BaseOn with the style set just before; when
            // FunctionStyle is null, path.Style is still null at this point.
            if (function.Style != null)
            {
                path.Style = function.Style.BaseOn(path.Style, false);
            }
            path.Data = pathGeometry;
            SetGraphItem(path, function);
            path.ToolTip = function.Info;
            if (index >= 0)
            {
                Children.Insert(index, path);
            }
            else
            {
                Children.Add(path);
            }
            return path;
        }

        /// <summary>
        /// Appends one path per function, in the order of Functions.
        /// </summary>
        protected override void DoCreateItems()
        {
            if (Functions == null)
            {
                return;
            }
            foreach (GraphItemFunction i in Functions)
            {
                CreateFunction(i, -1);
            }
        }

        /// <summary>
        /// Keeps the path's place among Children by removing the old path and inserting the new one
        /// at the same index. When no old path is found, pos is -1 and the new path is appended.
        /// UpdateRange then gives the new path the current range transform.
        /// </summary>
        protected virtual void RecreateFunction(GraphItemFunction function)
        {
            int pos = Children.IndexOf(GetItem(function));
            if (pos >= 0)
            {
                Children.RemoveAt(pos);
            }
            UpdateRange(CreateFunction(function, pos));
        }
        /// <summary>
        /// Applies RangeTransform to the geometry of graph item elements; the cast expects them to
        /// be the Paths built by CreateFunction.
        /// </summary>
        protected override void UpdateRange(UIElement item)
        {
            if (IsGraphItemElement(item))
            {
                (item as Path).Data.Transform = RangeTransform;
            }
        }
        /// <summary>
        /// Maps the point (PathIncrement, 0) through the inverse of RangeScaleTransform and keeps
        /// the size of its x part. Example: if the scale maps 1 x unit to 50 units, a PathIncrement
        /// of 1 gives an x step of 0.02. When the transform has no inverse, the previous step stays
        /// in place.
        /// </summary>
        protected override void OnRangeChanged()
        {
            GeneralTransform gt = RangeScaleTransform.Inverse;
            if (gt == null)
            {
                return;
            }
            Point pt = new Point(PathIncrement, 0);
            pt = gt.Transform(pt);
            
            _xIncrement = System.Math.Abs(pt.X);
        }

        /// <summary>
        /// Prozess methode für eine Funktion.
        /// Ruft processFunctionInterval für jedes Intervall des Definitionsbereichs im sichtbaren Bereich auf
        /// und processFunctionPoint für jeden berechneten Punkt.
        /// </summary>
        protected void ProcessFunction(GraphItemFunction function, Action<IInterval<double>> processFunctionInterval,
            Action<double, double> processFunctionPoint)
        {
            // At least one callback is needed; either one may be null alone, as YAutoRange passes
            // only a point callback.
            if (processFunctionInterval == null && processFunctionPoint == null)
            {
                throw new ArgumentException("processFunctionInterval or processFunctionPoint must be non-null.");
            }


            // Notifications from the function list are held back for the whole walk and released
            // when the returned object is disposed at the end of the using block.
            using (this.SuppressFunctionsChangeNotifications())
            {
                // A function without a domain yields no intervals and no points.
                if (function.Function.Domain != null)
                {
                    // A NotSupportedException from the domain or from evaluation ends the walk
                    // silently; points reported before it stay reported.
                    try
                    {
                        foreach (IInterval<double> d in function.Function.Domain.Intervals())
                        {
                            // Each domain interval is clipped first to the visible x range and
                            // then to the item's Range, and any interval left empty is skipped.
                            DoubleInterval? rd = DoubleInterval.Intersect(d, this.XAxis.Range);
                            if (rd != null)
                            {
                                if (function.Range != null)
                                {
                                    rd = DoubleInterval.Intersect((IInterval<double>)rd, function.Range);
                                    if (rd == null)
                                    {
                                        continue;
                                    }
                                }
                                if (processFunctionInterval != null)
                                {
                                    processFunctionInterval(rd);
                                }
                                // Sampling runs from the start to the end of the clipped interval,
                                // both ends included.
                                double x = Helper.GetFromValue(rd, Double.Epsilon, false);
                                double toX = Helper.GetToValue(rd, Double.Epsilon, false);
                                double xStep = this.GetXIncrement();
                                // A zero step would never move x forward, so the interval is
                                // skipped.
                                if (xStep <= 0)
                                {
                                    continue;
                                }
                                // Samples x, x + step and so on, and then always toX itself. Once
                                // a step leaves the interval, x is set to toX for one last
                                // evaluation, and after that x becomes +Infinity to end the loop.
                                // Example: the interval [0, 1] with step 0.4 samples 0, 0.4, 0.8
                                // and 1.
                                while (x <= toX)
                                {
                                    double y = function.Function.Evaluate(x);
                                    if (processFunctionPoint != null)
                                    {
                                        processFunctionPoint(x, y);
                                    }
                                    if (x == toX)
                                    {
                                        x = Double.PositiveInfinity;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            x += xStep;
                                        }
                                        catch (OverflowException)
                                        {
                                            x = Double.PositiveInfinity;
                                        }
                                        if (!rd.Value.Contains(x))
                                        {
                                            x = toX;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Disposing the returned object ends the suppression.
        /// </summary>
        protected IDisposable SuppressFunctionsChangeNotifications()
        {
            return this._functions.SuppressChangeNotifications(null);
        }
        #endregion Protected Methods

        #region Properties

        public static readonly DependencyProperty FunctionStyleProperty;
        public static readonly DependencyProperty FunctionProperty;

        public GraphItemFunction Function
        {
            get
            {
                return (GraphItemFunction)GetValue(FunctionProperty);
            }
            set
            {
                SetValue(FunctionProperty, value);
            }
        }

        /// <summary>
        /// Returns the list itself, so additions and removals made through it reach
        /// OnFunctionsPropertyChanged.
        /// </summary>
        public INotifyChangedList<GraphItemFunction> Functions
        {
            get
            {
                return this._functions;
            }
        }

        public Style FunctionStyle
        {
            get
            {
                return (Style)GetValue(FunctionStyleProperty);
            }
            set
            {
                SetValue(FunctionStyleProperty, value);
            }
        }

        /// <summary>
        /// The setter does not recompute the x step. A new value takes effect at the next
        /// OnRangeChanged.
        /// </summary>
        public double PathIncrement
        {
            get
            {
                return _pathIncrement;
            }
            set
            {
                // The new value must be positive.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(PathIncrement), value, "Must be > 0.");
                }
                _pathIncrement = value;
            }
        }
        /// <summary>
        /// Samples every function with the same walk used for drawing and returns the closed
        /// interval of all y values met. It returns null when there are no functions.
        /// </summary>
        public override IInterval<double> YAutoRange
        {
            get
            {
                if (Functions.Count == 0)
                {
                    return null;
                }
                // Seeded with the opposite extremes so the first sampled y sets both. A NaN y
                // fails both comparisons and is ignored.
                double min = Double.MaxValue;
                double max = Double.MinValue;
                foreach (GraphItemFunction f in Functions)
                {
                    this.ProcessFunction(f, null, (x, y) =>
                    {
                        if (min > y)
                        {
                            min = y;
                        }
                        if (max < y)
                        {
                            max = y;
                        }
                    });
                }
                // No sampled point at all gives no usable range.
                if (min > max)
                {
                    return null;
                }
                DoubleInterval range = new DoubleInterval(min, true, max, true);
                // A flat curve gives no usable range.
                if (range.Length == 0)
                {
                    return null;
                }
                return range;
            }
        }
        /// <summary>
        /// Uses the same test as the first check in YAutoRange, although that getter can still
        /// return null.
        /// </summary>
        public override bool CanYAutoRange
        {
            get
            {
                return Functions.Count > 0;
            }
        }
        /// <summary>
        /// When false, every sampled point counts as in range, so each domain interval is drawn as
        /// one unbroken figure.
        /// </summary>
        public bool CheckPointsPositions
        {
            get;
            set;
        }

        #endregion Properties
    }
}
