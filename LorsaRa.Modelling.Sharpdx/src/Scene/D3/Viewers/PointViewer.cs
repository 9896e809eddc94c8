/*
 * Renders a scene node as one Direct3D 9 point whose vertex holds a position, a point size and a
 * shape code. Create and Update both get a material from the subclass and a position from
 * GetPosition. They then look up PointMeshCache by device, position, size and shape. On a hit the
 * cached vertex storage is attached to the mesh; on a miss DoUpdate builds a one-vertex buffer,
 * which is then stored in the cache. Meshes with equal keys therefore share one VerticesStorage.
 */
using System;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Materials;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using SharpDX;
using SharpDX.Direct3D9;
using Vertices = LorsaRa.Math.LinearAlgebra.Geometry.Vertices;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public abstract class PointViewer : GeometryViewer<Vector3>
    {
        #region Constructors

        /// <summary>
        /// The element order here (position, point size, shape) fixes the vertex layout, and
        /// DoUpdate writes its values in exactly this order, so the two must change together; the
        /// shape enum travels as a float in a texture-coordinate slot.
        /// </summary>
        public PointViewer()
            : base(new VertexDeclaration(
                       Helper.PositionsElement,
                       new VertexElement<float, float>("PointSizes", ElementUsage.PointSize, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<float>),
                       new VertexElement<PointMaterial<Vector3>.Shapes, float>("PointShape", ElementUsage.TexCoord, LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.ToVertexChannels,
                                            Helper.GetBytes<PointMaterial<Vector3>.Shapes>)))
        {
        }

        #endregion

        #region Overridden Methods

        public override bool IsCompatible(ISceneNodeView<Vector3> item)
        {
            // PointViewer is compatible with any kind of node view.
            return true;
        }

        public override Mesh<Vector3> Create(ISceneNodeView<Vector3> view)
        {
            var material = GetMaterial(view);

            var mesh = new Mesh<Vector3>(material, view, this, view.SceneViewer, VertexDeclaration);

            var position = GetPosition(view);

            // A hit means a storage for the same device, position, size and shape already exists,
            // so no new vertex buffer is created for this mesh.
            VerticesStorage verticesStorage = PointMeshCache<Vector3>.GetCachedMesh(mesh.SceneViewer.SharpDXControl.Device, position, material.Size, material.Shape);

            if (verticesStorage == null)
            {
                if (DoUpdate(mesh, view, material) == false)
                {
                    mesh.Dispose();
                    return null;
                }

                // Registers the freshly filled storage so later meshes with the same key reuse it
                // instead of building another buffer.
                PointMeshCache<Vector3>.CacheMesh(mesh.SceneViewer.SharpDXControl.Device, position, material.Size, material.Shape, mesh.VerticesStorage);
                return mesh;
            }

            mesh.VerticesStorage = verticesStorage;

            return mesh;
        }

        public override bool Update(Mesh<Vector3> mesh, ISceneNodeView<Vector3> nodeView)
        {
            var material = this.GetMaterial(nodeView);

            if (material == null)
                return false;

            var position = GetPosition(nodeView);

            VerticesStorage verticesStorage = PointMeshCache<Vector3>.GetCachedMesh(mesh.SceneViewer.SharpDXControl.Device, position, material.Size, material.Shape);

            if (verticesStorage == null)
            {
                if (DoUpdate(mesh, nodeView, material) == false)
                    return false;

                PointMeshCache<Vector3>.CacheMesh(mesh.SceneViewer.SharpDXControl.Device, position, material.Size, material.Shape, mesh.VerticesStorage);
            }
            else
            {
                mesh.VerticesStorage = verticesStorage;
            }

            // Assigned on both the cached and the rebuilt path, so the mesh ends up with the
            // material whose size and shape formed the lookup key.
            mesh.Material = material;

            return true;
        }

        #endregion

        #region Protected Methods

        protected abstract PointMaterial<Vector3> GetMaterial(ISceneNodeView<Vector3> view);

        /// <summary>
        /// Defaults to the origin; subclasses override it to place the point. The result is part of
        /// the cache key and is also the vertex position DoUpdate writes.
        /// </summary>
        protected virtual SharpDX.Vector3 GetPosition(ISceneNodeView<Vector3> nodeView)
        {
            return SharpDX.Vector3.Zero;
        }

        #endregion

        #region Private Methods

        bool DoUpdate(Mesh<Vector3> mesh, ISceneNodeView<Vector3> nodeView, PointMaterial<Vector3> material)
        {
            // One point and one vertex: the buffer holds a single PointList primitive.
            int numVertices = 1;
            int numPoints = 1;
            int stride = mesh.VertexDeclaration.Stride;

            SharpDX.Direct3D9.VertexDeclaration vertexDeclaration = mesh.VertexDeclaration.ToSharpDXVertexDeclaration(mesh.SceneViewer.SharpDXControl.Device);

            // Clears the mesh's current buffers before the new VerticesStorage is assigned to it.
            mesh.ClearBuffers();

            SharpDX.Direct3D9.VertexBuffer vertexBuffer = Helper.CreateVertexBuffer(mesh.SceneViewer.SharpDXControl, numPoints, stride);
            
            mesh.VerticesStorage = new VerticesStorage(vertexBuffer, null, stride, numPoints, numVertices, PrimitiveType.PointList, vertexDeclaration);

            // An offset and size of 0 lock the whole buffer in Direct3D 9. The three writes below
            // fill the single vertex in declaration order: the position, then size and shape, each
            // converted to float.
            SharpDX.DataStream stream2 = mesh.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);

            stream2.Write(GetPosition(nodeView));
            stream2.Write(Convert.ToSingle(material.Size));
            stream2.Write(Convert.ToSingle(material.Shape));

            mesh.VerticesStorage.VertexBuffer.Unlock();

            return true;
        }

        #endregion
    }
}
