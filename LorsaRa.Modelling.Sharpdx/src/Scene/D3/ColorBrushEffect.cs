/*
 * Fixes the generic color brush effect to three-dimensional Vector3 geometry, adding nothing
 * beyond passing the viewer and geometry view to the base.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;

    public class ColorBrushEffect : ColorBrushEffect<Vector3>
    {
        public ColorBrushEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView)
            : base(viewer, geometryView)
        {
        }
    }
}
