/*
 * Shows a temperature profile for a calculation: a red polyline through three points that put the
 * temperature at the middle and the maximum temperature at heights 0.5, 0.75 and 1 on the vertical
 * axis, with the points marked and labelled. OnApplyTemplate configures the template's Graphs
 * control, adds the function and point canvases and draws once. After that, replacing
 * CalculationData or any property change on it restarts a one-second timer, and Setup rebuilds the
 * curve when it fires.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI.Derived;
using LorsaRa.Math;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.WPF;
using LorsaRa.UI.WPF;
using CalreLor.Core.TemperatureCalculations;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace CalreLor.Core.WPF
{
  public class TemperatureChartViewer : Control, IWeakEventListener
  {
    public static readonly DependencyProperty CalculationDataProperty;

    /// <summary>
    /// Each change restarts the timer and Setup stops it, so a burst of changes less than a second
    /// apart yields one rebuild a second after the last.
    /// </summary>
    private DispatcherTimer _setupTimer;

    static TemperatureChartViewer()
    {
      CalculationDataProperty = DependencyProperty.Register("CalculationData",
          typeof(CalculationData), typeof(TemperatureChartViewer),
          new PropertyMetadata(null, OnCalculationDataChanged));
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TemperatureChartViewer), new FrameworkPropertyMetadata(typeof(TemperatureChartViewer)));
    }

    public TemperatureChartViewer()
    {
      _setupTimer = new DispatcherTimer();
      _setupTimer.Interval = new TimeSpan(0, 0, 0, 1);
      _setupTimer.Tick += (s, e) => Setup();
    }

    private static void OnCalculationDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TemperatureChartViewer viewer = d as TemperatureChartViewer;

      CalculationData oldCalculationData = e.OldValue as CalculationData;
      if (oldCalculationData != null)
      {
        // Unsubscribes from the old data so its later changes no longer schedule rebuilds; the
        // empty name covers all properties.
        System.ComponentModel.PropertyChangedEventManager.RemoveListener(oldCalculationData, viewer, String.Empty);
      }

      CalculationData newCalculationData = e.NewValue as CalculationData;
      if (newCalculationData != null)
      {
        System.ComponentModel.PropertyChangedEventManager.AddListener(newCalculationData, viewer, String.Empty);
        // Stop then Start restarts the one-second wait. Setting null schedules nothing, so the
        // chart keeps its last curve.
        viewer._setupTimer.Stop();
        viewer._setupTimer.Start();
      }
    }

    public CalculationData CalculationData
    {
      get { return (CalculationData)GetValue(CalculationDataProperty); }
      set { SetValue(CalculationDataProperty, value); }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      Graphs graphs = LorsaRa.UI.WPF.Helper.FindChild<Graphs>(this);
      if (graphs == null)
      {
        return;
      }

      // Placeholder 0 to 1 ranges until Setup sets the X range from the data; the Y range stays 0
      // to 1 and the grid lines below mark its quarters.
      graphs.Canvases[0].XAxis = new Axis(null, new DoubleInterval(0, true, 1, true));
      graphs.Canvases[0].YAxis = new Axis(null, new DoubleInterval(0, true, 1, true));
      foreach (GraphCanvasLines line in graphs.Canvases.OfType<GraphCanvasLines>())
      {
        line.YCount = 0;
        line.YPoints.Add(0);
        line.YPoints.Add(0.25);
        line.YPoints.Add(0.5);
        line.YPoints.Add(0.75);
        line.YPoints.Add(1);
      }

      GraphCanvasAxes axes = LorsaRa.UI.WPF.Helper.FindChild<GraphCanvasAxes>(graphs);
      axes.XText = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("TemperatureRise") + " [" + Celsius.Shortcut + "]";
      axes.YText = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("MultipleOfEnclosureHeight");

      // graph functions
      GraphCanvasFunctions functions = new GraphCanvasFunctions();
      // The function and point canvases are appended after the template's canvases; Setup finds
      // them by type and fills the first of each.
      Style functionStyle = new Style(typeof(Path));
      functionStyle.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.Red));
      functionStyle.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 2d));
      functions.FunctionStyle = functionStyle;
      functions.PathIncrement = 1d;
      functions.ClipToBounds = true;
      graphs.Canvases.Add(functions);

      // graph points
      GraphCanvasPoints points = new GraphCanvasPoints();
      Style pointsStyle = new Style(typeof(Path));
      pointsStyle.Setters.Add(new Setter(Shape.FillProperty, Brushes.DarkRed));
      pointsStyle.Setters.Add(new Setter(Path.DataProperty, new EllipseGeometry() { RadiusX = 3, RadiusY = 3 }));
      points.PointStyle = pointsStyle;
      graphs.Canvases.Add(points);

      // init
      Setup();
    }

    #region IWeakEventListener

    /// <summary>
    /// Notification that a change to data that belongs to the manager has occurred.
    /// </summary>
    /// <param name="managerType">Type of event manager</param>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">System event args</param>
    /// <returns>Flag that specifies if listeners are changed.</returns>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      // Any notification, whatever the property, only reschedules Setup rather than rebuilding at
      // once.
      _setupTimer.Stop();
      _setupTimer.Start();
      return true;
    }

    #endregion

    private void Setup()
    {
      // setup data
      _setupTimer.Stop();
      CalculationData calculationData = CalculationData;
      if (calculationData == null)
      {
        return;
      }

      // size
      Size3 switchgearSize = calculationData.SwitchgearItem.GetSwitchgearSize();

      // create points
      Vector2[] points;
      double ae = CalculationData.ComputeAe(switchgearSize.Width, switchgearSize.Height, switchgearSize.Depth, calculationData.Placement, out double ke);
      // Temperatures are held in kelvin and shown in degrees Celsius.
      double maxTemperature = calculationData.MaxTemperature - 273.15;
      double topTemperature = calculationData.TemperatureAtTheMiddle - 273.15;
      // For Ae up to 1.25 the profile reaches the maximum already at 0.75; above that the 0.75
      // point takes the mean of both temperatures. Example with 40 and 50 °C and Ae 2: (39.995,
      // 0.5), (45, 0.75), (50.005, 1).
      if (ae <= 1.25)
      {
        points = new Vector2[] { new Vector2(topTemperature, 0.5), new Vector2(maxTemperature, 0.75), new Vector2(maxTemperature, 1) };
        // Moving the end points 0.005 degrees outward makes the three X values differ even when
        // both temperatures are equal.
        points[0].X1 -= 5d / 1000;
        points[2].X1 += 5d / 1000;
      }
      else
      {
        points = new Vector2[] { new Vector2(topTemperature, 0.5), new Vector2((topTemperature + maxTemperature)/2, 0.75), new Vector2(maxTemperature, 1) };
        points[0].X1 -= 5d / 1000;
        points[2].X1 += 5d / 1000;
      }

      // interval
      double intervalMin = Math.Round(topTemperature * 0.5 / 10.0, 0) * 10;
      double intervalMax = Math.Round(maxTemperature * 1.25 / 10.0, 0) * 10;

      // setup
      Graphs graphs = LorsaRa.UI.WPF.Helper.FindChild<Graphs>(this);
      // Before the template is applied there is no Graphs child; OnApplyTemplate calls Setup again
      // once it exists.
      if (graphs == null)
      {
        return;
      }
      graphs.Canvases[0].XAxis = new Axis(null, new DoubleInterval(intervalMin, true, intervalMax, true));
      GraphCanvasFunctions function = graphs.Canvases.OfType<GraphCanvasFunctions>().FirstOrDefault();
      function.Functions.Clear();
      function.Functions.Add(new GraphItemFunction(new LinearSplineInterpolation(points)));

      // update points
      GraphCanvasPoints graphPoint = graphs.Canvases.OfType<GraphCanvasPoints>().FirstOrDefault();
      graphPoint.Points.Clear();
      // Each point is labelled with its temperature to one decimal, including the 0.005 shift, so
      // 39.995 shows as 40.0.
      graphPoint.Points.Add(points.Select(p =>
      {
        GraphItemPoint point = new GraphItemPoint(p);
        point.Info = p.X1.ToString("F1");
        return point;
      }));
    }
  }
}
