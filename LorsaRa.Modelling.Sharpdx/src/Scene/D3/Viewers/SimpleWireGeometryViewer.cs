/*
 * Turns surface or curve geometry into polyline meshes and uploads them to Direct3D9 as unindexed
 * line lists. DoCreate builds the polylines. DoUpdate goes through UpdateMesh, which counts
 * segments, replaces the mesh's vertex storage with a vertex buffer of the right size, and then
 * calls UpdatePoints to fill it. Each segment becomes two vertices. Each vertex carries its
 * position, its running distance along its own polyline, and the pair of normals recorded for that
 * polyline.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections.Generic;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using VertexBuffer = SharpDX.Direct3D9.VertexBuffer;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using VertexDeclarationElement = SharpDX.Direct3D9.VertexElement;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using Vector2 = SharpDX.Vector2;
using Vector3D = SharpDX.Vector3;
using DataStream = SharpDX.DataStream;
using BitConverter = System.BitConverter;
using Array = System.Array;
using SharpDevice = SharpDX.Direct3D9.Device;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class SimpleWireGeometryViewer : WireGeometryViewer<Vector3>
    {
        /// <summary>
        /// UpdatePoints writes into this layout by byte offset: the position at 0, the distance
        /// float at 12, and the two normals at 16 and 28.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(new IVertexElement[] { Helper.PositionsElement, new VertexElement<float, float>(string.Empty, ElementUsage.Ordinate, ChannelBind.None, new Action<float, byte[]>(Helper.GetBytes)), new VertexElement<Vector3, Vector3D>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, new Action<Vector3, byte[]>(Helper.GetBytes)), new VertexElement<Vector3, Vector3D>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, new Action<Vector3, byte[]>(Helper.GetBytes)) });

        public SimpleWireGeometryViewer()
                : base(SimpleWireGeometryViewer._vertexDeclaration)
        {
        }

        public override bool UpdatePoints(IMesh<Vector3> source, Mesh<Vector3> destination)
        {
            // Nothing is written unless both meshes exist, the destination already has a vertex
            // buffer and the source is a PolylineMesh. In any other case the result is false.
            if (destination == null || source == null || (destination.VerticesStorage == null || destination.VerticesStorage.VertexBuffer == null) || !(source is PolylineMesh))
                return false;
            PolylineMesh polylineMesh = source as PolylineMesh;
            // The list holds one optional normal pair per child polyline, read with the same index
            // as ChildrenIndexes. The list itself may be absent.
            IList<Tuple<Vector3, Vector3>> normals = (IList<Tuple<Vector3, Vector3>>)polylineMesh.ChildrenChannelData<Tuple<Vector3, Vector3>>("PolygonNormals");
            // Offset and size 0 lock the whole buffer. Vertices are written one after another in
            // polyline and segment order, matching the vertex count UpdateMesh allocated.
            DataStream dataStream = destination.VerticesStorage.VertexBuffer.Lock(0, 0, SharpDX.Direct3D9.LockFlags.None);
            // One stride-sized scratch vertex is reused. Normal bytes are written once per
            // polyline and stay in place while that polyline's positions and distances are
            // rewritten.
            byte[] buffer = new byte[destination.VerticesStorage.VertexStride];
            for (int index = 0; index < polylineMesh.ChildrenIndexes.Count; ++index)
            {
                Tuple<Vector3, Vector3> tuple = null;
                if (normals != null)
                {
                    tuple = normals[index];
                    if (tuple != null)
                    {
                        Helper.GetBytesAsFloats(tuple.Item1, buffer, 16);
                        Helper.GetBytesAsFloats(tuple.Item2, buffer, 28);
                    }
                }
                // The distance restarts at zero for each polyline and accumulates segment lengths.
                // For example, segments of length 2 and 3 give vertex distances 0, 2, 2 and 5.
                float distance = 0.0f;
                foreach (Line segment in polylineMesh[index].Segments)
                {
                    float startDistance = distance;
                    distance += Convert.ToSingle(segment.Length);
                    Helper.GetBytesAsFloats(segment.Start, buffer, 0);
                    BitConverter.GetBytes(startDistance).CopyTo((Array)buffer, 12);
                    dataStream.WriteRange<byte>(buffer);
                    Helper.GetBytesAsFloats(segment.End, buffer, 0);
                    BitConverter.GetBytes(distance).CopyTo((Array)buffer, 12);
                    dataStream.WriteRange<byte>(buffer);
                }
            }
            // The buffer must be unlocked after writing before the device can use it.
            destination.VerticesStorage.VertexBuffer.Unlock();
            return true;
        }

        protected override bool DoUpdate(IMesh<Vector3> mesh, Mesh<Vector3> bradazaMesh)
        {
            return this.UpdateMesh(mesh as PolylineMesh, bradazaMesh);
        }

        protected override IMesh<Vector3> DoCreate(IGeometry<Vector3> geometry, IMeshParameters<Vector3> meshParameters)
        {
            // Surface meshing is tried first, then curve meshing. A geometry or parameter type
            // that matches neither pair raises NotSupportedException.
            if (geometry is IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> && meshParameters is ISurfaceMeshParameters<Vector3>)
            {
                IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
                PolylineMesh mesh = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToPolylines(meshable, (object)meshParameters as ISurfaceMeshParameters<Vector3>);
                mesh.ApplyTransformation();
                return (IMesh<Vector3>)mesh;
            }
            if (!(geometry is IMeshable<ICurveMeshParameters<Vector3>, Vector3>) || !(meshParameters is ICurveMeshParameters<Vector3>))
                throw new NotSupportedException();
            IMeshable<ICurveMeshParameters<Vector3>, Vector3> curveMeshable = geometry as IMeshable<ICurveMeshParameters<Vector3>, Vector3>;
            PolylineMesh curveMesh = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToPolylines(curveMeshable, (object)meshParameters as ICurveMeshParameters<Vector3>);
            curveMesh.ApplyTransformation();
            return (IMesh<Vector3>)curveMesh;
        }

        private bool UpdateMesh(PolylineMesh polylineMesh, Mesh<Vector3> mesh)
        {
            int segmentCount = 0;
            // A polyline with n indices has n - 1 segments. For example, polylines with 3 and 5
            // indices give 6 segments and 12 vertices.
            foreach (IndexPolyline indexPolyline in polylineMesh.ChildrenIndexes)
                segmentCount += ((Indexes)indexPolyline).Data.Count - 1;
            int vertexCount = segmentCount * 2;
            // With no segments the old buffers are released and false is returned, leaving the
            // mesh with nothing to draw.
            if (segmentCount == 0)
            {
                mesh.ClearBuffers();
                return false;
            }
            int primitiveCount = segmentCount;
            // The SharpDX declaration is built from the mesh's declaration before the old buffers
            // are cleared.
            SharpDX.Direct3D9.VertexDeclaration direct3D9VertexDeclaration = Helper.ToSharpDXVertexDeclaration(mesh.VertexDeclaration, mesh.SceneViewer.SharpDXControl.Device);
            mesh.ClearBuffers();
            VertexBuffer buffer = Helper.CreateVertexBuffer(mesh.SceneViewer.SharpDXControl, vertexCount, ((VertexDeclaration)mesh.VertexDeclaration).Stride);
            // No index buffer is used. Each segment is one line-list primitive over two
            // consecutive vertices, so the primitive count equals the segment count.
            mesh.VerticesStorage = new VerticesStorage(buffer, (SharpDX.Direct3D9.IndexBuffer)null, ((VertexDeclaration)mesh.VertexDeclaration).Stride, vertexCount, primitiveCount, SharpDX.Direct3D9.PrimitiveType.LineList, direct3D9VertexDeclaration);
            // The freshly allocated buffer is filled through the same path used for point-only
            // updates.
            return this.UpdatePoints((IMesh<Vector3>)polylineMesh, mesh);
        }
    }
}
