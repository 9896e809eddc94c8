/*
 * Base Direct3D 9 viewers that turn scene geometry into vertex-buffer meshes. GeometryViewer holds
 * the vertex declaration and judges whether a scene node is compatible from its geometry and
 * material. It also packs mesh points into a locked vertex buffer, element by element.
 * WireGeometryViewer adds the wire path: it switches surface materials to their wire material and
 * looks up cached vertex storage keyed by device, geometry, mesh parameters and declaration. On a
 * cache miss it calls the subclass's DoCreate and then DoUpdate, and caches the result.
 * UpdateIndices writes quad index patterns in 16-bit or 32-bit form.
 */
using System;
using System.Linq;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using SharpDX.Direct3D9;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using Dataflow = SharpDX.DataStream;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class GeometryViewer<V> :
        IGeometryViewer<Mesh<V>, V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Set once at construction and checked to be non-null. It is the byte layout handed to
        /// every mesh this viewer builds.
        /// </summary>
        private VertexDeclaration _vertexDeclaration;

        public GeometryViewer(VertexDeclaration vertexDeclaration)
        {
            ValidationHelper.ValidateNonNullArgument(vertexDeclaration, "vertexDeclaration");

            _vertexDeclaration = vertexDeclaration;
        }
        public GeometryViewer(params IVertexElement[] elements)
            : this(new VertexDeclaration(elements))
        { }

        public Predicate<ISceneNodeView<V>> IsSuitable { get; set; }
        public virtual bool IsCompatible(ISceneNodeView<V> sceneNodeView)
        {
            // Only geometry node views carry the geometry and the effective material needed for
            // the check. Any other view is incompatible.
            if (sceneNodeView is GeometryNodeView<Mesh<V>, V>)
            {
                IGeometry<V> geometry = (sceneNodeView as GeometryNodeView<Mesh<V>, V>).Geometry;
                IMaterial<V> mat = (sceneNodeView as GeometryNodeView<Mesh<V>, V>).ActualMaterial;
                return IsCompatible(geometry, mat);
            }
            return false;
        }

        #region IGeometryViewer<V> Members
        public abstract Mesh<V> Create(ISceneNodeView<V> view);
        /// <summary>
        /// Explicit interface implementation, so callers that use the untyped interface still get
        /// the typed Mesh&lt;V&gt;.
        /// </summary>
        IGeometryView<V> IGeometryViewer<V>.Create(ISceneNodeView<V> view)
        {
            return this.Create(view);
        }
        public abstract bool Update(Mesh<V> geometryView, ISceneNodeView<V> nodeView);
        public bool Update(IGeometryView<V> viewGeometry, ISceneNodeView<V> view)
        {
            // A view that is not a Mesh<V> reaches the typed overload as null.
            return Update(viewGeometry as Mesh<V>, view);
        }
        #endregion

        #region Helper Members
        protected VertexDeclaration VertexDeclaration
        {
            get { return _vertexDeclaration; }
        }
        public virtual bool UpdatePoints(IMesh<V> source, Mesh<V> destination)
        {
            // Returns false without locking when any piece is missing, so false means nothing was
            // uploaded.
            if (destination == null || source == null ||
                destination.VerticesStorage == null || destination.VerticesStorage.VertexBuffer == null)
            {
                return false;
            }

            Dataflow stream = destination.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);
            // One scratch buffer, sized to the widest element, is reused for every element. Only
            // the first element.Stride bytes of it are written each time.
            byte[] bytes = new byte[destination.VertexDeclaration.Max(e => e.Stride)];
            // When any element is bound per child, vertices are emitted child by child. A point
            // index listed in several children is therefore written once for each of those
            // children.
            if (destination.VertexDeclaration.HasPerChildrenElements())
            {
                for (int cindex = 0; cindex < source.ChildrenIndexes.Count(); cindex++)
                {
                    IIndexes child = source.ChildrenIndexes.ElementAt(cindex);

                    foreach (int pindex in child)
                    {
                        foreach (IVertexElement element in destination.VertexDeclaration)
                        {
                            string channel = element.ChannelName;
                            IChannel<string> channels ;
                            int bindIndex;

                            // Child-bound elements read the child channel at the child's index,
                            // and all other elements read the point channel at the point's index.
                            // Example: for point 7 inside child 2, the child channel is read at 2
                            // and the point channel at 7.
                            if (element.ChannelBind == ChannelBind.Child)
                            {
                                channels = source.ChildrenChannel(channel);
                                bindIndex = cindex;
                            }
                            else
                            {
                                channels = source.PointsChannel(channel);
                                bindIndex = pindex;
                            }

                            element.GetBytes(channels, bindIndex, bytes);
                            stream.Write(bytes, 0, element.Stride);
                        }
                    }
                }
            }
            else
            {
                // With no per-child elements, each element's point channel is looked up once up
                // front. Every point is then written in order, with all of its elements back to
                // back.
                var selected = destination.VertexDeclaration.Select(element => Tuple.Create(element, source.PointsChannel(element.ChannelName))).ToArray();
                for (int pindex = 0; pindex < source.Points.Count; pindex++)
                {
                    foreach (var element in selected)
                    {
                        element.Item1.GetBytes(element.Item2, pindex, bytes);
                        stream.Write(bytes, 0, element.Item1.Stride);
                    }
                }
            }
            // The buffer has to be unlocked after the writes before Direct3D can draw from it.
            destination.VerticesStorage.VertexBuffer.Unlock();
            return true;
        }

        public virtual void DisposeCache(ISceneViewer<V> viewer) { }

        protected virtual bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
        {
            // The base rule only requires both a geometry and a material; subclasses add further
            // conditions.
            return geometry != null && material != null;
        }
        #endregion
    }
    public abstract class WireGeometryViewer<V> :
        GeometryViewer<V>
        where V : struct, IVector<V, double>
    {
        protected WireGeometryViewer(VertexDeclaration vertexDeclaration)
            : base(vertexDeclaration)
        {
        }

        public override Mesh<V> Create(ISceneNodeView<V> view)
        {
            var geometryNode = view as GeometryNodeView<Mesh<V>, V>;
            // Mesh parameters are taken from the node's own material before a surface material is
            // swapped for its wire material. The cache key therefore reflects the original
            // material.
            IMaterial<V> mat = geometryNode.ActualMaterial;
            IGeometry<V> geometry = geometryNode.Geometry;
            var meshParam = mat.MeshParameters();

            if (mat is SurfaceMaterial<V>)
            {
                mat = (mat as SurfaceMaterial<V>).Wire;
            }

            // A surface material that has no wire material yields no mesh.
            if(mat == null)
            {
                return null;
            }

            Device device = (view.SceneViewer.SceneViewerHost as SharpDXControl).Device;
            Mesh<V> mesh = new Mesh<V>(mat, view, this, view.SceneViewer, VertexDeclaration);

            // Storage is shared per device, geometry, mesh parameters and declaration, so several
            // views of the same geometry reuse one vertex buffer.
            VerticesStorage storage = GeometryMeshCache<V>.GetCachedMesh(device, geometry, meshParam, VertexDeclaration);
            if (storage == null)
            {
                IMesh<V> src = this.DoCreate(geometry, meshParam);
                // If the subclass cannot fill the buffer, the partly built mesh is disposed, null
                // is returned and nothing is cached.
                if (!DoUpdate(src, mesh))
                {
                    mesh.Dispose();
                    return null;
                }

                GeometryMeshCache<V>.CacheMesh(device, geometry, meshParam, VertexDeclaration, mesh.VerticesStorage);
            }
            else
            {
                mesh.VerticesStorage = storage;
            }
            return mesh;
        }
        public override bool Update(Mesh<V> geometryView, ISceneNodeView<V> view)
        {
            var geometryNode = view as GeometryNodeView<Mesh<V>, V>;
            IMaterial<V> mat = geometryNode.ActualMaterial;
            IGeometry<V> geometry = geometryNode.Geometry;
            // The key is built the same way as in Create: parameters come from the node's
            // material, then the wire material is picked for drawing.
            var meshParam = mat.MeshParameters();

            if (mat is SurfaceMaterial<V>)
            {
                mat = (mat as SurfaceMaterial<V>).Wire;
            }


            Device device = (view.SceneViewer.SceneViewerHost as SharpDXControl).Device;

            VerticesStorage storage = GeometryMeshCache<V>.GetCachedMesh(device, geometry, meshParam, VertexDeclaration);
            if (storage == null)
            {
                IMesh<V> src = this.DoCreate(geometry, meshParam);
                // On a cache miss, the existing mesh is refilled in place and its new storage is
                // cached. On a hit, its storage is replaced by the shared one.
                if (!DoUpdate(src, geometryView))
                {
                    return false;
                }

                GeometryMeshCache<V>.CacheMesh(device, geometry, meshParam, VertexDeclaration, geometryView.VerticesStorage);
            }
            else
            {
                geometryView.VerticesStorage = storage;
            }
            // The material is assigned only when the update succeeded; a failed DoUpdate returns
            // before reaching this line.
            geometryView.Material = mat;

            return true;
        }
        protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
        {
            if(base.IsCompatible(geometry, material))
            {
                // A curve must be valid. Other geometries that expose a border mode must be in
                // border mode. Geometries that are neither pass this step.
                var border1D = geometry as ICurve<V>;
                if (border1D != null)
                {
                    if(border1D.IsValid == false)
                    {
                        return false;
                    }
                }
                else
                {
                    var border = geometry as IGeometryWithBorderMode<ICurve<V>, V>;
                    if (border != null && border.Mode.IsBorder() == false)
                    {
                        return false;
                    }
                }
                var surface = material as SurfaceMaterial<V>;
                // A surface material must be in a wire mode.
                if (surface != null && surface.Mode.IsWire() == false)
                {
                    return false;
                }
                var meshParam = material.MeshParameters();
                // Finally, the geometry must be meshable with the same kind of mesh parameters
                // that the material supplies. Any other combination is incompatible.
                if (geometry is IMeshable<ISurfaceMeshParameters<V>, V> && meshParam is ISurfaceMeshParameters<V>)
                {
                    return true;
                }
                if (geometry is IMeshable<ICurveMeshParameters<V>, V> && meshParam is ICurveMeshParameters<V>)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills the target mesh's vertex storage from the source mesh. Returning false makes
        /// Create dispose the mesh and skip caching.
        /// </summary>
        protected abstract bool DoUpdate(IMesh<V> mesh, Mesh<V> bradazaMesh);
        /// <summary>
        /// Builds the source mesh for the geometry; it is called only on a cache miss.
        /// </summary>
        protected abstract IMesh<V> DoCreate(IGeometry<V> geometry, IMeshParameters<V> meshParameters);

        /// <summary>
        /// Writes indexCount indices, starting at byte offset, in groups of six. Each group covers
        /// a quad of four vertices as the triangles (c, c+1, c+3) and (c, c+3, c+2). Starting from
        /// vertexOffset 0, the first two groups are 0,1,3,0,3,2 and 4,5,7,4,7,6.
        /// </summary>
        protected static void UpdateIndices(int indexCount, IndexBuffer indexBuffer, int offset, int vertexOffset)
        {
            // When indexCount plus vertexOffset exceeds 65535, indices are written as 32-bit ints
            // and four bytes per index are locked. Otherwise they are written as 16-bit shorts at
            // two bytes each. The index buffer's format has to match the width chosen here.
            if (indexCount + vertexOffset > 65535)
            {
                var stream = indexBuffer.Lock(offset, indexCount * 4, LockFlags.None);
                for (int i = 0, c = vertexOffset; i < indexCount; i += 6, c += 4)
                {
                    stream.Write(c);
                    stream.Write(c + 1);
                    stream.Write(c + 3);

                    stream.Write(c);
                    stream.Write(c + 3);
                    stream.Write(c + 2);
                }
                indexBuffer.Unlock();
            }
            else
            {
                var stream = indexBuffer.Lock(offset, indexCount * 2, LockFlags.None);
                short c = (short)vertexOffset;
                for (int i = 0; i < indexCount; i += 6, c += 4)
                {
                    stream.Write(c);
                    stream.Write((short)(c + 1));
                    stream.Write((short)(c + 3));

                    stream.Write(c);
                    stream.Write((short)(c + 3));
                    stream.Write((short)(c + 2));
                }
                indexBuffer.Unlock();
            }
        }
    }
}
