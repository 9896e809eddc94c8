/*
 * Extends the point graph with interactive editing: a crosshair that follows the mouse with a
 * tooltip showing axis coordinates, a PointEditor popup bound to the Point of the point being
 * edited, dragging of a pressed point, and add, edit, remove-selected and remove-all commands,
 * which also appear at the top of the context menu. Editing marks the point as selected, and
 * closing the popup clears that selection, so IsSelected also marks the point being edited. Both
 * the crosshair and the popup's membership in Children are set up on first access. The crosshair
 * is discarded on every range change so that it is rebuilt with the current size and margins.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Common.Collections;
using LorsaRa.UI.WPF;

namespace LorsaRa.Math.WPF
{
  public class GraphCanvasPointsEditor : GraphCanvasPoints
  {
    static GraphCanvasPointsEditor()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(GraphCanvasPointsEditor), new FrameworkPropertyMetadata(typeof(GraphCanvasPointsEditor)));
    }

    public GraphCanvasPointsEditor()
    {
      // Hides the crosshair tooltip whenever the control becomes invisible.
      IsVisibleChanged += OnIsVisibleChanged;

      _pointEditor = new PointEditor();
      _pointEditorPopup = _pointEditor.ToPopup(null, false, null, false, true, true);
      // The popup opens at the mouse pointer position.
      _pointEditorPopup.Placement = PlacementMode.Mouse;
      _pointEditorPopup.Closed += PointEditorPopup_Closed;

      // Properties edits the point under the last mouse-up and New adds a point at the last
      // mouse-up position. Every CanExecute handler marks the event handled, so the enablement
      // comes from this control alone.
      CommandBindings.Add(new CommandBinding(
        ApplicationCommands.Properties, OnEditItem, OnCanEditItem));
      CommandBindings.Add(new CommandBinding(
        ApplicationCommands.New, OnAddItem, OnCanAddItem));
      CommandBindings.Add(new CommandBinding(
        RemoveSelectedCommand, OnRemoveSelectedItems, OnCanRemoveSelectedItems));
      CommandBindings.Add(new CommandBinding(
        RemoveAllCommand, OnRemoveAllItems, OnCanRemoveAllItems));
    }

    public static readonly DependencyProperty CrossLineStyleProperty = DependencyProperty.Register(
      "CrossLineStyle", typeof(Style), typeof(GraphCanvasPointsEditor));

    public Style CrossLineStyle
    {
      get
      {
        return (Style)GetValue(CrossLineStyleProperty);
      }
      set
      {
        SetValue(CrossLineStyleProperty, value);
      }
    }

    /// <summary>
    /// Reading Cross creates the crosshair if it does not exist yet, so even a call that only hides
    /// the tooltip builds it. While shown, the show duration is int.MaxValue so the tooltip does
    /// not time out, and it is 0 when hidden. The cast relies on CreateCross having assigned a
    /// ToolTip.
    /// </summary>
    public void ShowCrossToolTip(bool show)
    {
      ToolTip toolTip = (Cross.ToolTip as ToolTip);
      ToolTipService.SetShowDuration(Cross, show ? int.MaxValue : 0);
      toolTip.IsOpen = show;
    }

    public void HidePopups()
    {
      ShowCrossToolTip(false);
      PointEditorPopup.IsOpen = false;
    }

    /// <summary>
    /// Walks backwards so each RemoveAt does not shift the items still to be visited. Example: with
    /// [a*, b, c*], index 2 removes c, then index 0 removes a, leaving [b].
    /// </summary>
    public void RemoveSelectedPoints()
    {
      ShowCrossToolTip(false);
      for (int index = Points.Count - 1; index >= 0; index--)
      {
        if (Points[index].IsSelected)
        {
          Points.RemoveAt(index);
        }
      }
    }

    /// <summary>
    /// A canvas position that does not map onto the axes (null) adds nothing.
    /// </summary>
    public void AddPoint(Point canvasPoint)
    {
      ShowCrossToolTip(false);
      Point? axesPoint = GetAxesPointFromCanvas(canvasPoint);

      if (!axesPoint.HasValue)
      {
        return;
      }

      AddPoint(new GraphItemPoint(axesPoint.Value));
    }

    /// <summary>
    /// EditPoint runs before Add, so the point is selected and bound to the editor before the list
    /// raises its change and the items are rebuilt.
    /// </summary>
    public void AddPoint(GraphItemPoint graphPoint)
    {
      EditPoint(graphPoint);
      Points.Add(graphPoint);
    }

    /// <summary>
    /// Clearing the old DataContext binding detaches the editor from any previously edited point
    /// before it is bound to this point's Point property. _edittedItem is remembered so that
    /// PointEditorPopup_Closed can deselect it.
    /// </summary>
    public void EditPoint(GraphItemPoint graphPoint)
    {
      ShowCrossToolTip(false);
      _edittedItem = graphPoint;
      graphPoint.IsSelected = true;

      var pointBinding = new Binding("Point");
      pointBinding.Source = graphPoint;

      BindingOperations.ClearBinding(_pointEditor, FrameworkElement.DataContextProperty);
      _pointEditor.SetBinding(FrameworkElement.DataContextProperty, pointBinding);

      PointEditorPopup.OpenAndFocus();
    }

    /// <summary>
    /// Created on first use, and recreated after OnRangeChanged drops it.
    /// </summary>
    protected Path Cross
    {
      get
      {
        if (_cross == null)
        {
          CreateCross();
        }

        return _cross;
      }
    }

    /// <summary>
    /// Membership is checked on every access, so the popup is added back if it is no longer among
    /// Children.
    /// </summary>
    protected Popup PointEditorPopup
    {
      get
      {
        if (!Children.Contains(_pointEditorPopup))
        {
          Children.Add(_pointEditorPopup);
        }
        return _pointEditorPopup;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // Dragging: while the left button is held on a pressed point element, its Point follows the
      // mouse in axis coordinates. Positions off the axes leave the point where it was.
      if (e.LeftButton == MouseButtonState.Pressed && MouseDownGraphItemElement != null)
      {
        var point = GetGraphItem(MouseDownGraphItemElement) as GraphItemPoint;
        Point? axesPoint = GetAxesPointFromCanvas(e.GetPosition(this));

        if (axesPoint != null)
        {
          point.Point = axesPoint.Value;
        }
      }
      // The crosshair stays at the editing location while the editor popup is open.
      if (!PointEditorPopup.IsOpen)
      {
        UpdateCross(e.GetPosition(this));
      }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      ShowCrossToolTip(false);
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);

      HidePopups();
    }

    /// <summary>
    /// The crosshair's line lengths were fixed from ActualWidth, ActualHeight and Margin when it
    /// was created, so it is dropped here, and the next read of Cross rebuilds it.
    /// </summary>
    protected override void OnRangeChanged()
    {
      base.OnRangeChanged();
      if (_cross != null)
      {
        Children.Remove(_cross);
        _cross = null;
      }
    }

    protected override void OnContextMenuClosing(ContextMenuEventArgs e)
    {
      // While the editor popup is open, the base closing handling is skipped.
      if (!PointEditorPopup.IsOpen)
      {
        base.OnContextMenuClosing(e);
      }
    }

    /// <summary>
    /// Inserts the Properties, Add, remove-selected and remove-all items, followed by a separator,
    /// at the top of the menu, ahead of the entries the base added. The two remove items set no
    /// Header.
    /// </summary>
    protected override void DoPrepareContextMenu()
    {
      base.DoPrepareContextMenu();

      ContextMenu.Opened += ContextMenu_Opened;

      int index = 0;
      MenuItem item;

      item = new MenuItem()
        {
          Header = ResourceValue<string>.GetValue("Properties"),
          Command = ApplicationCommands.Properties,
          CommandTarget = this,
        };
      ContextMenu.Items.Insert(index++, item);

      item = new MenuItem()
      {
        Header = ResourceValue<string>.GetValue("Add"),
        Command = ApplicationCommands.New,
        CommandTarget = this,
      };
      ContextMenu.Items.Insert(index++, item);

      item = new MenuItem()
      {
        Command = RemoveSelectedCommand,
        CommandTarget = this,
      };
      ContextMenu.Items.Insert(index++, item);

      item = new MenuItem()
      {
        Command = RemoveAllCommand,
        CommandTarget = this,
      };
      ContextMenu.Items.Insert(index++, item);

      ContextMenu.Items.Insert(index++, new Separator());
    }

    /// <summary>
    /// The tooltip is hidden first. If the mouse is off the axes, the method returns with the
    /// tooltip hidden and the lines left where they were. Otherwise figure 0, the horizontal line,
    /// keeps its X ends and takes the mouse Y, and figure 1, the vertical line, keeps its Y ends
    /// and takes the mouse X. Example: a mouse at (120, 45) moves the horizontal line to y = 45 and
    /// the vertical line to x = 120.
    /// </summary>
    protected void UpdateCross(Point canvasPoint)
    {
      ShowCrossToolTip(false);
      Point? axesPoint = GetAxesPointFromCanvas(canvasPoint);

      if (!axesPoint.HasValue)
      {
        return;
      }

      (Cross.ToolTip as ToolTip).Content = axesPoint;
      ShowCrossToolTip(true);

      var pathGeometry = Cross.Data as PathGeometry;
      PathFigure pathFigure;
      LineSegment lineSegment;

      pathFigure = pathGeometry.Figures[0];
      pathFigure.StartPoint = new Point(pathFigure.StartPoint.X, canvasPoint.Y);
      lineSegment = pathFigure.Segments[0] as LineSegment;
      lineSegment.Point = new Point(lineSegment.Point.X, canvasPoint.Y);

      pathFigure = pathGeometry.Figures[1];
      pathFigure.StartPoint = new Point(canvasPoint.X, pathFigure.StartPoint.Y);
      lineSegment = pathFigure.Segments[0] as LineSegment;
      lineSegment.Point = new Point(canvasPoint.X, lineSegment.Point.Y);
    }

    /// <summary>
    /// Figure 0 must be the horizontal line and figure 1 the vertical line, because UpdateCross
    /// relies on that order. Both lines reach into the margins. Example: ActualWidth 400 with left
    /// and right margins of 10 gives a horizontal line from x = -10 to x = 410. A Z-index of -1
    /// puts the crosshair behind children that keep the default of 0.
    /// </summary>
    private void CreateCross()
    {
      _cross = new Path();
      if (CrossLineStyle != null)
      {
        _cross.Style = CrossLineStyle;
      }
      var pathGeometry = new PathGeometry();
      var pathFigure = new PathFigure();

      pathFigure.StartPoint = new Point(-Margin.Left, 0);
      pathFigure.Segments.Add(
        new LineSegment(new Point(ActualWidth + Margin.Right, 0), true));
      pathGeometry.Figures.Add(pathFigure);

      pathFigure = new PathFigure();
      pathFigure.StartPoint = new Point(0, -Margin.Top);
      pathFigure.Segments.Add(
        new LineSegment(new Point(0, ActualHeight + Margin.Bottom), true));
      pathGeometry.Figures.Add(pathFigure);

      _cross.Data = pathGeometry;
      _cross.ToolTip = new ToolTip();
      Panel.SetZIndex(_cross, -1);
      Children.Add(_cross);
    }

    private void OnAddItem(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      // Relies on OnCanAddItem having required MouseUpPoint to have a value.
      AddPoint(MouseUpPoint.Value);
    }

    private void OnCanAddItem(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = MouseUpPoint.HasValue &&
        GetAxesPointFromCanvas(MouseUpPoint.Value) != null;
      e.Handled = true;
    }

    private void OnEditItem(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      var graphPoint = GetGraphItem(MouseUpGraphItemElement) as GraphItemPoint;
      EditPoint(graphPoint);
    }

    private void OnCanEditItem(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled only when the element under the last mouse-up maps to a GraphItemPoint.
      e.CanExecute = GetGraphItem(MouseUpGraphItemElement) is GraphItemPoint;
      e.Handled = true;
    }

    private void OnRemoveSelectedItems(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      RemoveSelectedPoints();
    }

    private void OnCanRemoveSelectedItems(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled as soon as one selected point is found.
      e.CanExecute = false;

      foreach (var point in Points)
      {
        if (point.IsSelected)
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
      Points.Clear();
    }

    private void OnCanRemoveAllItems(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = Points.Count > 0;
      e.Handled = true;
    }

    private void OnIsVisibleChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      if (!IsVisible)
      {
        ShowCrossToolTip(false);
      }
    }

    private void ContextMenu_Opened(object sender, RoutedEventArgs e)
    {
      ShowCrossToolTip(false);
    }

    private void PointEditorPopup_Closed(object sender, System.EventArgs e)
    {
      // Undoes the selection that EditPoint set, so the point no longer counts as selected for
      // remove-selected.
      if (_edittedItem != null)
      {
        _edittedItem.IsSelected = false;
        _edittedItem = null;
      }
    }

    private Path _cross;
    private Popup _pointEditorPopup;
    private PointEditor _pointEditor;
    /// <summary>
    /// The point currently shown in the editor, or null once the popup has closed.
    /// </summary>
    private GraphItemPoint _edittedItem;
  }
}
