/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace LorsaRa.Math.WPF
{
    public partial class GraphItemCubicSplineInterpolationEditor : UserControl
    {
        public GraphItemCubicSplineInterpolationEditor()
        {
            InitializeComponent();
        }
    }
}
