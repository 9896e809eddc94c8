/*
 * Turns surface geometry with a solid ColorBrush fill into an unlit, position-only triangle list
 * for Direct3D9. The node-level IsCompatible and the geometry/material IsCompatible act as filters
 * before GetGeometryData runs. GetGeometryData calls ToTriangles, rents a pooled byte buffer sized
 * by point count times stride, writes vertex data through the helper, and fills indices with their
 * element size.
 */
using System.Buffers;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using Device = SharpDX.Direct3D9.Device;
using Effect = SharpDX.Direct3D9.Effect;
using PrimitiveType = SharpDX.Direct3D9.PrimitiveType;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    /// <summary>
    /// Draws surfaces with a solid ColorBrush fill using positions only, with no lighting.
    /// </summary>
    public class ColorWithoutLightingGeometryViewer : FilledGeometryViewer<Vector3>
    {
        /// <summary>
        /// Shared by every instance built with the first constructor; it has only a position
        /// element, so its stride covers positions alone.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration =
            new VertexDeclaration(Sharpdx.Helper.PositionsElement);

        public ColorWithoutLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
            : base(effectPath, sortOrder, useWithTransparency, _vertexDeclaration) { }

        /// <summary>
        /// With a caller-supplied declaration, GetGeometryData sizes and fills the vertex buffer by
        /// that declaration's stride and elements instead.
        /// </summary>
        public ColorWithoutLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration)
            : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration) { }

        #region Overrides of GeometryViewer<IVector>

        public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
        {
            // Text meshes are excluded so labels are not drawn through this surface pass.
            if (sceneNodeView is TextMeshNodeView<Vector3>)
                return false;

            return base.IsCompatible(sceneNodeView);
        }

        protected override bool IsCompatible(IGeometry<Vector3> geometry, IMaterial<Vector3> material)
        {
            // A null material, a material that is not a SurfaceMaterial, or a fill that is not a
            // ColorBrush all become null through the casts and the null-conditional, so the base
            // check is never reached.
            if (((material as SurfaceMaterial<Vector3>)?.Fill as ColorBrush) == null)
                return false;

            return base.IsCompatible(geometry, material);
        }

        protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector3> material, IMeshParameters<Vector3> meshParameters,
            ISceneViewer<Vector3> sceneViewer, out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength,
            out int singleIndexSize, out PrimitiveType primitiveType)
        {
            // ToTriangles returns null for geometry that cannot be meshed, so this relies on
            // IsCompatible having rejected such geometry.
            TriangleMesh triangles = ToTriangles(geometry, meshParameters);

            // Only positions are written, so the stride of the position-only declaration sets the
            // buffer size.
            usedVerticesLength = triangles.Points.Count * VertexDeclaration.Stride;
            // ArrayPool may return an array longer than requested, so usedVerticesLength, not
            // vertices.Length, marks the valid bytes.
            vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
            Sharpdx.Helper.UpdatePointsMethod(triangles, VertexDeclaration, vertices);
            Sharpdx.Helper.FillIndices(triangles.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);

            primitiveType = PrimitiveType.TriangleList;
        }

        #endregion

        static protected TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector3> meshParameters)
        {
            TriangleMesh triangles;

            // Any TriangleMesh is used directly, since this pass needs no normals.
            if (geometry is TriangleMesh)
                triangles = geometry as TriangleMesh;
            else
            {
                // Geometry that is not already a TriangleMesh is triangulated only if it is
                // meshable with surface parameters. If meshParameters is not
                // ISurfaceMeshParameters, the cast passes null on to ToTriangles.
                var meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;

                if (meshable != null)
                    triangles = meshable.ToTriangles(meshParameters as ISurfaceMeshParameters<Vector3>);
                else
                    return null;
            }

            return triangles;
        }
    }
}
