/*
 * Effect for three-dimensional meshes that records only the world transformation into the
 * parameter block; it sets no color or other value as an effect parameter. It always reports
 * opaque. Dispose runs the base cleanup, which drops device events and the viewer registration,
 * before releasing its single handle.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Views;

    using SharpDX.Direct3D9;

    public class ColorMeshEffect : Effect<Vector3>
    {
        EffectHandle _worldHandle;

        public ColorMeshEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView)
            : base(viewer, geometryView)
        {
            _worldHandle = new EffectHandle("g_World");
        }

        public override bool IsTransparent
        {
            get { return false; }
        }

        public override void Dispose()
        {
            base.Dispose();
            _worldHandle.Dispose();
            _worldHandle = null;
        }

        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            effect.SetValue(_worldHandle, GeometryView.Transformation);
        }
    }
}
