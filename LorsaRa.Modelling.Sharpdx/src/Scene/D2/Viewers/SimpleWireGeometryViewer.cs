/*
 * Turns 2D meshable geometry into polylines and uploads them into a Direct3D 9 line-list vertex
 * buffer for wire drawing. DoCreate asks the geometry for polylines. DoUpdate sizes and allocates
 * a new buffer with two vertices per counted segment. UpdatePoints then fills that buffer, writing
 * each vertex's position together with its running distance along its own polyline. The base
 * WireGeometryViewer calls these steps in order and caches the resulting storage.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using SharpDX;
using SharpDX.Direct3D9;
using Dataflow = SharpDX.DataStream;
using Line = LorsaRa.Math.LinearAlgebra.Geometry.D2.Line;
using Vector3 = SharpDX.Vector3;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using Vector2D = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3D = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class SimpleWireGeometryViewer : WireGeometryViewer<Vector2D>
    {
        public SimpleWireGeometryViewer()
            : base(_vertexDeclaration)
        {
        }

        /// <summary>
        /// Each vertex has two elements: a 2D position and one per-point float. The float element
        /// has no byte converter because UpdatePoints writes the values directly.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
            new IVertexElement[]
                {
                      Helper.PositionsElement2D,
                      new VertexElement<float, float>(string.Empty, ElementUsage.TexCoord, ChannelBind.Point, null),
                });
        
        public override bool UpdatePoints(IMesh<Vector2D> source, Sharpdx.Views.Mesh<Vector2D> destination)
        {
            // Only a PolylineMesh whose vertex buffer is allocated can be filled. In any other
            // case nothing is written and false reports that the update failed.
            if (destination == null || source == null ||
                destination.VerticesStorage.VertexBuffer == null || source is PolylineMesh == false)
            {
                return false;
            }

            PolylineMesh pline = source as PolylineMesh;

            // Passing 0 for both offset and size locks the whole buffer.
            Dataflow stream = destination.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);

            for (int i = 0; i < pline.ChildrenIndexes.Count; i++)
            {
                var polyline = pline[i];
                // The distance restarts at zero for each polyline, so each polyline's length
                // coordinate is measured from its own start.
                float length = 0f;

                foreach (Line seg in polyline.Segments)
                {
                    Vector3 s = seg.Start.ToSharpDXVector3();
                    Vector3 e = seg.End.ToSharpDXVector3();
                    // Each segment becomes two line-list vertices: the start vertex gets the
                    // distance before the segment and the end vertex gets the distance after it.
                    // For segment lengths 3 and 4, the values written are 0, 3, then 3, 7.
                    float startLength = length;
                    length += (float)seg.Length;

                    stream.Write(s);
                    stream.Write(startLength);

                    stream.Write(e);
                    stream.Write(length);
                }
            }
            destination.VerticesStorage.VertexBuffer.Unlock();
            return true;
        }
        protected override IMesh<Vector2D> DoCreate(IGeometry<Vector2D> geometry, IMeshParameters<Vector2D> meshParameters)
        {
            // Surface-meshable geometry is tested first, so a geometry that implements both
            // interfaces is meshed with surface parameters. The as-cast yields null if the
            // parameters are of the other kind.
            if(geometry is IMeshable<ISurfaceMeshParameters<Vector2D>, Vector2D>)
            {
                var g = geometry as IMeshable<ISurfaceMeshParameters<Vector2D>, Vector2D>;
                return g.ToPolylines(meshParameters as ISurfaceMeshParameters<Vector2D>);
            }
            if(geometry is IMeshable<ICurveMeshParameters<Vector2D>, Vector2D>)
            {
                var g = geometry as IMeshable<ICurveMeshParameters<Vector2D>, Vector2D>;
                return g.ToPolylines(meshParameters as ICurveMeshParameters<Vector2D>);
            }
            // Geometry that is meshable in neither way is rejected.
            throw new NotSupportedException();
        }
        protected override bool DoUpdate(IMesh<Vector2D> mesh, Sharpdx.Views.Mesh<Vector2D> sharpdxMesh)
        {
            return UpdateMesh(mesh as PolylineMesh, sharpdxMesh);
        }

        private bool UpdateMesh(PolylineMesh polylineMesh, LorsaRa.Modelling.Sharpdx.Views.Mesh<LorsaRa.Math.LinearAlgebra.Vector2> mesh)
        {
            int countVer = 0;

            // A child with n points contributes n - 1 segments, and each segment needs its own
            // start and end vertex. For example, children of 5 and 3 points give 6 segments and 12
            // vertices.
            foreach (var item in polylineMesh.ChildrenIndexes)
            {
                countVer += item.Data.Count - 1;
            }
            int vertexCount = countVer * 2;

            // With no segments, the old buffers are released and false is returned, which makes
            // Create dispose the mesh.
            if (countVer == 0)
            {
                mesh.ClearBuffers();
                return false;
            }

            int primitiveCount = countVer;
            int stride = mesh.VertexDeclaration.Stride;
            SharpDX.Direct3D9.VertexDeclaration vertDec = mesh.VertexDeclaration.ToSharpDXVertexDeclaration(
                mesh.SceneViewer.SharpDXControl.Device);

            // Any previous buffers are released before the replacement storage is assigned.
            mesh.ClearBuffers();

            VertexBuffer vertices = mesh.SceneViewer.SharpDXControl.CreateVertexBuffer(vertexCount, stride);

            // No index buffer is used: the LineList draws vertices in pairs, one primitive per
            // segment.
            mesh.VerticesStorage = new VerticesStorage(vertices, null, stride, vertexCount, primitiveCount, PrimitiveType.LineList, vertDec);
            
            if (!UpdatePoints(polylineMesh, mesh))
            {
                return false;
            }

            return true;
        }
    }
}
