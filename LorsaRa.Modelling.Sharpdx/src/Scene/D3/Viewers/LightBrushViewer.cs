/*
 * Provides a lit color brush for 3D geometry: a vertex layout of positions and normals shared by
 * all instances, the "Color_Lighting.fx" effect file, and a new LightBrushEffect for each view.
 * The technique inside the effect is picked during setup from the control's render-target mode, so
 * one effect file serves both the color-only and the color-plus-depth case.
 */
using System;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Views;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор осветленной кисти.
    /// </summary>
    public class LightBrushViewer : ColorBrushViewer<Vector3>
    {

        #region Вспомогательные объекты.


        /// <summary>
        /// Декларация вершины.
        /// </summary>
        static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(Helper.PositionsElement, Helper.NormalsElement);
        
        #endregion

        public LightBrushViewer()
        {
            // Only the effect file is named here; the technique inside it is chosen separately in
            // SetupSharpDXEffect.
            EffectFileName = "Color_Lighting.fx";
        }
                
        #region ISceneViewer Members


        /// <summary>
        /// Returns the static declaration, so every lit brush feeds the effect the same
        /// position-plus-normal vertex format.
        /// </summary>
        public override VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }
        
        #endregion

        #region Методы

        /// <summary>
        /// Настроить SharpDX параметры визуализации.
        /// </summary>
        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            // The previous technique handle is disposed before a new one is assigned, so repeated
            // setup calls do not pile up live handles.
            if (effect.Technique != null && !effect.Technique.IsDisposed)
                effect.Technique.Dispose();

            // With multiple render targets the "ColorDepth_Lighting" technique is selected,
            // otherwise "Color_Lighting".
            if (sharpDXControl.UseMultipleRenderTargets)
                effect.Technique = new SharpDX.Direct3D9.EffectHandle("ColorDepth_Lighting");
            else
                effect.Technique = new SharpDX.Direct3D9.EffectHandle("Color_Lighting");
        }

        /// <summary>
        /// Создать эффект.
        /// </summary>
        /// <param name="view">Отображаемый объект.</param>
        /// <returns>Созданный объект.</returns>
        protected override Effect<Vector3> CreateEffect(IGeometryView<Vector3> view)
        {
            return new LightBrushEffect(this, view);
        }

        #endregion

    }
}
