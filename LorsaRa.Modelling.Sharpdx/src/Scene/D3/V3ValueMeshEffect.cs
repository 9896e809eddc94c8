/*
 * Feeds a mesh's world transformation and a three-component range, MinValue and MaxValue, to the
 * effect as g_World, g_v3minValue and g_v3maxValue. Both bounds come from the constructor and stay
 * in public fields. A changed bound reaches the shader only when the base rebuilds the parameter
 * block after NeedsUpdateParametersBlock is set. The effect always reports opaque.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    public class V3ValueMeshEffect : Effect<Vector3>
    {
        EffectHandle _transformationHandle;
        EffectHandle _minValueHandle;
        EffectHandle _maxValueHandle;
        

        /// <summary>
        /// SharpDX.Vector3 is written out in full because the Vector3 in scope is the LorsaRa
        /// geometry type used for Effect&lt;Vector3&gt;.
        /// </summary>
        public SharpDX.Vector3 MinValue;
        public SharpDX.Vector3 MaxValue;

        public V3ValueMeshEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView,
                                 SharpDX.Vector3 minValue, SharpDX.Vector3 maxValue)
            : base(viewer, geometryView)
        {
            this._transformationHandle = new EffectHandle("g_World");
            this._minValueHandle = new EffectHandle("g_v3minValue");
            this._maxValueHandle = new EffectHandle("g_v3maxValue");
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        public override bool IsTransparent
        {
            get { return false; }
        }

        public override void Dispose()
        {
            base.Dispose();
            this._transformationHandle.Dispose();
            this._transformationHandle = null;
            this._minValueHandle.Dispose();
            this._minValueHandle = null;
            this._maxValueHandle.Dispose();
            this._maxValueHandle = null;
        }

        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            effect.SetValue(this._transformationHandle, this.GeometryView.Transformation);
            effect.SetValue(this._minValueHandle, this.MinValue);
            effect.SetValue(this._maxValueHandle, this.MaxValue);
        }
    }
}
