/*
 * Feeds a mesh's world transformation and a float range, MinValue and MaxValue, to the effect as
 * g_World, g_minValue and g_maxValue. The range is given to the constructor and kept in public
 * fields. A changed value reaches the shader only when the base rebuilds the parameter block after
 * NeedsUpdateParametersBlock is set. The effect always reports opaque, and Dispose releases the
 * base registration before its three handles.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX.Direct3D9;


namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    internal class FloatValueMeshEffect:Effect<Vector3>
    {
        EffectHandle _transformationHandle;
        EffectHandle _minValueHandle;
        EffectHandle _maxValueHandle;
        

        /// <summary>
        /// Read each time the parameter block is rebuilt, not at the moment they are assigned.
        /// </summary>
        public float MinValue;
        public float MaxValue;

        public FloatValueMeshEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView,float minValue,float maxValue)
            : base(viewer, geometryView)
        {
            this._transformationHandle = new EffectHandle("g_World");
            this._minValueHandle       = new EffectHandle("g_minValue");
            this._maxValueHandle       = new EffectHandle("g_maxValue");
            this.MinValue              = minValue;
            this.MaxValue              = maxValue;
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
