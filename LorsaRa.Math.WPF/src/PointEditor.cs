/*
 * Mirrors the Point held in DataContext in the X and Y dependency properties, each bound to its
 * own TextBox. A new DataContext fills X and Y under the _filling flag, and an edit of either one
 * writes a new Point back to DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Edits the Point its DataContext holds in two text boxes, X and Y; an edit puts a new Point
    /// back through the DataContext binding.
    /// </summary>
    public class PointEditor : UserControl
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(PointEditor), new PropertyMetadata(OnComponentChanged));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(PointEditor), new PropertyMetadata(OnComponentChanged));

        static PointEditor()
        {
            // With this metadata a binding set on DataContext without a mode is two-way, so the
            // Point written back by OnComponentChanged reaches the binding's source.
            FrameworkElement.DataContextProperty.AddOwner(typeof(PointEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        public PointEditor()
        {
            var panel = new StackPanel();
            foreach (var property in new[] { XProperty, YProperty })
            {
                var box = new TextBox();
                // Source = this binds each box by name to the editor's own X or Y, not to
                // DataContext.
                box.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Source = this });
                panel.Children.Add(box);
            }
            Content = panel;
            DataContextChanged += OnDataContextChanged;
        }

        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is Point))
                return;
            var point = (Point)e.NewValue;
            // Without _filling, setting X would push (new X, old Y) back as a Point before Y is
            // set.
            _filling = true;
            X = point.X;
            Y = point.Y;
            _filling = false;
        }

        private static void OnComponentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (PointEditor)d;
            // SetCurrentValue keeps any binding on DataContext in place, where SetValue would
            // replace it.
            if (!editor._filling)
                editor.SetCurrentValue(DataContextProperty, new Point(editor.X, editor.Y));
        }

        private bool _filling;
    }
}
