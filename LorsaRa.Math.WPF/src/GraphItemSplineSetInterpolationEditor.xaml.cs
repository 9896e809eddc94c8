using System;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Editor for <see cref="SplineSetInterpolation"/>.
    /// </summary>
    public partial class GraphItemSplineSetInterpolationEditor : UserControl
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>       
        /// <param name="splineEditor">Spline editor.</param>
        public GraphItemSplineSetInterpolationEditor(FrameworkElement splineEditor)
        {
            // _splineEditorParent exists only after InitializeComponent, so this call must come
            // first.
            InitializeComponent();

            // A null editor is allowed and leaves the panel empty.
            if (splineEditor != null)
            {
                _splineEditorParent.Children.Add(splineEditor);
            }
        }

        #endregion
    }
}
