/*
 * Renders 2D filled geometry whose surface material uses a solid color brush, with no lighting.
 * The compatibility checks reject text mesh views and non-color fills before passing the rest to
 * the base viewer. Accepted geometry is turned into a triangle mesh. Its points are packed into a
 * pooled byte buffer using the vertex declaration, and its indices are packed separately for
 * drawing as a triangle list.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using LorsaRa.Modelling.Scene.Viewers;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
    public class ColorWithoutLightingGeometryViewer : FilledGeometryViewer<Vector2>
    {
        /// <summary>
        /// This is the default layout used by the three-argument constructor: one 2D position
        /// element per vertex.
        /// </summary>
        static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration([
            LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D
        ]);

        public ColorWithoutLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : 
            base(effectPath, sortOrder, useWithTransparency, _vertexDeclaration)
        {
        }

        public ColorWithoutLightingGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration) :
            base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
        {
        }

        public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            // Text mesh views are refused here, even when their material would pass the material
            // check.
            if (sceneNodeView is TextMeshNodeView<Vector2>)
                return false;
            return base.IsCompatible(sceneNodeView);
        }

        protected override bool IsCompatible(IGeometry<Vector2> geometry, IMaterial<Vector2> material)
        {
            // A material that is not a SurfaceMaterial, or that has no fill, yields null. Null
            // fails the pattern test, so only color-brush fills reach the base check.
            if (!(((material as SurfaceMaterial<Vector2>)?.Fill) is ColorBrush))
                return false;
            return base.IsCompatible(geometry, material);
        }

        protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector2> material, IMeshParameters<Vector2> meshParameters, 
        Scene.Viewers.ISceneViewer<Vector2> sceneViewer,
            out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
        {
            var triangles = ToTriangles(geometry, meshParameters);
            // This is the number of bytes actually used: points times stride. For example, 6
            // points at an 8-byte stride give 48. ArrayPool.Rent may return a larger array, so
            // this length, not vertices.Length, marks where the valid data ends.
            usedVerticesLength = triangles.Points.Count * VertexDeclaration.Stride;
            vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);

            LorsaRa.Modelling.Sharpdx.Helper.UpdatePointsMethod(triangles, VertexDeclaration, vertices);

            LorsaRa.Modelling.Sharpdx.Helper.FillIndices(triangles.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);
            primitiveType = PrimitiveType.TriangleList;

        }

        /// <summary>
        /// A stored TriangleMesh is passed through as is and a meshable surface is triangulated;
        /// any other geometry yields null.
        /// </summary>
        protected static TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector2> meshParameters)
        {
            TriangleMesh triangles;
            if (geometry is TriangleMesh)
            {
                triangles = geometry as TriangleMesh;
            }
            else if (geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)
            {
                // When the parameters are not surface mesh parameters, the as cast hands null to
                // ToTriangles.
                triangles = (geometry as IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)
                    .ToTriangles(meshParameters as ISurfaceMeshParameters<Vector2>);
            }
            else
            {
                return null;
            }

            return triangles;
        }

    }
}
