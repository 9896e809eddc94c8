/*
 * Abstract base for drawing filled geometry of any vector type whose SurfaceMaterial fill is a
 * TextureBrush. Vertices default to a 2D position plus texture coordinates. SetData sets the depth
 * test state and the view-projection matrix. UpdateParametersBlock then supplies each mesh's
 * texture, world transform and opacity.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Materials;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using Device = SharpDX.Direct3D9.Device;
using Effect = SharpDX.Direct3D9.Effect;
using PrimitiveType = SharpDX.Direct3D9.PrimitiveType;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
    public abstract class TexturedGeometryViewer<V> : FilledGeometryViewer<V>
        where V : struct, IVector<V, double>
    {
        private static readonly VertexDeclaration _vertexDeclaration =
            new VertexDeclaration(Sharpdx.Helper.PositionsElement2D, Sharpdx.Helper.TextureCoordinatesElement);

        public TexturedGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
            : base(effectPath, sortOrder, useWithTransparency, _vertexDeclaration) { }

        public TexturedGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration)
            : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration) { }

        #region Overrides of GeometryViewer

        public override void UpdateParametersBlock(Mesh<V> mesh, Effect effect)
        {
            // The brush is read again per mesh; if it is not a TextureBrush, the method returns
            // without setting texture, world or opacity.
            TextureBrush fill = Modelling.Scene.Materials.Helper.Brush(mesh.Material) as TextureBrush;

            if (fill == null)
                return;

            effect.SetTexture(Helper.TextureHandle, fill.Texture);
            effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
            // Opacity is narrowed to float for the effect parameter.
            effect.SetValue(Helper.OpacityHandle, (float) fill.Opacity);
        }

        public override void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, int pass)
        {
            // Unlike the colour viewer, base.SetData is not called, so only depth test and
            // view-projection are set here.
            device.SetRenderState(RenderState.ZEnable, EnableDepthTest);
            effect.SetValue(Helper.ViewProjectionHandle, sceneViewer.SharpDXViewProjection);
        }

        #endregion

        #region Overrides of GeometryViewer<IVector<IVector>>

        protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
        {
            // Any material other than a SurfaceMaterial with a TextureBrush fill is rejected
            // before the base check.
            if (((material as SurfaceMaterial<V>)?.Fill as TextureBrush) == null)
                return false;

            return base.IsCompatible(geometry, material);
        }

        protected override string GetTechniqueName(SharpDXControl sharpDXControl)
        {
            return null;
        }

        #endregion


    }
}
