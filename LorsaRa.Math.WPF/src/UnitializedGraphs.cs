using System;
using System.Windows;  
using System.Windows.Controls;
using LorsaRa.Common.WPF;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Represents a graph without initially created canvases.
    /// </summary>
    public class UnitializedGraphs : Graphs
    {
        #region Protected Instance Methods

        /// <summary>
        /// Creates the canvases required by this instance.
        /// </summary>
        protected override void CreateCanvases()
        {
        }
        #endregion
    }
}
