/*
 * Draws straight lines on a graph canvas: fixed GraphItemLine entries from Lines and, through
 * CreateLines, lines across the plot at positions that CreateLinePoints works out for one axis.
 * When the axis function is a SplineInterpolation with more than one segment, the positions are
 * the x values of its points. Otherwise they are optional lines at the range start and end, plus
 * either the explicit XPoints/YPoints or evenly stepped values. The step is the range length
 * divided by Count + 1 when Count is positive, and Step otherwise. Linear positions also get a
 * faded line halfway between neighbours, and changes to the point lists or to Lines rebuild all
 * items.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LorsaRa.Math.WPF
{
    public class GraphCanvasLines : GraphCanvas
    {
        #region Fields

        /// <summary>
        /// Explicit line positions; when non-empty they replace the stepped positions.
        /// </summary>
        private NotifyChangeList<double> _xPoints;
        private NotifyChangeList<double> _yPoints;
        /// <summary>
        /// Fixed lines, each drawn from Start to End with its own Style.
        /// </summary>
        private NotifyChangeList<GraphItemLine> _lines;

        #endregion Fields

        #region Constructors

        public GraphCanvasLines()
        {
            // Point lists rebuild on every change; see the point change handler.
            _xPoints = new NotifyChangeList<double>(false);
            _yPoints = new NotifyChangeList<double>(false);
            _lines = new NotifyChangeList<GraphItemLine>();
            _xPoints.PropertyChanged += new PropertyChangedEventHandler(OnPointsPropertyChanged);
            _yPoints.PropertyChanged += new PropertyChangedEventHandler(OnPointsPropertyChanged);
            _lines.PropertyChanged += new PropertyChangedEventHandler(OnLinesPropertyChanged);
        }

        static GraphCanvasLines()
        {
            // XStyle and YStyle get no default here; GraphCanvasGrid overrides their metadata with
            // its gray style.
            XStyleProperty = DependencyProperty.Register("XStyle", typeof(Style), typeof(GraphCanvasLines));
            YStyleProperty = DependencyProperty.Register("YStyle", typeof(Style), typeof(GraphCanvasLines));
            XStartProperty = DependencyProperty.Register("XStart", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(0d, OnGraphChanged));
            YStartProperty = DependencyProperty.Register("YStart", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(0d, OnGraphChanged));
            // Steps and counts must not be negative. A step of 0 means no stepped lines, and a
            // count of 0 means the step is used instead of the count; counts default to 4.
            XStepProperty = DependencyProperty.Register("XStep", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(0d, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
            YStepProperty = DependencyProperty.Register("YStep", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(0d, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
            XCountProperty = DependencyProperty.Register("XCount", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(4d, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
            YCountProperty = DependencyProperty.Register("YCount", typeof(double), typeof(GraphCanvasLines),
                new UIPropertyMetadata(4d, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
            XFromProperty = DependencyProperty.Register("XFrom", typeof(bool), typeof(GraphCanvasLines),
                new UIPropertyMetadata(true, OnGraphChanged));
            XToProperty = DependencyProperty.Register("XTo", typeof(bool), typeof(GraphCanvasLines),
                new UIPropertyMetadata(true, OnGraphChanged));
            YFromProperty = DependencyProperty.Register("YFrom", typeof(bool), typeof(GraphCanvasLines),
                new UIPropertyMetadata(true, OnGraphChanged));
            YToProperty = DependencyProperty.Register("YTo", typeof(bool), typeof(GraphCanvasLines),
                new UIPropertyMetadata(true, OnGraphChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphCanvasLines),
                new FrameworkPropertyMetadata(typeof(GraphCanvasLines)));
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Rejects negative steps and counts; zero is allowed.
        /// </summary>
        protected static bool ValidateValueGreaterThanOrEqualTo0(object value)
        {
            return ((double)value) >= 0;
        }

        protected override void DoPrepareContextMenu()
        {
        }
        /// <summary>
        /// Every Path child gets the current RangeTransform on its geometry, not only the children
        /// tied to a GraphItemLine.
        /// </summary>
        protected override void UpdateRange(UIElement item)
        {
            if (item is Path)
            {
                (item as Path).Data.Transform = this.RangeTransform;
            }
        }

        /// <summary>
        /// Erzeugt Linien im Canvas.
        /// </summary>
        /// <param name="pathStyle">Style des Pfads.</param>
        /// <param name="lineFrom">Position des Ursprungswerts der Linien. null für Range.FromValue. Bezogen auf Canvas !</param>
        /// <param name="lineTo">Position der Enden der Linien. null für Range.ToValue. Bezogen auf Canvas !</param>
        protected void CreateLines(Style pathStyle, Axis axis, double? lineFrom, double? lineTo, object tag)
        {
            // Draws one line for each computed position that lies inside the axis range, placed at
            // axis.GetValue of that position. For linear positions, each line except the last also
            // gets a secondary line half a step further on, if that spot is still inside the
            // range.
            bool isEndCondensated;
            bool isLinear;
            Style secondaryStyle = null;
            // Half of the actual step for this axis: the offset of the faded secondary lines.
            double lineHalf = axis == XAxis ? ActualXStep : ActualYStep;
            lineHalf = lineHalf / 2;

            IList<double> linePoints = CreateLinePoints(axis, out isEndCondensated, out isLinear);

            if (linePoints.Count == 0)
            {
                return;
            }
            if (isLinear)
            {
                // The secondary style is based on pathStyle and only lowers the opacity to 0.3.
                secondaryStyle = new Style(typeof(Path), pathStyle);
                secondaryStyle.Setters.Add(new Setter(OpacityProperty, 0.3));
            }
            for (int i = 0; i < linePoints.Count; i++)
            {
                double value = linePoints[i];
                object dataValue = value;
                // Positions outside the axis range are skipped; explicit XPoints/YPoints or spline
                // points can lie there.
                if (axis.Range.Contains(value))
                {
                    bool isEnd = i == linePoints.Count - 1;
                    // An end line too close to the previous position gets no data value, so its
                    // tooltip and Tag are null.
                    if (isEndCondensated && isEnd)
                    {
                        dataValue = null;
                    }
                    CreateLine(pathStyle, axis, axis.GetValue(value), dataValue, lineFrom, lineTo, tag);
                    if (!isEnd && isLinear && axis.Range.Contains(value + lineHalf))
                    {
                        CreateLine(secondaryStyle, axis, axis.GetValue(value + lineHalf), null, lineFrom, lineTo, tag);
                    }
                }
            }
        }
        /// <summary>
        /// Returns positions in axis values, in this order: the from line, the explicit or stepped
        /// values, then the to line. isLinear is false only in the spline case, which returns the
        /// spline's point x values alone and ignores the From/To flags and the point lists.
        /// </summary>
        protected IList<double> CreateLinePoints(Axis axis, out bool isEndCondensated, out bool isLinear)
        {
            isEndCondensated = false;
            bool isX = axis == XAxis;
            List<double> results = new List<double>();
            if (axis.Function is SplineInterpolation && (axis.Function as SplineInterpolation).Segment.Count > 1)
            {
                isLinear = false;
                results.AddRange((axis.Function as SplineInterpolation).Points.Select(p => p.X1));
                return results;
            }
            isLinear = true;
            if (isX ? XFrom : YFrom)
            {
                results.Add( Helper.GetFromValue(axis.Range, Double.Epsilon, false));
            }
            double step = isX ? ActualXStep : ActualYStep;
            IList<double> points = isX ? XPoints : YPoints;
            if (points.Count > 0)
            {
                results.AddRange(points);
            }
            else
            {
                if (step > 0)
                {
                    double start = isX ? XStart : YStart;
                    if (start < axis.Range.FromValue)
                    {
                        start = axis.Range.FromValue;
                    }
                    if (start > axis.Range.ToValue)
                    {
                        start = axis.Range.ToValue;
                    }

                    // n counts steps back from Start to the range start, and truncating toward
                    // zero lands on the first Start-aligned value not below FromValue. Example:
                    // range [0, 10], Start 3 and step 2 give n = -1.5 and a first value of 3 - 2 =
                    // 1, then 3, 5, 7 and 9; 11 is outside.
                    double n = (axis.Range.FromValue - start) / step;
                    // When Start equals the range start, n is 0 and is raised to 1, so the stepped
                    // run begins one step in.
                    if (n == 0) // mindestens 1 Schritt !
                    {
                        n = 1;
                    }
                    double value = start + System.Math.Truncate( n ) * step;
                    // Adds values while the axis range still contains them; a range that holds no
                    // step adds nothing here.
                    while (axis.Range.Contains(value))
                    {
                        results.Add(value);
                        value = value + step;
                    }
                }
            }
            if (isX ? XTo : YTo)
            {
                double toValue = Helper.GetToValue(axis.Range, Double.Epsilon, false);
                // With no From line, points or steps, only the end line is added.
                double lastValue = results.Count > 0 ? results.Last() : Double.NaN;
                // The end line is skipped when it equals the last position within Double.Epsilon,
                // so it is not drawn twice.
                if (results.Count == 0 || !LorsaRa.Common.DoubleHelper.Equal(lastValue, toValue, Double.Epsilon))
                {
                    // Marks an end line that lies at most half a step from the previous position;
                    // in the example above with a to value of 10, |10 - 9| = 1 <= 1 marks it. With
                    // no previous position, lastValue is NaN and the test is false.
                    isEndCondensated = System.Math.Abs(toValue - lastValue) <= step / 2;
                    results.Add(toValue);
                }
            }
            return results;
        }
        /// <summary>
        /// value has already been mapped by axis.GetValue. The line crosses the other axis from
        /// lineFrom to lineTo, which default to the mapped from and to values of the other axis's
        /// range, so an x line is vertical and a y line is horizontal.
        /// </summary>
        protected virtual void CreateLine(Style pathStyle, Axis axis, double value, object dataValue,
            double? lineFrom, double? lineTo, object tag)
        {
            Point pt1;
            Point pt2;
            if (axis == XAxis)
            {
                if (lineFrom == null)
                {
                    lineFrom = YAxis.GetValue(Helper.GetFromValue(YAxis.Range, Double.Epsilon, false));
                }
                if (lineTo == null)
                {
                    lineTo = YAxis.GetValue(Helper.GetToValue(YAxis.Range, Double.Epsilon, false));
                }
                pt1 = new Point(value, lineFrom.Value);
                pt2 = new Point(value, lineTo.Value);
            }
            else
            {
                if (lineFrom == null)
                {
                    lineFrom = XAxis.GetValue(Helper.GetFromValue(XAxis.Range, Double.Epsilon, false));
                }
                if (lineTo == null)
                {
                    lineTo = XAxis.GetValue(Helper.GetToValue(XAxis.Range, Double.Epsilon, false));
                }
                pt1 = new Point(lineFrom.Value, value);
                pt2 = new Point(lineTo.Value, value);
            }
            GraphCanvasLines.AddLine(this, pt1, pt2, pathStyle, dataValue, tag);
        }
        /// <summary>
        /// Only the Lines collection is drawn here; GraphCanvasGrid replaces this to draw axis
        /// lines instead.
        /// </summary>
        protected override void DoCreateItems()
        {
            foreach (GraphItemLine line in this.Lines)
            {
                Path path = AddLine(this, line.Start, line.End, line.Style, 0, null);
                SetGraphItem(path, line);
            }
        }
        #endregion Protected Methods

        #region Internal Methods

        /// <summary>
        /// Builds a two-point Path from start to end, applies pathStyle when one is given, ends
        /// with dataValue as both Tag and tooltip, and appends the path to the canvas's Children.
        /// </summary>
        internal static Path AddLine(GraphCanvas canvas, Point start, Point end, Style pathStyle, object dataValue, object tag)
        {
            Path path = new Path {Tag = tag};
            if (pathStyle != null)
            {
                path.Style = pathStyle;
            }
            PathGeometry pg = new PathGeometry();
            path.Tag = dataValue;
            path.ToolTip = dataValue;
            PathFigure pf = new PathFigure();
            pf.StartPoint = start;
            pf.Segments.Add(new LineSegment(end, true));
            pg.Figures.Add(pf);
            path.Data = pg;
            canvas.Children.Add(path);
            return path;        }

        #endregion Internal Methods
        #region Private Methods

        /// <summary>
        /// Only structural list changes trigger a rebuild; other PropertyChanged events are
        /// ignored.
        /// </summary>
        private void OnPointsPropertyChanged(object sender, EventArgs e)
        {
            if (e is IndexedItemsChangedEventArgs<int>)
            {
                // Explicit points take precedence over the step, so every change rebuilds.
                CreateItems();
            }
        }

        /// <summary>
        /// List changes rebuild all items. A sub-property change other than IsSelected does not
        /// rebuild and only reapplies the range transform through UpdateRange.
        /// </summary>
        private void OnLinesPropertyChanged(object sender, EventArgs e)
        {
            if (e is IndexedItemsChangedEventArgs<int>)
            {
                CreateItems();
            }
            else if (e is SubPropertyChangedEventArgs)
            {
                SubPropertyChangedEventArgs e1 = e as SubPropertyChangedEventArgs;
                if (e1.Sender is GraphItemPoint && LorsaRa.Common.Events.Helper.SinglePropertyName(e1.Arguments) != nameof(GraphItemPoint.IsSelected))
                {
                    UpdateRange(GetItem(e1.Sender as GraphItemLine));
                }
            }
        }
        #endregion Private Methods

        #region Properties

        public static readonly DependencyProperty XFromProperty;
        public static readonly DependencyProperty XToProperty;
        public static readonly DependencyProperty YFromProperty;
        public static readonly DependencyProperty YToProperty;
        public static readonly DependencyProperty XStartProperty;
        public static readonly DependencyProperty YStartProperty;
        public static readonly DependencyProperty XStepProperty;
        public static readonly DependencyProperty YStepProperty;
        public static readonly DependencyProperty XCountProperty;
        public static readonly DependencyProperty YCountProperty;
        public static readonly DependencyProperty XStyleProperty;
        public static readonly DependencyProperty YStyleProperty;

        /// <summary>
        /// Soll ein Linie von Range.From gezeichnet werden ?
        /// </summary>
        public bool XFrom
        {
            get
            {
                return (bool)GetValue(XFromProperty);
            }
            set
            {
                SetValue(XFromProperty, value);
            }
        }
        /// <summary>
        /// Soll ein Linie bis Range.To gezeichnet werden ?
        /// </summary>
        public bool XTo
        {
            get
            {
                return (bool)GetValue(XToProperty);
            }
            set
            {
                SetValue(XToProperty, value);
            }
        }
        /// <summary>
        /// Soll ein Linie von Range.From gezeichnet werden ?
        /// </summary>
        public bool YFrom
        {
            get
            {
                return (bool)GetValue(YFromProperty);
            }
            set
            {
                SetValue(YFromProperty, value);
            }
        }
        /// <summary>
        /// Soll ein Linie bis Range.To gezeichnet werden ?
        /// </summary>
        public bool YTo
        {
            get
            {
                return (bool)GetValue(YToProperty);
            }
            set
            {
                SetValue(YToProperty, value);
            }
        }
        /// <summary>
        /// Startwert der Gitterlinien der X-Achse.
        /// </summary>
        public double XStart
        {
            get
            {
                return (double)GetValue(XStartProperty);
            }
            set
            {
                SetValue(XStartProperty, value);
            }
        }
        /// <summary>
        /// Startwert der Gitterlinien der Y-Achse.
        /// </summary>
        public double YStart
        {
            get
            {
                return (double)GetValue(YStartProperty);
            }
            set
            {
                SetValue(YStartProperty, value);
            }
        }

        /// <summary>
        /// Abstand von Gitterlinien X-Achse.
        /// </summary>
        public double XStep
        {
            get
            {
                return (double)GetValue(XStepProperty);
            }
            set
            {
                SetValue(XStepProperty, value);
            }
        }

        /// <summary>
        /// Abstand von Gitterlinien Y-Achse.
        /// </summary>
        public double YStep
        {
            get
            {
                return (double)GetValue(YStepProperty);
            }
            set
            {
                SetValue(YStepProperty, value);
            }
        }
        /// <summary>
        /// Anzahl der Gitterlinien X-Achse.
        /// </summary>
        public double XCount
        {
            get
            {
                return (double)GetValue(XCountProperty);
            }
            set
            {
                SetValue(XCountProperty, value);
            }
        }
        /// <summary>
        /// Anzahl der Gitterlinien Y-Achse.
        /// </summary>
        public double YCount
        {
            get
            {
                return (double)GetValue(YCountProperty);
            }
            set
            {
                SetValue(YCountProperty, value);
            }
        }
        /// <summary>
        /// Explicit x positions. When non-empty, they replace the stepped lines, while the From/To
        /// lines are still added around them; any edit rebuilds all items.
        /// </summary>
        public IList<double> XPoints
        {
            get
            {
                return this._xPoints;
            }
        }
        /// <summary>
        /// Same rules as XPoints, for the y axis.
        /// </summary>
        public IList<double> YPoints
        {
            get
            {
                return this._yPoints;
            }
        }

        /// <summary>
        /// Count takes precedence over Step: XCount 4 on a range of length 10 gives 10 / 5 = 2,
        /// splitting the range into five parts. XStep is used only when XCount is 0.
        /// </summary>
        public double ActualXStep
        {
            get
            {
                if (XCount > 0)
                {
                    return LorsaRa.Common.Containments.Helper.Length(XAxis.Range) / (XCount + 1);
                }
                return XStep;
            }
        }
        /// <summary>
        /// Same rule as ActualXStep, using YCount, YStep and the y axis range.
        /// </summary>
        public double ActualYStep
        {
            get
            {
                if (YCount > 0)
                {
                    return LorsaRa.Common.Containments.Helper.Length(YAxis.Range) / (YCount + 1);
                }
                return YStep;
            }
        }

        /// <summary>
        /// Style der Gitterlinien X-Achse.
        /// </summary>
        public Style XStyle
        {
            get
            {
                return (Style)GetValue(XStyleProperty);
            }
            set
            {
                SetValue(XStyleProperty, value);
            }
        }

        /// <summary>
        /// Style der Gitterlinien Y-Achse.
        /// </summary>
        public Style YStyle
        {
            get
            {
                return (Style)GetValue(YStyleProperty);
            }
            set
            {
                SetValue(YStyleProperty, value);
            }
        }
        /// <summary>
        /// Adding or removing entries rebuilds all items.
        /// </summary>
        public INotifyChangedList<GraphItemLine> Lines
        {
            get
            {
                return this._lines;
            }
        }

        #endregion Properties

    }
}
