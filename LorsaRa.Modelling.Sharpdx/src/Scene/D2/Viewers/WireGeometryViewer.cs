/*
 * Builds and fills Direct3D 9 buffers that draw 2D polylines as strips of quads. DoCreate turns a
 * geometry into polylines, and DoUpdate passes them to UpdateMesh. UpdateMesh sizes and allocates
 * the vertex and index buffers from the segment count. UpdatePoints then writes four vertices per
 * segment, and UpdateIndices fills the indices. Each vertex carries both segment endpoints, a
 * corner code and the running length along its polyline.
 */
using System;
using System.Text;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Analytics;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX.Direct3D9;
using static LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;


namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class WireGeometryViewer : Scene.Viewers.WireGeometryViewer<Vector2>
    {
        /// <summary>
        /// Per-vertex layout: its own endpoint, the opposite endpoint, then three floats for
        /// position along the segment (0 or 1), side (+1 or -1) and accumulated length.
        /// UpdatePoints writes the fields in exactly this order.
        /// </summary>
        private static readonly LorsaRa.Modelling.Scene.Viewers.VertexDeclaration _vertexDeclaration = new LorsaRa.Modelling.Scene.Viewers.VertexDeclaration(
            Helper.PositionsElement2D,
            Helper.PositionsElement2D,
            new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.None, Helper.GetBytes),
            new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.None, Helper.GetBytes),
            new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.None, Helper.GetBytes)
            );

        public WireGeometryViewer() : base(_vertexDeclaration)
        {

        }

        public override bool UpdatePoints(IMesh<Vector2> source, LorsaRa.Modelling.Sharpdx.Views.Mesh<Vector2> destination)
        {
            if (destination == null || source == null || destination.VerticesStorage == null || destination.VerticesStorage.VertexBuffer == null ||
                !(source is LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh))
                return false;

            var polylineMesh = source as LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh;
            // Locks the whole buffer, VertexCount times VertexStride bytes, so the segments
            // written below must fill exactly the count that UpdateMesh allocated.
            SharpDX.DataStream gs = destination.VerticesStorage.VertexBuffer.Lock(0, destination.VerticesStorage.VertexCount * destination.VerticesStorage.VertexStride, LockFlags.None);
            for (int j = 0; j < polylineMesh.ChildrenIndexes.Count; j++)
            {
                var polyline = polylineMesh.ChildrenIndexes[j];

                float v1, v2;
                // The running length restarts at zero for each polyline, so the length value is
                // measured from that polyline's start.
                float v = 0;
                SharpDX.Vector3 p1, p2;
                SharpDX.Vector3 d;
                foreach (var segment in polyline.Segments)
                {
                    p1 = polylineMesh.Points[segment.Index1].ToSharpDXVector3();
                    p2 = polylineMesh.Points[segment.Index2].ToSharpDXVector3();
                    d = p2 - p1;
                    // v1 keeps the length at p1 and v becomes the length at p2. For example, a
                    // first segment from (0,0) to (3,4) gives v1 = 0 and v = 5, and the next
                    // segment starts at 5.
                    v1 = v;
                    v += d.Length();
                    // The start pair stores (p1, p2, 0, +1 then -1, v1), and the end pair swaps
                    // the endpoints and stores (p2, p1, 1, -1 then +1, v).
                    gs.Write(p1);
                    gs.Write(p2);
                    gs.Write(0.0f);
                    gs.Write(1f);
                    gs.Write(v1);

                    gs.Write(p1);
                    gs.Write(p2);
                    gs.Write(0.0f);
                    gs.Write(-1f);
                    gs.Write(v1);

                    gs.Write(p2);
                    gs.Write(p1);
                    gs.Write(1f);
                    gs.Write(-1f);
                    gs.Write(v);

                    gs.Write(p2);
                    gs.Write(p1);
                    gs.Write(1f);
                    gs.Write(1f);
                    gs.Write(v);
                }
            }
            destination.VerticesStorage.VertexBuffer.Unlock();
            return true;
        }

        protected override IMesh<Vector2> DoCreate(IGeometry<Vector2> geometry, IMeshParameters<Vector2> meshParameters)
        {
            // Surface-meshable geometry is tried first. A parameter object of the other interface
            // reaches ToPolylines as null because of the as cast.
            if (geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)
            {
                var m = geometry as IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>;
                return m.ToPolylines(meshParameters as ISurfaceMeshParameters<Vector2>);
            }
            else if (geometry is IMeshable<ICurveMeshParameters<Vector2>, Vector2>)
            {
                var m = geometry as IMeshable<ICurveMeshParameters<Vector2>, Vector2>;
                return m.ToPolylines(meshParameters as ICurveMeshParameters<Vector2>);
            }
            // Geometry implementing neither meshable interface is rejected.
            throw new NotSupportedException();
        }

        protected override bool DoUpdate(IMesh<Vector2> mesh, LorsaRa.Modelling.Sharpdx.Views.Mesh<Vector2> sharpdxMesh)
        {
            return UpdateMesh(mesh as PolylineMesh, sharpdxMesh);
        }

        private bool UpdateMesh(LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh polylineMesh, LorsaRa.Modelling.Sharpdx.Views.Mesh<Vector2> mesh)
        {
            mesh.ClearBuffers();

            int primitiveCount = 0;

            // A child index list of n points gives n - 1 segments, each one quad of 4 vertices, 6
            // indices and 2 triangles. For example, children of 3 and 2 points give 3 segments, 12
            // vertices, 18 indices and 6 triangles.
            foreach (var item in polylineMesh.ChildrenIndexes)
            {
                primitiveCount += item.Count - 1;

            }
            int vertexCount = primitiveCount * 4;
            int indexCount = primitiveCount * 6;

            // An empty mesh is left cleared, without storage, and reports failure.
            if (primitiveCount == 0)
                return false;

            {
                var vertexDeclaration = mesh.VertexDeclaration.ToSharpDXVertexDeclaration(mesh.SceneViewer.SharpDXControl.Device);
                mesh.ClearBuffers();
                var vertexBuffer = mesh.SceneViewer.SharpDXControl.CreateVertexBuffer(vertexCount, mesh.VertexDeclaration.Stride);
                var indexBuffer = mesh.SceneViewer.SharpDXControl.CreateIndexBuffer(indexCount);

                mesh.VerticesStorage = new VerticesStorage(vertexBuffer, indexBuffer, mesh.VertexDeclaration.Stride, vertexCount, primitiveCount * 2, PrimitiveType.TriangleList, vertexDeclaration);

            }

            // If writing vertices fails, the buffers stay allocated but the index buffer is never
            // filled.
            if (!UpdatePoints(polylineMesh, mesh))
                return false;


            UpdateIndices(indexCount, mesh.VerticesStorage.IndexBuffer);

            return true;
        }
    }

}
