/*
 * Draws a small map of WidthCount by HeightCount outlined boxes and fills the box at WidthIndex
 * and HeightIndex, showing which tile of a tiled scene a viewer displays. MeasureCore requests
 * exactly the grid's size, ArrangeCore stores the arranged rectangle, and OnRender uses that
 * rectangle's height to centre the grid vertically.
 */
using System.Windows;
using System.Windows.Media;

namespace LorsaRa.Modelling.WPF.Reports
{
  public class SceneViewerPositionControl : UIElement
  {
    public static readonly DependencyProperty WidthCountProperty = DependencyProperty.Register(
      "WidthCount",
      typeof(int),
      typeof(SceneViewerPositionControl),
      new PropertyMetadata(0));

    public static readonly DependencyProperty HeightCountProperty = DependencyProperty.Register(
      "HeightCount",
      typeof(int),
      typeof(SceneViewerPositionControl),
      new PropertyMetadata(0));


    public static readonly DependencyProperty WidthIndexProperty = DependencyProperty.Register(
      "WidthIndex",
      typeof(int),
      typeof(SceneViewerPositionControl),
      new PropertyMetadata(0));

    public static readonly DependencyProperty HeightIndexProperty = DependencyProperty.Register(
      "HeightIndex",
      typeof(int),
      typeof(SceneViewerPositionControl),
      new PropertyMetadata(0));

    public static readonly DependencyProperty BoxSizeProperty = DependencyProperty.Register(
        "BoxSize",
        typeof(double),
        typeof(SceneViewerPositionControl),
        new PropertyMetadata(7.0));

    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
      "Spacing",
      typeof(double),
      typeof(SceneViewerPositionControl),
      new PropertyMetadata(2.0));

    /// <summary>
    /// Stored by ArrangeCore and read by the next OnRender for vertical centring.
    /// </summary>
    private Rect _finalRect;

    public int WidthCount
    {
      get { return (int) GetValue(WidthCountProperty); }
      set { SetValue(WidthCountProperty, value); }
    }

    public int HeightCount
    {
      get { return (int) GetValue(HeightCountProperty); }
      set { SetValue(HeightCountProperty, value); }
    }

    public int WidthIndex
    {
      get { return (int) GetValue(WidthIndexProperty); }
      set { SetValue(WidthIndexProperty, value); }
    }

    public int HeightIndex
    {
      get { return (int) GetValue(HeightIndexProperty); }
      set { SetValue(HeightIndexProperty, value); }
    }

    public double BoxSize
    {
      get { return (double) GetValue(BoxSizeProperty); }
      set { SetValue(BoxSizeProperty, value); }
    }

    public double Spacing
    {
      get { return (double) GetValue(SpacingProperty); }
      set { SetValue(SpacingProperty, value); }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      SolidColorBrush blackBrush = Brushes.Black;
      Pen blackPen = new Pen(blackBrush, 1);

      Rect outsideRect = new Rect();
      outsideRect.Width = BoxSize;
      outsideRect.Height = BoxSize;

      // Centres the grid vertically: with HeightCount 2, BoxSize 7 and Spacing 2 the grid is 18
      // tall, so an arranged height of 30 gives 6.
      double offY = (_finalRect.Height - HeightCount*(BoxSize + Spacing))/2;

      for (int i = 0; i < WidthCount; i++)
        for (int j = 0; j < HeightCount; j++)
        {
          // Columns follow i along X and rows follow j down Y, each step being BoxSize plus
          // Spacing.
          outsideRect.X = (BoxSize + Spacing)*i;
          outsideRect.Y = offY + (BoxSize + Spacing)*j;
          drawingContext.DrawRectangle(null, blackPen, outsideRect);
        }

      // The filled marker is inset by Spacing on every side, so the defaults give a 3-point square
      // 2 points inside the outlined box.
      outsideRect.X = (BoxSize + Spacing)*WidthIndex + Spacing;
      outsideRect.Y = offY + (BoxSize + Spacing)*HeightIndex + Spacing;
      outsideRect.Width -= Spacing*2;
      outsideRect.Height -= Spacing*2;
      drawingContext.DrawRectangle(blackBrush, null, outsideRect);
    }
    
    protected override Size MeasureCore(Size availableSize)
    {
      // Ignores availableSize and includes one trailing Spacing per row and column.
      return new Size(WidthCount * (BoxSize + Spacing), HeightCount * (BoxSize + Spacing));
    }

    protected override void ArrangeCore(Rect finalRect)
    {
      base.ArrangeCore(finalRect);
      // WPF arranges before it renders, so OnRender sees this value.
      _finalRect = finalRect;
    }
  }
}
