/*
 * Draws X and Y axis lines, ticks, tick labels and axis titles over the lines drawn by the base
 * canvas, and reserves margin for them. XStart and YStart decide whether each axis sits at the
 * start, end or inside of the other axis' range, and so on which side labels and titles go.
 * DoneExtraMargin sizes the margin by measuring labels and titles that are never shown. CreateAxes
 * draws everything after the base items, and the CreateLine override adds a label beside each
 * bounded tick. Several such canvases in one Panel stack outward, each starting past the margins
 * of earlier siblings with matching alignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.WPF;

public class GraphCanvasAxes : GraphCanvasLines
{
    public static readonly DependencyProperty ShowXAxisProperty;
    public static readonly DependencyProperty ShowYAxisProperty;
    public static readonly DependencyProperty ShowXTextProperty;
    public static readonly DependencyProperty ShowYTextProperty;
    public static readonly DependencyProperty XTextProperty;
    public static readonly DependencyProperty YTextProperty;
    public static readonly DependencyProperty XTextTemplateProperty;
    public static readonly DependencyProperty YTextTemplateProperty;
    public static readonly DependencyProperty ShowXTickTextProperty;
    public static readonly DependencyProperty ShowYTickTextProperty;
    public static readonly DependencyProperty XTickTextStyleProperty;
    public static readonly DependencyProperty YTickTextStyleProperty;
    public static readonly DependencyProperty XTickTextFormatProperty;
    public static readonly DependencyProperty YTickTextFormatProperty;
    public static readonly DependencyProperty XTickLengthProperty;
    public static readonly DependencyProperty YTickLengthProperty;
    public static readonly DependencyProperty XTextAlignmentProperty;

    /// <summary>
    /// Every property here except the two templates, the two tick text styles and XTextAlignment
    /// passes OnGraphChanged as its change callback.
    /// </summary>
    static GraphCanvasAxes()
    {
        ShowXAxisProperty = DependencyProperty.Register(nameof(ShowXAxis), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        ShowYAxisProperty = DependencyProperty.Register(nameof(ShowYAxis), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        ShowXTextProperty = DependencyProperty.Register(nameof(ShowXText), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        ShowYTextProperty = DependencyProperty.Register(nameof(ShowYText), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        XTextProperty = DependencyProperty.Register(nameof(XText), typeof(object), typeof(GraphCanvasAxes), new UIPropertyMetadata(null, OnGraphChanged));
        YTextProperty = DependencyProperty.Register(nameof(YText), typeof(object), typeof(GraphCanvasAxes), new UIPropertyMetadata(null, OnGraphChanged));
        XTextTemplateProperty = DependencyProperty.Register(nameof(XTextTemplate), typeof(DataTemplate), typeof(GraphCanvasAxes));
        YTextTemplateProperty = DependencyProperty.Register(nameof(YTextTemplate), typeof(DataTemplate), typeof(GraphCanvasAxes));
        ShowXTickTextProperty = DependencyProperty.Register(nameof(ShowXTickText), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        ShowYTickTextProperty = DependencyProperty.Register(nameof(ShowYTickText), typeof(bool), typeof(GraphCanvasAxes), new UIPropertyMetadata(true, OnGraphChanged));
        XTickTextStyleProperty = DependencyProperty.Register(nameof(XTickTextStyle), typeof(Style), typeof(GraphCanvasAxes));
        YTickTextStyleProperty = DependencyProperty.Register(nameof(YTickTextStyle), typeof(Style), typeof(GraphCanvasAxes));
        // The default format is "{0:G6}", and each tick value is passed to string.Format as
        // argument 0.
        XTickTextFormatProperty = DependencyProperty.Register(nameof(XTickTextFormat), typeof(string), typeof(GraphCanvasAxes), new UIPropertyMetadata("{0:G6}", OnGraphChanged), ValidateTextFormat);
        YTickTextFormatProperty = DependencyProperty.Register(nameof(YTickTextFormat), typeof(string), typeof(GraphCanvasAxes), new UIPropertyMetadata("{0:G6}", OnGraphChanged), ValidateTextFormat);
        // Tick lengths are added to measured text sizes in DoneExtraMargin, and CreateAxes halves
        // them so a tick reaches half its length on each side of its axis.
        XTickLengthProperty = DependencyProperty.Register(nameof(XTickLength), typeof(double), typeof(GraphCanvasAxes), new UIPropertyMetadata(11.0, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
        YTickLengthProperty = DependencyProperty.Register(nameof(YTickLength), typeof(double), typeof(GraphCanvasAxes), new UIPropertyMetadata(11.0, OnGraphChanged), ValidateValueGreaterThanOrEqualTo0);
        XTextAlignmentProperty = DependencyProperty.Register(nameof(XTextAlignment), typeof(HorizontalAlignment), typeof(GraphCanvasAxes), new PropertyMetadata(HorizontalAlignment.Center));

        DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphCanvasAxes), new FrameworkPropertyMetadata(typeof(GraphCanvasAxes)));
        // A default of double.MinValue is at or below any non-NaN range start, so unless XStart or
        // YStart is set the Y axis aligns left and the X axis bottom.
        XStartProperty.AddOwner(typeof(GraphCanvasAxes), new UIPropertyMetadata(double.MinValue));
        YStartProperty.AddOwner(typeof(GraphCanvasAxes), new UIPropertyMetadata(double.MinValue));
        // Default stroke for both axis lines and their ticks: light gray, thickness 2.
        var axisStyle = new Style(typeof(Shape));
        axisStyle.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.LightGray));
        axisStyle.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 2.0));

        XStyleProperty.OverrideMetadata(typeof(GraphCanvasAxes), new PropertyMetadata(axisStyle));
        YStyleProperty.OverrideMetadata(typeof(GraphCanvasAxes), new PropertyMetadata(axisStyle));
    }

    public bool ShowXAxis
    {
        get => (bool)GetValue(ShowXAxisProperty);
        set => SetValue(ShowXAxisProperty, value);
    }

    public bool ShowYAxis
    {
        get => (bool)GetValue(ShowYAxisProperty);
        set => SetValue(ShowYAxisProperty, value);
    }

    public bool ShowXText
    {
        get => (bool)GetValue(ShowXTextProperty);
        set => SetValue(ShowXTextProperty, value);
    }

    public bool ShowYText
    {
        get => (bool)GetValue(ShowYTextProperty);
        set => SetValue(ShowYTextProperty, value);
    }

    public object? XText
    {
        get => GetValue(XTextProperty);
        set => SetValue(XTextProperty, value);
    }

    public object? YText
    {
        get => GetValue(YTextProperty);
        set => SetValue(YTextProperty, value);
    }

    public DataTemplate? XTextTemplate
    {
        get => (DataTemplate?)GetValue(XTextTemplateProperty);
        set => SetValue(XTextTemplateProperty, value);
    }

    public DataTemplate? YTextTemplate
    {
        get => (DataTemplate?)GetValue(YTextTemplateProperty);
        set => SetValue(YTextTemplateProperty, value);
    }

    public double XTickLength
    {
        get => (double)GetValue(XTickLengthProperty);
        set => SetValue(XTickLengthProperty, value);
    }

    public double YTickLength
    {
        get => (double)GetValue(YTickLengthProperty);
        set => SetValue(YTickLengthProperty, value);
    }

    public bool ShowXTickText
    {
        get => (bool)GetValue(ShowXTickTextProperty);
        set => SetValue(ShowXTickTextProperty, value);
    }

    public bool ShowYTickText
    {
        get => (bool)GetValue(ShowYTickTextProperty);
        set => SetValue(ShowYTickTextProperty, value);
    }

    public Style XTickTextStyle
    {
        get => (Style)GetValue(XTickTextStyleProperty);
        set => SetValue(XTickTextStyleProperty, value);
    }

    public Style YTickTextStyle
    {
        get => (Style)GetValue(YTickTextStyleProperty);
        set => SetValue(YTickTextStyleProperty, value);
    }

    public string XTickTextFormat
    {
        get => (string)GetValue(XTickTextFormatProperty);
        set => SetValue(XTickTextFormatProperty, value);
    }

    public string YTickTextFormat
    {
        get => (string)GetValue(YTickTextFormatProperty);
        set => SetValue(YTickTextFormatProperty, value);
    }

    public HorizontalAlignment XTextAlignment
    {
        get => (HorizontalAlignment)GetValue(XTextAlignmentProperty);
        set => SetValue(XTextAlignmentProperty, value);
    }

    public bool IsXYAxis(Axis axis)
    {
        if (axis is null)
            return false;
        if (axis != XAxis && axis != YAxis)
            return false;
        return true;
    }

    /// <summary>
    /// Built per side from room for tick labels and ticks, plus the margin of earlier siblings,
    /// plus the title size. Example: X labels at most 40×16, Y labels 30×16, tick lengths 11, axes
    /// at bottom-left, no siblings. That gives Bottom 16+11 = 27, Top 16/2 = 8, Left 30+11 = 41 and
    /// Right 40/2 = 20.
    /// </summary>
    protected override Thickness DoneExtraMargin
    {
        get
        {
            var margin = new Thickness();
            if(ShowXAxis || ShowYAxis)
            {
                var xAlign = XAxisAlignment;
                var yAlign = YAxisAlignment;
                var prevMargin = PreviousAxesExtraMargin;
                var xSize = MaxXTickTextSize;
                var ySize = MaxYTickTextSize;
                xSize.Height += XTickLength;
                ySize.Width += YTickLength;
                if (ShowXAxis)
                {
                    // The side the X axis faces gets the full label height. The other side needs
                    // only half a Y label height, because Y labels are centered on their ticks and
                    // the outermost one overhangs by half.
                    margin.Top = ((xAlign == AlignmentY.Top) ? xSize.Height : (ySize.Height / 2)) + prevMargin.Top;
                    margin.Bottom = ((xAlign == AlignmentY.Bottom) ? xSize.Height : (ySize.Height / 2)) + prevMargin.Bottom;
                }
                if (ShowYAxis)
                {
                    // Horizontally, the Y axis' side gets the full Y label width, and the other
                    // side half an X label width.
                    margin.Left = ((yAlign == AlignmentX.Left) ? ySize.Width : (xSize.Width / 2)) + prevMargin.Left;
                    margin.Right = ((yAlign == AlignmentX.Right) ? ySize.Width : (xSize.Width / 2)) + prevMargin.Right;
                }
                // Titles go below unless the X axis is top-aligned, and left unless the Y axis is
                // right-aligned, so Center counts as bottom or left. Title elements here are only
                // measured, not added to Children.
                if(ShowXText && XText != null)
                {
                    var el = CreateAxisTextElement(XTextTemplate, XText);
                    var size = el.DesiredSize;
                    if (xAlign == AlignmentY.Top)
                        margin.Top += size.Height;
                    else
                        margin.Bottom += size.Height;
                }
                if (ShowYText && YText != null)
                {
                    var el = CreateAxisTextElement(YTextTemplate, YText);
                    var size = el.DesiredSize;
                    if(yAlign == AlignmentX.Right)
                        margin.Right += size.Width;
                    else
                        margin.Left += size.Width;
                }
            }
            return margin;
        }
    }

    protected override void DoCreateItems()
    {
        base.DoCreateItems();
        CreateAxes();
    }

    /// <summary>
    /// The base class draws the line, and a tick label is added only when both bounds and a data
    /// value are given. CreateAxes passes null bounds for its axis lines, so they get no label. The
    /// label's Tag is replaced by the line's tag.
    /// </summary>
    protected override void CreateLine(Style pathStyle, Axis axis, double value, object? dataValue, double? lineFrom, double? lineTo, object? tag)
    {
        base.CreateLine(pathStyle, axis, value, dataValue, lineFrom, lineTo, tag);

        if (!lineFrom.HasValue || !lineTo.HasValue || dataValue is null)
            return;

        var isXAxis = axis == XAxis;
        if (isXAxis && !ShowXTickText || !isXAxis && !ShowYTickText)
            return;

        var style = isXAxis ? XTickTextStyle : YTickTextStyle;
        var yAlign = XAxisAlignment == AlignmentY.Top;
        var xAlign = YAxisAlignment == AlignmentX.Right;
        var el = CreateTickText(dataValue, isXAxis ? XTickTextFormat : YTickTextFormat, style);
        var desiredSize = el.DesiredSize;
        Point pos;
        // The anchor is in range coordinates. X labels use the tick's upper end on a top axis and
        // its lower end otherwise. Y labels use the right end on a right axis and the left end
        // otherwise.
        if(isXAxis)
            pos = new Point(value, yAlign ? lineTo.Value : lineFrom.Value);
        else
            pos = new Point(xAlign ? lineTo.Value : lineFrom.Value, value);

        if (!isXAxis)
        {
            // Y labels move a further half tick span outward. For example, a tick from 4 to 6 on a
            // left axis anchors its label at 3.
            var addValue = System.Math.Abs((lineTo.Value - lineFrom.Value) / 2);
            pos.X += xAlign ? addValue : -addValue;
        }

        pos = RangeTransform.Transform(pos);

        // X labels are centered on the tick, and placed wholly above the anchor on a top axis. Y
        // labels are centered vertically and sit left of the anchor unless the axis is
        // right-aligned.
        if(isXAxis)
            pos.Offset(-desiredSize.Width / 2, yAlign ? -desiredSize.Height : 0);
        else
            pos.Offset(xAlign ? 0 : -desiredSize.Width, -desiredSize.Height / 2);
        Canvas.SetLeft(el, pos.X);
        Canvas.SetTop(el, pos.Y);
        el.Tag = tag;
        Children.Add(el);
    }

    /// <summary>
    /// The element's own axis tag is tried first. Failing that, a single shown axis is chosen, or
    /// with both shown, the side of the canvas diagonal the point falls on. The result is null when
    /// no axis is shown, or both are and no point is given.
    /// </summary>
    protected Axis? GetAxis(UIElement item, Point? canvasPoint)
    {
        var axis = GetAxis(item);
        if(axis is null && (ShowXAxis || ShowYAxis))
        {
            if(ShowXAxis && !ShowYAxis)
                axis = XAxis;
            else if (!ShowXAxis && ShowYAxis)
                axis = YAxis;
            else if(canvasPoint.HasValue)
            {
                var digSize = new Size2(ActualWidth, ActualHeight);
                if(digSize.HasCircumference)
                {
                    // Y is flipped so the point is measured from the bottom-left corner. Example:
                    // on a 200×100 canvas, the point (100,20) becomes (100,80); 80/100 ≥ 100/200,
                    // so it lies above the diagonal, on the Y axis' side, and resolves to the Y axis.
                    var point = new Vector2(canvasPoint.Value.X, digSize.Height - canvasPoint.Value.Y);
                    if (point.X2 / point.X1 >= digSize.Height / digSize.Width)
                        axis = YAxis;
                    else
                        axis = XAxis;
                }
            }
        }
        return axis;
    }

    /// <summary>
    /// Axis titles, and lines and labels that CreateAxes tags, carry XAxis or YAxis in Tag. Other
    /// tags and non-FrameworkElement items give null.
    /// </summary>
    protected Axis? GetAxis(UIElement item)
    {
        if (!(item is FrameworkElement el))
            return null;
        var axis = el.Tag as Axis;
        if (IsXYAxis(axis))
            return axis;
        return null;
    }

    /// <summary>
    /// Tick positions, labels and margins all depend on the ranges, so any range change rebuilds
    /// every item.
    /// </summary>
    protected override void OnRangeChanged() => CreateItems();

    /// <summary>
    /// A YStart at or below the Y range start gives Bottom, at or above its end gives Top, and
    /// anything between gives Center. For a range of 0..10, YStart 3 gives Center and -5 gives
    /// Bottom. YAxisAlignment applies the same rule to XStart.
    /// </summary>
    private AlignmentY XAxisAlignment
    {
        get
        {
            if (YStart <= YAxis.Range.FromValue)
                return AlignmentY.Bottom;
            if (YStart >= YAxis.Range.ToValue)
                return AlignmentY.Top;
            return AlignmentY.Center;
        }
    }

    private AlignmentX YAxisAlignment
    {
        get
        {
            if (XStart <= XAxis.Range.FromValue)
                return AlignmentX.Left;
            if (XStart >= XAxis.Range.ToValue)
                return AlignmentX.Right;
            return AlignmentX.Center;
        }
    }

    /// <summary>
    /// This is the per-side maximum of DoneExtraMargin over visible GraphCanvasAxes siblings that
    /// come before this one in the parent's Children. Each sibling's DoneExtraMargin therefore
    /// looks only at siblings before it. A sibling's top and bottom count only with a matching X
    /// alignment, and its left and right only with a matching Y alignment. The result is zero with
    /// no axis shown, a non-Panel parent, or both axes centered.
    /// </summary>
    private Thickness PreviousAxesExtraMargin
    {
        get
        {
            var margin = new Thickness();

            if (!ShowXAxis && !ShowYAxis)
                return margin;

            var xAlign = XAxisAlignment;
            var yAlign = YAxisAlignment;
            if (Parent is not Panel panel || (xAlign == AlignmentY.Center && yAlign == AlignmentX.Center))
                return margin;

            foreach (var item in panel.Children)
            {
                if (item is not GraphCanvasAxes graph || graph.Visibility == Visibility.Collapsed)
                    continue;
                
                if (graph == this)
                    break;

                // Example: two bottom-left canvases where the first needs Bottom 27; the second
                // starts its own Bottom from 27.
                var m = graph.DoneExtraMargin;
                if (graph.XAxisAlignment != xAlign)
                    m.Top = m.Bottom = 0;
                if (graph.YAxisAlignment != yAlign)
                    m.Left = m.Right = 0;

                margin.Left = System.Math.Max(m.Left, margin.Left);
                margin.Right = System.Math.Max(m.Right, margin.Right);
                margin.Top = System.Math.Max(m.Top, margin.Top);
                margin.Bottom = System.Math.Max(m.Bottom, margin.Bottom);
            }

            return margin;
        }
    }

    /// <summary>
    /// The axes cross, in range values, at YStart or XStart when centered. Otherwise they cross at
    /// the start or end of the other axis' range, as Helper.GetFromValue or GetToValue returns it.
    /// </summary>
    private Point AxesOrigin
    {
        get
        {
            var origin = new Point();
            switch (XAxisAlignment)
            {
                case AlignmentY.Bottom:
                    origin.Y = Helper.GetFromValue(YAxis.Range, double.Epsilon, false);
                    break;
                case AlignmentY.Center:
                    origin.Y = YStart;
                    break;
                case AlignmentY.Top:
                    origin.Y = Helper.GetToValue(YAxis.Range, double.Epsilon, false);
                    break;
            }
            switch (YAxisAlignment)
            {
                case AlignmentX.Left:
                    origin.X = Helper.GetFromValue(XAxis.Range, double.Epsilon, false);
                    break;
                case AlignmentX.Center:
                    origin.X = XStart;
                    break;
                case AlignmentX.Right:
                    origin.X = Helper.GetToValue(XAxis.Range, double.Epsilon, false);
                    break;
            }
            return origin;
        }
    }

    /// <summary>
    /// The shift that moves these axes past earlier siblings' axes. The larger horizontal and
    /// larger vertical margins go through the inverse of RangeScaleTransform and lose their sign.
    /// The shift then points down for a bottom X axis and left for a left Y axis, and stays
    /// positive otherwise.
    /// </summary>
    private Point AxesOffset
    {
        get
        {
            var margin = PreviousAxesExtraMargin;
            var offset = new Point(System.Math.Max(margin.Left, margin.Right), System.Math.Max(margin.Top, margin.Bottom));
            var inverseTransform = RangeScaleTransform.Inverse;
            if(inverseTransform is not null)
                offset = inverseTransform.Transform(offset);

            if (offset.X < 0)
                offset.X = -offset.X;
            if (offset.Y < 0)
                offset.Y = -offset.Y;

            if (XAxisAlignment == AlignmentY.Bottom)
                offset.Y = -offset.Y;
            if (YAxisAlignment == AlignmentX.Left)
                offset.X = -offset.X;

            return offset;
        }
    }

    /// <summary>
    /// The widest and tallest labels over every CreateLinePoints value are found separately, so the
    /// two may come from different labels; with no points the size is 0×0. Each read builds and
    /// measures new text blocks. MaxYTickTextSize does the same for Y.
    /// </summary>
    private Size MaxXTickTextSize
    {
        get
        {
            var size = new Size();
            foreach (var point in CreateLinePoints(XAxis, out _, out _))
            {
                var desiredSize = CreateTickText(point, XTickTextFormat, XTickTextStyle).DesiredSize;
                if (size.Width < desiredSize.Width)
                    size.Width = desiredSize.Width;
                if (size.Height < desiredSize.Height)
                    size.Height = desiredSize.Height;
            }
            return size;
        }
    }

    private Size MaxYTickTextSize
    {
        get
        {
            var size = new Size();
            foreach (var point in CreateLinePoints(YAxis, out _, out _))
            {
                var desiredSize = CreateTickText(point, YTickTextFormat, YTickTextStyle).DesiredSize;
                if (size.Width < desiredSize.Width)
                    size.Width = desiredSize.Width;
                if (size.Height < desiredSize.Height)
                    size.Height = desiredSize.Height;
            }
            return size;
        }
    }

    /// <summary>
    /// The crossing from AxesOrigin is mapped through each axis' GetValue and shifted by
    /// AxesOffset. The result is the constant coordinate of each axis line and the center of its
    /// ticks.
    /// </summary>
    private void CreateAxes()
    {
        if(!ShowXAxis && !ShowYAxis)
            return;
        var origin = AxesOrigin;
        var offset = AxesOffset;
        var actualOrigin = new Point(
            XAxis.GetValue(origin.X) + offset.X,
            YAxis.GetValue(origin.Y) + offset.Y);

        // The X axis is a line of constant Y, so it is drawn along YAxis and tagged XAxis.
        if (ShowXAxis)
            CreateLine(XStyle, YAxis, actualOrigin.Y, origin.Y, null, null, XAxis);
        if (ShowYAxis)
            CreateLine(YStyle, XAxis, actualOrigin.X, origin.X, null, null, YAxis);

        // Half tick lengths are converted into range units and made positive. X holds the Y axis'
        // half length, because Y axis ticks extend horizontally.
        Point tickSize = new Point(YTickLength / 2, XTickLength / 2);
        var scaleTranfsorm = RangeScaleTransform.Inverse;
        if (scaleTranfsorm is not null)
            tickSize = scaleTranfsorm.Transform(tickSize);

        tickSize = new(System.Math.Abs(tickSize.X), System.Math.Abs(tickSize.Y));

        if (ShowXAxis)
            CreateLines(XStyle, XAxis, actualOrigin.Y - tickSize.Y, actualOrigin.Y + tickSize.Y, XAxis);
        if (ShowYAxis)
            CreateLines(YStyle, YAxis, actualOrigin.X - tickSize.X, actualOrigin.X + tickSize.X, YAxis);

        var transformedThirdPoint = RangeTransform.Transform(actualOrigin);
        if (ShowXText)
        {
            var textElement = CreateAxisTextElement(XTextTemplate, XText);
            var tickTextSize = MaxXTickTextSize;
            tickTextSize.Height += XTickLength / 2;
            // XTextAlignment places the X title over the full width: at width 400, a 60-wide
            // centered title starts at 170. Vertically it sits past the tallest tick label plus
            // half a tick length, above the axis only when the axis is at the top.
            var textElementLoc = new Point(
                XTextAlignment == HorizontalAlignment.Right ? ActualWidth - textElement.DesiredSize.Width :
                    (XTextAlignment == HorizontalAlignment.Left ? 0 : (ActualWidth / 2) - (textElement.DesiredSize.Width / 2)),
                transformedThirdPoint.Y + (XAxisAlignment == AlignmentY.Top ? -textElement.DesiredSize.Height - tickTextSize.Height : tickTextSize.Height));
            Canvas.SetLeft(textElement, textElementLoc.X);
            Canvas.SetTop(textElement, textElementLoc.Y);
            textElement.Tag = XAxis;
            Children.Add(textElement);
        }

        if (ShowYText)
        {
            var textElement = CreateAxisTextElement(YTextTemplate, YText);
            var tickTextSize = MaxYTickTextSize;
            tickTextSize.Width += YTickLength / 2;
            // The Y title is centered vertically, just beyond the widest Y label plus half a tick
            // length, on the right only for a right-aligned axis.
            var textElementLoc = new Point(
                transformedThirdPoint.X + (YAxisAlignment == AlignmentX.Right ? tickTextSize.Width : -textElement.DesiredSize.Width - tickTextSize.Width),
                (ActualHeight / 2) - (textElement.DesiredSize.Height / 2));
            Canvas.SetLeft(textElement, textElementLoc.X);
            Canvas.SetTop(textElement, textElementLoc.Y);
            textElement.Tag = YAxis;
            Children.Add(textElement);
        }
    }

    /// <summary>
    /// The raw value is kept as Tag and tooltip, while the text shows the formatted value.
    /// </summary>
    private TextBlock CreateTickText(object dataValue, string format, Style style)
    {
        var textBlock = CreateTextBlockAndMeasureIt(string.Format(format, dataValue), style);
        textBlock.Tag = dataValue;
        textBlock.ToolTip = dataValue;
        return textBlock;
    }

    /// <summary>
    /// For example, "{0:F2} m" passes and "F2" is rejected.
    /// </summary>
    private static bool ValidateTextFormat(object value) => ((string)value).Contains("{0");

    /// <summary>
    /// The result is measured with double.MaxValue in both dimensions, so callers can read
    /// DesiredSize before layout. Without a template it is a text block showing the string, or
    /// ToString() of any other object.
    /// </summary>
    private static FrameworkElement CreateAxisTextElement(DataTemplate dataTemplate, object dataContext)
    {
        if(dataTemplate is null)
        {
            var str = dataContext as string;
            if (str is null && dataContext is not null)
                str = dataContext.ToString();
            return CreateTextBlockAndMeasureIt(str, null);
        }
        else
        {
            var el = (LorsaRa.UI.WPF.Helper.LoadTemplatedContentWithBindings(dataTemplate, dataContext, true) as FrameworkElement)!;
            el.Measure(new Size(double.MaxValue, double.MaxValue));
            return el;
        }
    }
}
