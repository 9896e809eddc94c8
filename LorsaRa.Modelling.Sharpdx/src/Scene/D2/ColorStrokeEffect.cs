/*
 * Fixes the generic color stroke effect to two-dimensional Vector2 geometry, adding nothing beyond
 * passing the viewer and geometry view to the base.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene.D2
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;


    public class ColorStrokeEffect : ColorStrokeEffect<Vector2>
    {
        public ColorStrokeEffect(BrushViewer<Vector2> viewer, IGeometryView<Vector2> geometryView)
            : base(viewer, geometryView)
        {
            
        }
    }
}
