/*
 * Two 2D colour stroke viewers. Each one fixes a static vertex layout and an effect file name, and
 * gives every geometry view a ColorStrokeEffect built around the viewer. The full viewer declares
 * two position elements and three float texture coordinates per vertex. The simple viewer declares
 * one position and one float, and it also sets the "ColorDash" technique on its effect.
 */
using System.Text;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.D2.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class ColorStrokeViewer : ColorStrokeViewer<Vector2>
    {
        /// <summary>
        /// All instances share this layout. It has five elements in this order: two position
        /// elements, then three single-float TexCoord elements that are bound per point, have empty
        /// channel names and are packed through Helper.GetBytes.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            new IVertexElement[]
                {
                      Helper.PositionsElement,
                      Helper.PositionsElement,
                      new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.Point, (f, b) => Helper.GetBytes(f, b)),
                      new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.Point, (f, b) => Helper.GetBytes(f, b)),
                      new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.Point, (f, b) => Helper.GetBytes(f, b)),
                });

        public ColorStrokeViewer()
        {
            // The shader file loaded for this viewer, used together with the five-element layout
            // above.
            EffectFileName = "ColorLine2D.fx";
        }

        public override VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }
        protected override LorsaRa.Modelling.Sharpdx.Views.Effect<Vector2> CreateEffect(IGeometryView<Vector2> view)
        {
            return new ColorStrokeEffect(this, view);
        }
    }
    public class ColorSimpleStrokeViewer : ColorStrokeViewer<Vector2>
    {
        /// <summary>
        /// All instances share this layout: one position element followed by one per-point float
        /// TexCoord.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            new IVertexElement[]
                {
                      Helper.PositionsElement,
                      new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.Point, (f, b) => Helper.GetBytes(f, b)),
                });

        public ColorSimpleStrokeViewer()
        {
            EffectFileName = "ColorSimpleLine2D.fx";
        }

        public override VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }
        public override void SetData(Effect effect, SceneViewer<Vector2> sceneViewer)
        {
            base.SetData(effect, sceneViewer);
        }
        public override void UnsetData(Effect effect, SceneViewer<Vector2> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);
        }
        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, Effect effect)
        {
            // Any existing technique handle is disposed before it is replaced. The IsDisposed
            // check prevents disposing the same handle twice.
            if (effect.Technique != null && effect.Technique.IsDisposed == false)
            {
                effect.Technique.Dispose();
            }
            // The technique is looked up by name in the loaded effect.
            effect.Technique = new EffectHandle("ColorDash");
        }
        protected override LorsaRa.Modelling.Sharpdx.Views.Effect<Vector2> CreateEffect(IGeometryView<Vector2> view)
        {
            return new ColorStrokeEffect(this, view);
        }
    }
}
