/*
 * Draws points as Direct3D 9 point sprites whose size and shape come from per-vertex channels.
 * IsCompatible restricts it to point materials with a color brush. Before drawing, SetData turns
 * on point sprites and alpha blending, uploads the view and projection matrices and, when the
 * control uses multiple render targets, binds its depth surface to slot 1; UnsetData switches
 * blending and sprites off and clears slot 1 again, so the two must be called as a pair around
 * drawing. SetupSharpDXEffect picks the "Color" or "ColorDepth" technique, and Update only marks
 * the effect's parameter block as stale.
 */
using System;
using System.Text;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Views;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор координат точек с поддержкой размера.
    /// </summary>
    public class PointSpriteViewer : BrushViewer<Vector3>
    {
        #region Вспомогательные объекты.

        /// <summary>
        /// Декларация вершины.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            Helper.PositionsElement,
            new VertexElement<float, float>("PointSizes", ElementUsage.TextureCoordinate0, ChannelBind.Vertex, Helper.GetBytes),
            new VertexElement<PointMaterial<Vector3>.Shapes, float>("PointShape", ElementUsage.TextureCoordinate1, ChannelBind.Vertex, Helper.GetBytes<PointMaterial<Vector3>.Shapes>)
            );

        #endregion

        public PointSpriteViewer()
        {
            // Only the effect file is named here; the technique inside it is chosen in
            // SetupSharpDXEffect.
            EffectFileName = "PointSprite.fx";
        }

        public override VertexDeclaration VertexDeclaration
        {
            // The shared layout holds the position, the "PointSizes" channel as a float in
            // TEXCOORD0, and the "PointShape" enum converted to a float in TEXCOORD1, all bound
            // per vertex.
            get { return _vertexDeclaration; }
        }
        
        /// <summary>
        ///     Порядок визуализации этого объекта.
        /// </summary>
        public override int SortOrder
        {
            get
            {
                // Every instance returns 50; its place in the drawing order depends on the values
                // other viewers return.
                return 50;  
            }
        }


        /// <summary>
        /// Совместим ли с указанным узлом.
        /// </summary>
        /// <param name="geometryView">Узел с которым поверяется возможность визуализации.</param>
        /// <returns>true - если вид геометрии можно корректно визуализировать этим визуализатором. Иначе - false.</returns>
        public override bool IsCompatible(IGeometryView<Vector3> geometryView)
        {
            // All three tests must pass; because && short-circuits, the material's brush is looked
            // up only for point materials, and the base check runs only when the brush is a
            // ColorBrush.
            return (geometryView.Material is PointMaterial<Vector3> &&
                LorsaRa.Modelling.Scene.Materials.Helper.Brush(geometryView.Material) is ColorBrush && 
                base.IsCompatible(geometryView));
        }

        /// <summary>
        /// Обновить объект рисования.
        /// </summary>
        /// <param name="view">Отображаемый объект.</param>
        /// <param name="material">Материал для визуализации.</param>
        /// <param name="brushView">Кэшированная информация о визуализации.</param>
        /// <returns>
        /// Метод возвращает true - если объект обновлен, false - если не обновлен 
        /// (например устанавливается контур, а не заливка; или, не установлен буфер для 
        /// захвата изображения и визуализирующий объект захочет его создать).
        /// </returns>
        public override bool Update(
            IGeometryView<Vector3> view,
            IMaterial<Vector3> material,
            Effect<Vector3> brushView
            )
        {
           
            // No vertex data is rebuilt here; the effect is only flagged so its parameter block is
            // refreshed, and the method reports success in every case.
            brushView.NeedsUpdateParametersBlock = true;

        
            return true;
        }

        #region Методы
        public override void SetData(SharpDX.Direct3D9.Effect effect,
            SceneViewer<Vector3> sceneViewer)
        {
            base.SetData(effect, sceneViewer);

            SharpDX.Direct3D9.Device device = sceneViewer.SharpDXControl.Device;

            // Both handles are created on each call and disposed right after their values are set
            // below.
            SharpDX.Direct3D9.EffectHandle viewParameter = new SharpDX.Direct3D9.EffectHandle("g_View");
            SharpDX.Direct3D9.EffectHandle projParameter = new SharpDX.Direct3D9.EffectHandle("g_Projection");

            // Point sprites are on with scaling off, and blending uses the usual alpha mix: source
            // times alpha plus destination times one minus alpha.
            device.SetRenderState(SharpDX.Direct3D9.RenderState.PointSpriteEnable, true);
            device.SetRenderState(SharpDX.Direct3D9.RenderState.PointScaleEnable, false);
            device.SetRenderState<SharpDX.Direct3D9.Blend>(SharpDX.Direct3D9.RenderState.SourceBlend, SharpDX.Direct3D9.Blend.SourceAlpha);
            device.SetRenderState<SharpDX.Direct3D9.Blend>(SharpDX.Direct3D9.RenderState.DestinationBlend, SharpDX.Direct3D9.Blend.InverseSourceAlpha);
            device.SetRenderState(SharpDX.Direct3D9.RenderState.AlphaBlendEnable, true);
            
            // The viewer's current view and projection matrices are uploaded to g_View and
            // g_Projection on every SetData call.
            effect.SetValue(viewParameter, sceneViewer.SharpDXView);
            effect.SetValue(projParameter, sceneViewer.SharpDXProjection);

            viewParameter.Dispose();
            projParameter.Dispose();


            // With multiple render targets, the control's depth surface is bound to slot 1;
            // UnsetData clears that slot again.
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets) 
                device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
        }

        public override void UnsetData(SharpDX.Direct3D9.Effect effect,
            SceneViewer<Vector3> sceneViewer)
        {
            // Undoes part of SetData: the blend operation is set to Add, and alpha blending and
            // point sprites are switched off.
            base.UnsetData(effect, sceneViewer);

            SharpDX.Direct3D9.Device device = sceneViewer.SharpDXControl.Device;

            device.SetRenderState<SharpDX.Direct3D9.BlendOperation>(SharpDX.Direct3D9.RenderState.BlendOperation, SharpDX.Direct3D9.BlendOperation.Add);
            device.SetRenderState(SharpDX.Direct3D9.RenderState.AlphaBlendEnable, false);
            device.SetRenderState(SharpDX.Direct3D9.RenderState.PointSpriteEnable, false);

            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets) 
                device.SetRenderTarget(1, null);

        }

        /// <summary>
        /// Настроить SharpDX параметры визуализации
        /// </summary>
        /// <param name="sharpDXControl">SharpDX визуализатор.</param>
        /// <param name="effect">Эффект.</param>
        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            // The name becomes "ColorDepth" when multiple render targets are used, otherwise it
            // stays "Color".
            var techniqueName = "Color";
            if (sharpDXControl.UseMultipleRenderTargets) techniqueName += "Depth";

            // The old technique handle is disposed before the new one is assigned, so repeated
            // setup does not leak handles.
            if (effect.Technique != null && !effect.Technique.IsDisposed)
                effect.Technique.Dispose();
            effect.Technique = new SharpDX.Direct3D9.EffectHandle(techniqueName);
        }

        /// <summary>
        /// Создать эффект.
        /// </summary>
        /// <param name="view">Отображаемый объект.</param>
        /// <returns>Созданный объект.</returns>
        protected override Effect<Vector3> CreateEffect(IGeometryView<Vector3> view)
        {
            // Each view gets its own PointSpriteEffect tied to this viewer.
            return new PointSpriteEffect(this, view);
        }
        #endregion
    }
}
