/*
 * Draws a list of data points as Path shapes on a graph canvas and places each one by converting
 * its axis coordinates through GetRangePointFromAxes and RangeTransform. The points live in a
 * notifying list. An indexed change to that list rebuilds every item through CreateItems. A
 * property change on one point, other than IsSelected, repositions only that point's element
 * through UpdateRange. The auto-range properties report the closed min-to-max span of X or Y, and
 * the extra margin equals the measured size of one styled point shape on each side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
  /// <summary>
  /// XAML child content is added to PointsList, which is Points cast to the non-generic IList.
  /// </summary>
  [ContentProperty("PointsList")]
  public class GraphCanvasPoints : GraphCanvas
  {
    static GraphCanvasPoints()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(GraphCanvasPoints), new FrameworkPropertyMetadata(typeof(GraphCanvasPoints)));
    }

    public GraphCanvasPoints()
    {
      // The list is created once and the field is never reassigned, so this subscription is how
      // every later list edit reaches the drawn elements.
      _points = new NotifyChangeList<GraphItemPoint>();
      _points.PropertyChanged += OnPointsChanged;
    }

    public static readonly DependencyProperty PointStyleProperty = DependencyProperty.Register(
      "PointStyle", typeof(Style), typeof(GraphCanvasPoints));

    public INotifyChangedList<GraphItemPoint> Points
    {
      get
      {
        return _points;
      }
    }

    public IList PointsList
    {
      get
      {
        return Points as IList;
      }
    }

    public Style PointStyle
    {
      get
      {
        return (Style)GetValue(PointStyleProperty);
      }
      set
      {
        SetValue(PointStyleProperty, value);
      }
    }

    /// <summary>
    /// Returns null for fewer than two points or when every X is equal. CanXAutoRange can therefore
    /// be true while this is still null. Example: X values 3, 1, 4 give the closed interval [1, 4].
    /// </summary>
    public override IInterval<double> XAutoRange
    {
      get
      {
        if (Points.Count < 2)
        {
          return null;
        }

        // Seeding min with MaxValue and max with MinValue lets the first point replace both.
        var min = double.MaxValue;
        var max = double.MinValue;

        foreach (GraphItemPoint point in Points)
        {
          if (min > point.Point.X)
          {
            min = point.Point.X;
          }
          if (max < point.Point.X)
          {
            max = point.Point.X;
          }
        }

        var result = new DoubleInterval(min, true, max, true);

        // All X values are equal, so the interval has zero width and no range is reported.
        if (result.Length == 0)
        {
          return null;
        }
        return result;
      }
    }

    /// <summary>
    /// Same scan as XAutoRange on the Y values. Example: Y values 2, 2, 5 give [2, 5], and Y values
    /// 2, 2 give null.
    /// </summary>
    public override IInterval<double> YAutoRange
    {
      get
      {
        if (Points.Count < 2)
        {
          return null;
        }

        var min = double.MaxValue;
        var max = double.MinValue;

        foreach (GraphItemPoint point in Points)
        {
          if (min > point.Point.Y)
          {
            min = point.Point.Y;
          }
          if (max < point.Point.Y)
          {
            max = point.Point.Y;
          }
        }

        var result = new DoubleInterval(min, true, max, true);

        if (result.Length == 0)
        {
          return null;
        }
        return result;
      }
    }

    public override bool CanXAutoRange
    {
      get
      {
        return Points.Count >= 2;
      }
    }

    public override bool CanYAutoRange
    {
      get
      {
        // Both checks depend only on the point count, so they always agree.
        return CanXAutoRange;
      }
    }

    protected override Thickness DoneExtraMargin
    {
      get
      {
        return ExtraMarginInternal;
      }
    }

    /// <summary>
    /// Builds a throwaway Path with PointStyle, measures it with effectively unlimited space, and
    /// uses its desired width for left and right and its desired height for top and bottom. A
    /// marker measuring 6 by 4 yields Thickness(6, 4, 6, 4). Each read creates and measures a new
    /// Path, and without a style the result is zero.
    /// </summary>
    internal Thickness ExtraMarginInternal
    {
      get
      {
        if (PointStyle == null)
        {
          return new Thickness();
        }

        var path = new Path() { Style = PointStyle };

        path.Measure(new Size(double.MaxValue, double.MaxValue));

        return new Thickness(
          path.DesiredSize.Width, path.DesiredSize.Height, path.DesiredSize.Width, path.DesiredSize.Height);
      }
    }

    protected override void DoCreateItems()
    {
      // With no points nothing is created.
      if (Points != null && Points.Count > 0)
      {
        CreatePoints();
      }
    }

    /// <summary>
    /// Elements that are not graph items are ignored. A point outside the current range is
    /// collapsed rather than removed, so it shows again once a later update finds it in range.
    /// In-range points are mapped through RangeTransform and placed with Canvas.Left and
    /// Canvas.Top.
    /// </summary>
    protected override void UpdateRange(UIElement item)
    {
      if (!IsGraphItemElement(item))
      {
        return;
      }

      var graphPoint = GetGraphItem(item) as GraphItemPoint;
      bool rangeOk;
      Point canvasPoint = GetRangePointFromAxes(graphPoint.Point.X, graphPoint.Point.Y, out rangeOk);

      if (!rangeOk)
      {
        item.Visibility = Visibility.Collapsed;
        return;
      }
      item.Visibility = Visibility.Visible;

      Point point = RangeTransform.Transform(canvasPoint);

      Canvas.SetLeft(item, point.X);
      Canvas.SetTop(item, point.Y);
    }

    /// <summary>
    /// Only points inside the current range get an element. Unlike UpdateRange, out-of-range points
    /// get no collapsed placeholder here.
    /// </summary>
    private void CreatePoints()
    {
      foreach (var point in Points)
      {
        bool rangeOk;
        Point canvasPoint = GetRangePointFromAxes(point.Point.X, point.Point.Y, out rangeOk);

        if (rangeOk)
        {
          CreatePoint(canvasPoint, point);
        }
      }
    }

    /// <summary>
    /// PointStyle is the base style, and a per-point Style is layered over it through
    /// StyleHelper.BaseOn. SetGraphItem links the shape back to its data item, so GetGraphItem and
    /// GetItem can map in both directions. The tooltip shows Info when set, otherwise the raw point
    /// coordinates.
    /// </summary>
    private void CreatePoint(Point point, GraphItemPoint dataPoint)
    {
      var path = new Path();

      if (PointStyle != null)
      {
        path.Style = PointStyle;
      }

      if (dataPoint.Style != null)
      {
        path.Style = StyleHelper.BaseOn(dataPoint.Style, path.Style, false);
      }

      SetGraphItem(path, dataPoint);

      path.ToolTip = dataPoint.Info != null ? dataPoint.Info : (object)dataPoint.Point;

      Children.Add(path);
    }

    private void OnPointsChanged(object sender, EventArgs e)
    {
      // An indexed add, remove or replace rebuilds all items.
      if (e is IndexedItemsChangedEventArgs<int>)
      {
        CreateItems();
      }
      else if (e is SubPropertyChangedEventArgs)
      {
        var args = e as SubPropertyChangedEventArgs;
        var point = args.Sender as GraphItemPoint;

        // A change to one point's properties moves only its element. IsSelected changes are
        // skipped because they do not affect position.
        if (point != null && LorsaRa.Common.Events.Helper.SinglePropertyName(args.Arguments) != "IsSelected")
        {
          UpdateRange(GetItem(point));
        }
      }
    }

    private NotifyChangeList<GraphItemPoint> _points;
  }
}
