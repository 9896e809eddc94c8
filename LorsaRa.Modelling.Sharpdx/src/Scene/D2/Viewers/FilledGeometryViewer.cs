/*
 * Turns 2D surface geometry into filled triangle meshes for the generic filled-geometry viewer.
 * DoCreate triangulates any surface-meshable geometry. DoUpdate then sizes the mesh's vertex and
 * index buffers to that triangulation, writes the points and fills the indices.
 */
using System;
using System.Linq;
using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class FilledGeometryViewer : FilledGeometryViewer<Vector2>
    {
        /// <summary>
        /// Shared by every instance built with the parameterless constructor; it holds only the 2D
        /// position element, so the vertices carry no other channels.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(new IVertexElement[]
        {
            Helper.PositionsElement2D,
        });

        public FilledGeometryViewer()
            : base(_vertexDeclaration)
        {
        }

        public FilledGeometryViewer(VertexDeclaration vertexDeclaration)
            : base(vertexDeclaration)
        {
        }

        protected override IMesh<Vector2> DoCreate(IGeometry<Vector2> geometry, IMeshParameters<Vector2> meshParameters)
        {
            IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>;
            if (meshable != null)
            {
                // If the parameters are not surface mesh parameters, the as-cast passes null to
                // the triangulator.
                return GeometryHelper.ToTriangles(meshable, meshParameters as ISurfaceMeshParameters<Vector2>);
            }
            return null;
        }

        protected override bool DoUpdate(IMesh<Vector2> mesh, Mesh<Vector2> sharpdxMesh)
        {
            return UpdateMesh(mesh as TriangleMesh, sharpdxMesh);
        }

        private bool UpdateMesh(TriangleMesh triangleMesh, Mesh<Vector2> mesh)
        {
            // Buffers are cleared first, so an early false return leaves the mesh with no stale
            // data.
            mesh.ClearBuffers();

            if (triangleMesh.Points.Count <= 0)
            {
                return false;
            }

            // ChildrenIndexes is taken as the triangle count, three indices per triangle; for
            // example, 4 triangles give 12 indices.
            int count = triangleMesh.ChildrenIndexes.Count * 3;

            // Sizes the buffers for a triangle list: one vertex per point and count indices.
            Helper.SetupMesh(mesh, triangleMesh.Points.Count, count, global::SharpDX.Direct3D9.PrimitiveType.TriangleList, mesh.SceneViewer);

            if (!UpdatePoints(triangleMesh, mesh))
            {
                return false;
            }

            // Runs only after the points were written, so a failed point upload never leaves
            // indices pointing into an unfilled vertex buffer.
            Helper.FillIndices(triangleMesh.Indices, count, mesh.VerticesStorage.IndexBuffer);

            return true;
        }
    }
}
