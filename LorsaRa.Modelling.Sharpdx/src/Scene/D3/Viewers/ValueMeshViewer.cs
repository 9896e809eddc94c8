/*
 * Draws a mesh colored by a per-vertex value channel through a value-mesh effect. The effect
 * technique depends on the display type, on whether multiple render targets are used and on
 * logarithmic display. MinValue and MaxValue are pushed into every live V3ValueMeshEffect, which
 * is then marked for a parameter-block refresh. SetData and UnsetData bracket a draw: SetData
 * uploads the view and projection matrices and binds the depth surface as the second render
 * target, and UnsetData unbinds it.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using ITransformation3D = LorsaRa.Math.LinearAlgebra.ITransformation<LorsaRa.Math.LinearAlgebra.Vector3, double>;
using MatrixD3 = LorsaRa.Math.LinearAlgebra.MatrixD3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class ValueMeshViewer<V> : BrushViewer<Vector3>
    {
        #region Fields

        /// <summary>
        /// Built lazily on first access from ChannelName and reused afterwards.
        /// </summary>
        VertexDeclaration _vertexDeclaration = null;

        /// <summary>
        /// Held in the library's vector type; effects receive SharpDX copies made by
        /// Helper.ToSharpDXVector.
        /// </summary>
        Vector3 _minValue;
        Vector3 _maxValue;

        #endregion

        #region Constructors

        /// <summary>
        /// ChannelName set here becomes the value element of the vertex declaration built later on
        /// first access.
        /// </summary>
        public ValueMeshViewer(string channelName, Func<V, Vector3> converter, DisplayType valueDisplayType, bool logDisplay) 
        {
            LogDisplay = logDisplay;
            ValueDisplayType = valueDisplayType;
            Converter = converter;
            ChannelName = channelName;
        }

        #endregion

        #region Properties Overrides

        public override int SortOrder
        {
            get {  return 10; }
        }

        public override VertexDeclaration VertexDeclaration
        {
            get 
            {
                if (_vertexDeclaration == null)
                {
                    _vertexDeclaration = new VertexDeclaration(Helper.PositionsElement,
                                                               new VertexElement<V, SharpDX.Vector3>(ChannelName, ElementUsage.TexCoord, ChannelBind.ToVertexChannels));
                }

                return _vertexDeclaration;
            }
        }

        #endregion

        #region Enum DisplayType

        public enum DisplayType
        {
            RGB,
            GrayScale,
            RGBIntensity
        }

        #endregion

        #region Properties

        public DisplayType ValueDisplayType { get; private set; }
        public bool LogDisplay { get; private set; }

        public Vector3 MinValue
        {
            get { return _minValue; }

            set
            {
                // Equal values return early, so effects are not flagged for a parameter refresh
                // needlessly.
                if (value == _minValue)
                    return;

                var sharpDxValue = Helper.ToSharpDXVector(value);

                // Each effect is cast to V3ValueMeshEffect; CreateEffect in this class creates
                // only that type.
                foreach (V3ValueMeshEffect effect in AllEffects)
                {
                    effect.MinValue = sharpDxValue;
                    effect.NeedsUpdateParametersBlock = true;
                }

                _minValue = value;
            }
        }

        public Vector3 MaxValue
        {
            get { return _maxValue; }

            set
            {
                if (value == _maxValue)
                    return;

                var sharpDxValue = Helper.ToSharpDXVector(value);

                foreach (V3ValueMeshEffect effect in AllEffects)
                {
                    effect.MaxValue = sharpDxValue;
                    effect.NeedsUpdateParametersBlock = true;
                }

                _maxValue = value;
            }
        }

        public string ChannelName { get; private set; }
        public Func<V, Vector3> Converter { get; private set; }

        #endregion

        #region Methods Overrides

        public override bool Update(IGeometryView<Vector3> view, Modelling.Scene.Materials.IMaterial<Vector3> material, Sharpdx.Views.Effect<Vector3> brushView)
        {
            brushView.NeedsUpdateParametersBlock = true;
            return true;
        }

        public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            base.SetData(effect, sceneViewer);

            // Handles are looked up by parameter name and disposed right after use, so these names
            // must match the effect's parameters.
            var viewHandle = new SharpDX.Direct3D9.EffectHandle("g_View");
            var projectionHandle = new SharpDX.Direct3D9.EffectHandle("g_Projection");

            effect.SetValue<SharpDX.Matrix>(viewHandle, sceneViewer.SharpDXView);
            effect.SetValue<SharpDX.Matrix>(projectionHandle, sceneViewer.SharpDXProjection);

            viewHandle.Dispose();
            projectionHandle.Dispose();

            // Slot 1 gets the depth surface for the techniques with the Depth suffix chosen in
            // SetupSharpDXEffect; UnsetData clears slot 1 again.
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                sceneViewer.SharpDXControl.Device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
            }
        }

        public override void UnsetData(SharpDX.Direct3D9.Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);

            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                sceneViewer.SharpDXControl.Device.SetRenderTarget(1, null);
            }
        }

        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            string techniqueName;

            // Example: GrayScale with multiple render targets and LogDisplay gives
            // "LogV3GrayScaleDepth", while RGB with neither gives "V3RGB".
            switch (ValueDisplayType)
            {
                case DisplayType.GrayScale:
                    techniqueName = "V3GrayScale";
                    break;
                case DisplayType.RGBIntensity:
                    techniqueName = "V3RGBIntensity";
                    break;

                default:
                    techniqueName = "V3RGB";
                    break;
            }

            if (sharpDXControl.UseMultipleRenderTargets)
                techniqueName += "Depth";

            if (LogDisplay)
                techniqueName = "Log" + techniqueName;

            // The previous technique handle is disposed before it is replaced, so repeated setup
            // does not leave handles open.
            if (effect.Technique != null && effect.Technique.IsDisposed == false)
            {
                effect.Technique.Dispose();
            }

            effect.Technique = new SharpDX.Direct3D9.EffectHandle(techniqueName);
        }

        protected override Effect<Vector3> CreateEffect(IGeometryView<Vector3> view)
        {
            // New effects start from the current range, so effects created after a MinValue or
            // MaxValue change still receive it.
            return new V3ValueMeshEffect(this, view, Helper.ToSharpDXVector(MinValue), Helper.ToSharpDXVector(MaxValue));
        }

        #endregion
    }
}
