using System;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Control used to add interpolated splines to a spline set interpolation editor.
    /// </summary>
    public partial class GraphCanvasSplineSetInterpolationAddItemEditor : UserControl
    {
        /// <inheritdoc cref="Value"/>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(GraphCanvasSplineSetInterpolationAddItemEditor),
                null);

        /// <inheritdoc cref="Point"/>
        public static readonly DependencyProperty PointProperty =
            DependencyProperty.Register("Point", typeof(Vector2), typeof(GraphCanvasSplineSetInterpolationAddItemEditor),
                null);

        /// <summary>
        /// Public constructor.
        /// </summary>
        public GraphCanvasSplineSetInterpolationAddItemEditor(GraphCanvasSplineSetInterpolationEditor editor)
            : base()
        {
            // The editor is required: both add handlers call it without a null check.
            if (editor == null)
                throw new ArgumentNullException("editor");
            _editor = editor;
            this.InitializeComponent();
        }

        /// <remarks>
        /// Gets or set the position value for the interpolated spline.
        /// Dependency property.
        /// </remarks>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <remarks>
        /// Gets or sets the point for the interpolated spline.
        /// Dependency property.
        /// </remarks>
        public Vector2 Point
        {
            get { return (Vector2)GetValue(PointProperty); }
            set { SetValue(PointProperty, value); }
        }

        /// <remarks>
        /// Gets the editor parent
        /// </remarks>
        public GraphCanvasSplineSetInterpolationEditor Editor
        {
            get { return _editor; }
        }

        private void OnAddInterpolatedSplineFromValue(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures from the editor are shown to the user in a message box instead of
                // passing up to the WPF event loop.
                Editor.AddInterpolatedSpline(Value);
            }
            catch (Exception ex)
            {
                    MessageBox.Show(ex.Message);
            }
        }

        private void OnAddInterpolatedSplineFromPoint(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same handling as adding from a value: any exception becomes a message box.
                Editor.AddInterpolatedSpline(Point);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private GraphCanvasSplineSetInterpolationEditor _editor;
    }
}
