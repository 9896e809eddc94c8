/*
 * Draws a background grid of light gray, 1 unit thick lines at the x and y axis positions worked
 * out by GraphCanvasLines. The Lines collection is not drawn, and each axis is passed as its own
 * tag.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace LorsaRa.Math.WPF
{
    public class GraphCanvasGrid : GraphCanvasLines
    {
        static GraphCanvasGrid()
        {
            Style gridStyle = new Style(typeof(Shape));
            gridStyle.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.LightGray));
            gridStyle.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 1d));
            GraphCanvasLines.XStyleProperty.OverrideMetadata(typeof(GraphCanvasGrid), new PropertyMetadata(gridStyle));
            GraphCanvasLines.YStyleProperty.OverrideMetadata(typeof(GraphCanvasGrid), new PropertyMetadata(gridStyle));
        }

        /// <summary>
        /// With null lineFrom and lineTo, each line spans the full range of the other axis.
        /// </summary>
        protected override void DoCreateItems()
        {
            CreateLines(XStyle, XAxis, null, null, XAxis);
            CreateLines(YStyle, YAxis, null, null, YAxis);
        }
    }
}
