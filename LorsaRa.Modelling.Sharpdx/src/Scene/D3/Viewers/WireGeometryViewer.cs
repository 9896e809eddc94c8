/*
 * Draws polyline meshes as wire strips in which every segment becomes a quad of four vertices and
 * two triangles. DoCreate turns surface or curve geometry into a PolylineMesh with its
 * transformation applied. DoUpdate goes through UpdateMesh, which counts segments, releases the
 * old buffers, allocates vertex and index buffers sized for the new count, then calls UpdatePoints
 * to fill the vertices and UpdateIndices for the indices; UpdatePoints assumes that allocation
 * already happened. Each vertex carries both segment endpoints, an end flag, a side sign, the
 * distance along the polyline, and the two normals of its polyline.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.UI.WPF.Helpers;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор индексного 3d набора.
    /// </summary>
    public class WireGeometryViewer : WireGeometryViewer<Vector3>
    {
         /// <summary>
         /// Byte offsets used in UpdatePoints follow this order: start point at 0, end point at 12,
         /// three floats at 24, 28 and 32, and the two per-primitive "PolygonNormals" vectors at 36
         /// and 48.
         /// </summary>
         static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(
                Helper.PositionsElement, Helper.PositionsElement,
                new VertexElement<float, float>(string.Empty, ElementUsage.TextureCoordinate1, ChannelBind.Vertex, Helper.GetBytes), 
                new VertexElement<float, float>(string.Empty, ElementUsage.TextureCoordinate1, ChannelBind.Vertex, Helper.GetBytes),
                new VertexElement<float, float>(string.Empty, ElementUsage.TextureCoordinate1, ChannelBind.Vertex, Helper.GetBytes),
                new VertexElement<Vector3, SharpDX.Vector3>("PolygonNormals", ElementUsage.Normal, ChannelBind.Primitive, Helper.GetBytes),
                new VertexElement<Vector3, SharpDX.Vector3>("PolygonNormals", ElementUsage.Normal, ChannelBind.Primitive, Helper.GetBytes));


        public WireGeometryViewer() : base(_vertexDeclaration)
        { }


        /// <summary>
        /// Обновить карту вершин.
        /// </summary>
        /// <param name="source">Источник данных.</param>
        /// <param name="destination">Обновляемая кеш информация.</param>
        public override bool UpdatePoints(IMesh<Vector3> source, Mesh<Vector3> destination)
        {
            // Returns false without writing when buffers have not been allocated yet or the source
            // is not a PolylineMesh; UpdateMesh allocates the buffers before calling this.
            if (destination == null || source == null || destination.VerticesStorage == null || 
                destination.VerticesStorage.VertexBuffer == null || !(source is PolylineMesh)) return false;
            
            var geometry = source as PolylineMesh;
            
            // One pair of normals is read per polyline by its index i; when the channel is
            // missing, bytes 36 to 59 stay zero because the scratch buffer starts zeroed.
            var normals = geometry.ChildrenChannelData<Tuple<Vector3, Vector3>>("PolygonNormals");

            // The whole buffer is locked, and writes go in order, so vertices follow polyline
            // order and then segment order within each polyline.
            var lockBuf = destination.VerticesStorage.VertexBuffer.Lock(0, 0, SharpDX.Direct3D9.LockFlags.None);
            // A single scratch vertex is reused; the normals written once per polyline stay in it
            // for all of that polyline's segments.
            var buffer = new byte[destination.VerticesStorage.VertexStride];
            for (var i = 0; i < geometry.ChildrenIndexes.Count; i++)
            {
                var indexedPolyline = geometry.ChildrenIndexes[i];

                // Distance along the polyline restarts at zero for each polyline; for segments of
                // length 2 and 3, the first spans 0 to 2 and the second 2 to 5.
                var parameter = 0f;

                if (normals != null)
                {
                    var normal = normals[i];
                    Helper.GetBytesAsFloats(normal.Item1, buffer, 36);
                    Helper.GetBytesAsFloats(normal.Item2, buffer, 48);
                }

                foreach (var indexLine in indexedPolyline.Segments)
                {
                    var p1 = geometry.Points[indexLine.Index1];
                    var p2 = geometry.Points[indexLine.Index2];
                    var prevParameter2 = parameter;
                    parameter += (float)(p2 - p1).Norm;
                 
                    // First vertex: start p1, end p2, end flag 0, side +1, distance at p1.
                    Helper.GetBytesAsFloats(p1, buffer, 0);
                    Helper.GetBytesAsFloats(p2, buffer, 12);
                    BitConverter.GetBytes(0f).CopyTo(buffer, 24);
                    BitConverter.GetBytes(1f).CopyTo(buffer, 28);
                    BitConverter.GetBytes(prevParameter2).CopyTo(buffer, 32);

                    lockBuf.WriteRange(buffer);

                    // Second vertex differs only by side −1, giving the other side of the start
                    // end.
                    BitConverter.GetBytes(-1f).CopyTo(buffer, 28);
                    lockBuf.WriteRange(buffer);

                    // After the swap the start slot holds p2 and the end slot holds p1, so the
                    // last two vertices describe the segment from its far end.
                    SwapStartEnd(buffer);

                    // Third vertex: end flag 1, side still −1, distance at p2 (5 in the example
                    // above for the second segment).
                    BitConverter.GetBytes(1f).CopyTo(buffer, 24);
                    BitConverter.GetBytes(parameter).CopyTo(buffer, 32);
                    lockBuf.WriteRange(buffer);

                    // Fourth vertex flips side back to +1, completing the four corners of the
                    // quad.
                    BitConverter.GetBytes(1f).CopyTo(buffer, 28);
                    lockBuf.WriteRange(buffer);
                }
            }

            // The buffer is unlocked only after every segment is written; the method then reports
            // success.
            destination.VerticesStorage.VertexBuffer.Unlock();
            return true;
        }
        
        /// <summary>
        /// Обновить.
        /// </summary>
        /// <param name="mesh">Данные.</param>
        /// <param name="bradazaMesh">Кеш для визуализации.</param>
        protected override bool DoUpdate(IMesh<Vector3> mesh, Mesh<Vector3> bradazaMesh)
        {
            // The mesh is passed on as a PolylineMesh; all rebuilding happens in UpdateMesh.
            return UpdateMesh(mesh as PolylineMesh, bradazaMesh);
        }


        /// <summary>
        /// Создать меш.
        /// </summary>
        /// <param name="geometry">Геометрия</param>
        /// <param name="meshParameters">Параметры меша.</param>
        protected override IMesh<Vector3> DoCreate(IGeometry<Vector3> geometry, IMeshParameters<Vector3> meshParameters)
        {
            // The surface branch is tried first, so geometry that supports both kinds with surface
            // parameters is meshed as a surface; the transformation is applied to the result, and
            // any other pairing throws NotSupportedException.
            if (geometry is IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>
                && meshParameters is ISurfaceMeshParameters<Vector3>)
            {
                var meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
                var mesh = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToPolylines(meshable, meshParameters as ISurfaceMeshParameters<Vector3>);
                mesh.ApplyTransformation();
                return (IMesh<Vector3>)mesh;
            }
            if (geometry is IMeshable<ICurveMeshParameters<Vector3>, Vector3>
                && meshParameters is ICurveMeshParameters<Vector3>)
            {
                var meshable = geometry as IMeshable<ICurveMeshParameters<Vector3>, Vector3>;
                var mesh = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToPolylines(meshable, meshParameters as ICurveMeshParameters<Vector3>);
                mesh.ApplyTransformation();
                return (IMesh<Vector3>)mesh;
            }

            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Обновить модель.
        /// </summary>
        /// <param name="polylineMesh">Данные.</param>
        /// <param name="mesh">Кэш для визуализации.</param>
        private bool UpdateMesh(PolylineMesh polylineMesh, Mesh<Vector3> mesh)
        {
            // Segments are counted as points minus one per polyline; polylines of 3 and 5 points
            // give 6 segments, so 24 vertices, 36 indices and 12 triangles.
            var encounteredPolyPoints = 0;
            foreach (var polyline in polylineMesh.ChildrenIndexes)
                encounteredPolyPoints += polyline.Data.Count - 1;

            var verticesCount = encounteredPolyPoints * 4;
            var indexesCount = encounteredPolyPoints * 6;
            var primitiveCount = encounteredPolyPoints * 2;
            var stride = mesh.VertexDeclaration.Stride;

            // With no segments the old buffers are released and false is returned before any
            // zero-sized buffer is created.
            if (encounteredPolyPoints == 0)
            {
                mesh.ClearBuffers();
                return false;
            }

            var sharpDXVertexDecl = Helper.ToSharpDXVertexDeclaration(mesh.VertexDeclaration, mesh.SceneViewer.SharpDXControl.Device);
            // Old buffers are released before the new ones are created and attached through a new
            // VerticesStorage.
            mesh.ClearBuffers();
            var vertexBuf = Helper.CreateVertexBuffer(mesh.SceneViewer.SharpDXControl, verticesCount, mesh.VertexDeclaration.Stride);
            var indexBuf = Helper.CreateIndexBuffer(mesh.SceneViewer.SharpDXControl, indexesCount);
            mesh.VerticesStorage = new VerticesStorage(vertexBuf, indexBuf, mesh.VertexDeclaration.Stride,
                verticesCount, primitiveCount, SharpDX.Direct3D9.PrimitiveType.TriangleList, sharpDXVertexDecl);
            // Vertices are written only after the new storage is attached, since UpdatePoints
            // reads the buffer and stride from it; on failure indices are not written.
            if (!UpdatePoints(polylineMesh, mesh)) return false;

            // The index buffer is filled with indexesCount entries starting at offset 0.
            UpdateIndices(indexesCount, mesh.VerticesStorage.IndexBuffer, 0, 0);
            return true;
        }


        /// <summary>
        /// Поменять местами старт и конец сеегмента.
        /// </summary>
        /// <param name="buffer"></param>
        private static void SwapStartEnd(byte[] buffer)
        {
            // The first 12 bytes (start point) are swapped with the next 12 (end point); the
            // flags, distance and normals after byte 24 are left unchanged.
            for (int i = 0; i < 12; i++)
            {
                var tmp = buffer[i];
                buffer[i] = buffer[12 + i];
                buffer[12 + i] = tmp;
            }
        }
    }
}
