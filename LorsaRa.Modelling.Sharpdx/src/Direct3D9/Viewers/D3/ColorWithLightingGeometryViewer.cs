/*
 * Draws filled 3D geometry whose SurfaceMaterial fill is a ColorBrush, lit by an ambient and a
 * diffuse colour that are passed to the effect. ToTriangles turns the geometry into a triangle
 * mesh, and GetGeometryData packs that mesh into pooled vertex bytes and index bytes drawn as a
 * triangle list. The technique depends on the control's multiple render targets and on whether the
 * viewer is meant for transparent geometry.
 */
using System.Buffers;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using Device = SharpDX.Direct3D9.Device;
using Effect = SharpDX.Direct3D9.Effect;
using PrimitiveType = SharpDX.Direct3D9.PrimitiveType;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    public class ColorWithLightingGeometryViewer : FilledGeometryViewer<Vector3>
    {
        #region Static fields

        /// <summary>
        /// Each vertex holds a position followed by a normal, which the lighting needs; this is why
        /// ToTriangles prefers meshes that already carry a normal channel.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration =
            new VertexDeclaration(Sharpdx.Helper.PositionsElement, Sharpdx.Helper.NormalsElement);

        #endregion

        #region Properties

        /// <summary>
        /// SetData reads these fields on every call, so a change applies from the next SetData.
        /// </summary>
        public RawColor3 AmbientLight;
        public RawColor3 DiffuseLight;

        #endregion

        #region Constructor

        public ColorWithLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
            : base(effectPath, sortOrder, useWithTransparency, _vertexDeclaration)
        {
            // Defaults are ambient 0.9 and diffuse 128/256 = 0.5 on each channel.
            AmbientLight = new RawColor3
            {
                R = 0.9f,
                G = 0.9f,
                B = 0.9f
            };

            DiffuseLight = new RawColor3
            {
                R = (float)(128.0 / 256.0),
                G = (float)(128.0 / 256.0),
                B = (float)(128.0 / 256.0)
            };
        }

        /// <summary>
        /// Uses the same lighting defaults as the other constructor, but with a vertex layout
        /// supplied by the caller.
        /// </summary>
        public ColorWithLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration)
            : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
        {
            AmbientLight = new RawColor3
            {
                R = 0.9f,
                G = 0.9f,
                B = 0.9f
            };

            DiffuseLight = new RawColor3
            {
                R = (float)(128.0 / 256.0),
                G = (float)(128.0 / 256.0),
                B = (float)(128.0 / 256.0)
            };
        }

        #endregion
        #region Overrides of GeometryViewer<IVector>

        protected override string GetTechniqueName(SharpDXControl sharpDXControl)
        {
            // The depth-writing variant is used only when multiple render targets are on and the
            // viewer is not for transparent geometry.
            if (sharpDXControl.UseMultipleRenderTargets && !UseWithTransparency)
                return "ColorDepth_Lighting";

            return "Color_Lighting";
        }

        public override void SetData(Device device, Effect effect, SceneViewer<Vector3> sceneViewer, int pass)
        {
            // The base settings are applied first, then both light colours are set on the same
            // effect.
            base.SetData(device, effect, sceneViewer, pass);
            effect.SetValue(Helper.AmbientColorHandle, AmbientLight);
            effect.SetValue(Helper.DiffuseColorHandle, DiffuseLight);
        }

        public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
        {
            // Text mesh views are refused even when the base check would accept them.
            if (sceneNodeView is TextMeshNodeView<Vector3>)
                return false;

            return base.IsCompatible(sceneNodeView);
        }

        protected override bool IsCompatible(IGeometry<Vector3> geometry, IMaterial<Vector3> material)
        {
            // Anything other than a SurfaceMaterial with a ColorBrush fill returns false before
            // the base check runs.
            if (((material as SurfaceMaterial<Vector3>)?.Fill as ColorBrush) == null)
                return false;

            return base.IsCompatible(geometry, material);
        }

        protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector3> material, IMeshParameters<Vector3> meshParameters,
            ISceneViewer<Vector3> sceneViewer, out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength,
            out int singleIndexSize, out PrimitiveType primitiveType)
        {
            TriangleMesh triangles = ToTriangles(geometry, meshParameters);

            // This is the byte length actually used: 100 points with a 24-byte stride gives 2400.
            // The rented array may be longer, so this length is returned with it.
            usedVerticesLength = triangles.Points.Count * VertexDeclaration.Stride;
            vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
            Sharpdx.Helper.UpdatePointsMethod(triangles, VertexDeclaration, vertices);
            Sharpdx.Helper.FillIndices(triangles.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);

            primitiveType = PrimitiveType.TriangleList;
        }

        #endregion

        static protected TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector3> meshParameters)
        {
            TriangleMesh triangles;

            // A TriangleMesh is reused only if it already has a Normal points channel. Without
            // one, it goes through the IMeshable path like any other geometry.
            if ((geometry is TriangleMesh) && ((TriangleMesh)geometry).PointsChannel(CommonChannelsD3.Normal.Name) != null)
                triangles = geometry as TriangleMesh;
            else
            {
                var meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;

                // Geometry that is neither a TriangleMesh with normals nor meshable yields null.
                if (meshable != null)
                    triangles = meshable.ToTriangles(meshParameters as ISurfaceMeshParameters<Vector3>);
                else
                    return null;
            }

            return triangles;
        }
    }
}
