using System;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Editor for <see cref="QuadraticSplineInterpolation"/>.
    /// </summary>
    public partial class GraphItemQuadraticSplineInterpolationEditor : UserControl
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public GraphItemQuadraticSplineInterpolationEditor()
        {
            // The layout is an empty grid, so this editor shows nothing of its own.
            InitializeComponent();
        }

        #endregion
    }
}
