/*
 * Draws a polar grid in a coordinate space where both axes default to [0, 1] and the center is
 * (0.5, 0.5). The grid has concentric circles spaced one tenth of the X range apart and ten radial
 * lines spread over a full turn. UpdateRange gives each Path's geometry RangeTransform as its
 * Transform, while any range change rebuilds the whole grid through CreateItems.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Common.Containments;

namespace LorsaRa.Math.WPF
{
  public class GraphCanvasPolarAxes : GraphCanvas
  {
    static GraphCanvasPolarAxes()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(GraphCanvasPolarAxes), new FrameworkPropertyMetadata(typeof(GraphCanvasPolarAxes)));
    }

    public GraphCanvasPolarAxes() 
      : base()
    {
      // With both axes on [0, 1], the fixed AxesOrigin of (0.5, 0.5) sits in the middle of the
      // drawing.
      XAxis.Range = new DoubleInterval(0, true, 1, true);
      YAxis.Range = new DoubleInterval(0, true, 1, true);
    }

    public static readonly DependencyProperty ArcStyleProperty = DependencyProperty.Register(
      "ArcStyle", typeof(Style), typeof(GraphCanvasPolarAxes));

    public static readonly DependencyProperty LineStyleProperty = DependencyProperty.Register(
      "LineStyle", typeof(Style), typeof(GraphCanvasPolarAxes));

    public Style ArcStyle
    {
      get
      {
        return (Style)GetValue(ArcStyleProperty);
      }
      set
      {
        SetValue(ArcStyleProperty, value);
      }
    }

    public Style LineStyle
    {
      get
      {
        return (Style)GetValue(LineStyleProperty);
      }
      set
      {
        SetValue(LineStyleProperty, value);
      }
    }

    private Point AxesOrigin
    {
      get
      {
        return new Point(0.5, 0.5);
      }
    }

    /// <summary>
    /// Only Path elements get the transform, applied to their geometry rather than their position.
    /// Other elements are left unchanged.
    /// </summary>
    protected override void UpdateRange(UIElement item)
    {
      if (item is Path)
      {
        (item as Path).Data.Transform = RangeTransform;
      }
    }

    protected override void DoCreateItems()
    {
      CreateAxes();
    }

    /// <summary>
    /// Replaces the base handling with a full rebuild, because the count and radii of the circles
    /// depend on the X range.
    /// </summary>
    protected override void OnRangeChanged()
    {
      CreateItems();
    }

    private void CreateAxes()
    {
      Point center = AxesOrigin;
      Style arcStyle = ArcStyle;
      Style lineStyle = LineStyle;
      Axis xAxis = XAxis;
      Axis yAxis = YAxis;

      // The radius step is one tenth of the X range length, and circles run from the range start
      // up to half its upper end. Example: [0, 1] gives arcSpan 0.1 and radii 0, 0.1 and so on up
      // to 0.5 by repeated addition, with a zero-radius first circle.
      double arcSpan = LorsaRa.Common.Containments.Helper.Length(xAxis.Range) / 10;
      double minArc = xAxis.Range.FromValue;
      double maxArc = xAxis.Range.ToValue / 2;

      for (double arc = minArc; arc <= maxArc; arc += arcSpan)
      {
        AddEllipe(center, arc, arcStyle, arc, yAxis);
      }

      // Angles use a fixed full turn in radians, independent of either axis.
      var xAngleInRange = new DoubleInterval(0, true, 2 * System.Math.PI, true);
      double angleSpan = LorsaRa.Common.Containments.Helper.Length(xAngleInRange) / 10;
      double minAngle = xAngleInRange.FromValue;
      double maxAngle = xAngleInRange.ToValue;

      // The strict bound stops before 2π, giving ten spokes at 0, 0.2π and so on up to 1.8π,
      // without a duplicate at angle 0. Each spoke runs from the center out to radius maxArc.
      for (double angle = minAngle; angle < maxAngle; angle += angleSpan)
      {
        GraphCanvasLines.AddLine(this, center, new Point(center.X + maxArc * System.Math.Cos(angle), center.Y + maxArc * System.Math.Sin(angle)), lineStyle, angle, xAxis);
      }
    }

    /// <summary>
    /// A single ArcSegment cannot draw a full circle when its start and end points coincide, so the
    /// circle is drawn as two clockwise half arcs: from the right edge to the left edge and back.
    /// The tooltip shows the radius.
    /// </summary>
    private Shape AddEllipe(
      Point center,
      double radius,
      Style pathStyle,
      object dataValue,
      object tag)
    {
      var path = new Path() { Tag = tag };

      if (pathStyle != null)
      {
        path.Style = pathStyle;
      }

      var geometry = new PathGeometry();
      path.Tag = dataValue;
      path.ToolTip = dataValue;
      PathFigure pathFigure = new PathFigure();
      pathFigure.StartPoint = new Point(center.X + radius, center.Y);
      pathFigure.Segments.Add(
      new ArcSegment(
        new Point(center.X - radius, center.Y),
        new Size(radius, radius),
        0, true,
        SweepDirection.Clockwise, true));
      pathFigure.Segments.Add(
        new ArcSegment(
        new Point(center.X + radius, center.Y),
        new Size(radius, radius),
        0, true,
        SweepDirection.Clockwise, true));
      geometry.Figures.Add(pathFigure);

      path.Data = geometry;
      Children.Add(path);
      return path;
    }
  }
}
