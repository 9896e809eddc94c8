/*
 * Builds and refreshes filled-surface meshes for scene node views, sharing GPU vertex storage
 * through a per-device cache. Create and Update follow the same steps. They derive mesh parameters
 * from the view's material, then look for cached storage keyed by device, geometry, parameters and
 * vertex declaration. On a miss, the subclass's DoCreate produces a mesh and DoUpdate writes it
 * into the buffers. The result is cached, so later views of the same geometry reuse the storage
 * instead of uploading it again. IsCompatible decides which geometry and material pairs this
 * viewer accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using Helper = LorsaRa.Modelling.Scene.Materials.Helper;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class FilledGeometryViewer<V> : GeometryViewer<V> where V : struct, IVector<V, double>
    {
        public FilledGeometryViewer(VertexDeclaration vertexDeclaration)
            : base(vertexDeclaration)
        {
        }

        public FilledGeometryViewer(params IVertexElement[] elements)
            : base(elements)
        {
        }

        /// <summary>
        /// Expects view to be a GeometryNodeView hosted in a SharpDXControl, since both casts are
        /// dereferenced without a check.
        /// </summary>
        public override Mesh<V> Create(ISceneNodeView<V> view)
        {
            GeometryNodeView<Mesh<V>, V> geometryNodeView = view as GeometryNodeView<Mesh<V>, V>;
            IMaterial<V> actualMaterial = geometryNodeView.ActualMaterial;
            IGeometry<V> geometry = geometryNodeView.Geometry;
            Device device = (view.SceneViewer.SceneViewerHost as SharpDXControl).Device;

            IMeshParameters<V> meshParameters = Helper.MeshParameters<V>(actualMaterial);

            // A cache hit skips triangulation entirely: the new mesh below just shares the stored
            // buffers.
            VerticesStorage verticesStorage = GeometryMeshCache<V>.GetCachedMesh(device, geometry, meshParameters, VertexDeclaration);
            if (verticesStorage == null)
            {
                IMesh<V> mesh = DoCreate(geometry, meshParameters);

                Mesh<V> sharpdXMesh = new Mesh<V>(actualMaterial, view, this, view.SceneViewer, VertexDeclaration);
                // On failure the newly created wrapper is disposed and null is returned, and
                // nothing is cached for this key.
                if (!DoUpdate(mesh, sharpdXMesh))
                {
                    sharpdXMesh.Dispose();
                    return null;
                }

                // Caching happens only after a successful DoUpdate, so the cache never holds
                // storage from a failed fill.
                GeometryMeshCache<V>.CacheMesh(device, geometry, meshParameters, VertexDeclaration, sharpdXMesh.VerticesStorage);
                return sharpdXMesh;
            }

            return new Mesh<V>(actualMaterial, view, this, view.SceneViewer, VertexDeclaration) { VerticesStorage = verticesStorage };
        }

        protected abstract bool DoUpdate(IMesh<V> mesh, Mesh<V> bradazaMesh);

        protected abstract IMesh<V> DoCreate(IGeometry<V> geometry, IMeshParameters<V> meshParameters);

        /// <summary>
        /// Unlike Create, this refills the existing mesh object in place. On a cache hit it only
        /// swaps in the shared storage.
        /// </summary>
        public override bool Update(Mesh<V> geometryView, ISceneNodeView<V> nodeView)
        {
            GeometryNodeView<Mesh<V>, V> geometryNodeView = nodeView as GeometryNodeView<Mesh<V>, V>;
            IMaterial<V> actualMaterial = geometryNodeView.ActualMaterial;
            IGeometry<V> geometry = geometryNodeView.Geometry;
            Device device = (nodeView.SceneViewer.SceneViewerHost as SharpDXControl).Device;

            IMeshParameters<V> meshParameters = Helper.MeshParameters<V>(actualMaterial);

            VerticesStorage verticesStorage = GeometryMeshCache<V>.GetCachedMesh(device, geometry, meshParameters, VertexDeclaration);
            if (verticesStorage == null)
            {
                IMesh<V> mesh = DoCreate(geometry, meshParameters);

                if (!DoUpdate(mesh, geometryView))
                {
                    return false;
                }

                GeometryMeshCache<V>.CacheMesh(device, geometry, meshParameters, VertexDeclaration, geometryView.VerticesStorage);
            }
            else
            {
                geometryView.VerticesStorage = verticesStorage;
            }

            // Set in both branches, so a material change takes effect even when the buffers come
            // from the cache.
            geometryView.Material = actualMaterial;
            return true;
        }

        /// <summary>
        /// Accepts only a valid surface drawn with a SurfaceMaterial whose mode counts as filled.
        /// </summary>
        protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
        {
            if (base.IsCompatible(geometry, material))
            {
                ISurface<V> surface = geometry as ISurface<V>;
                if (surface == null || !surface.IsValid)
                {
                    return false;
                }
                if (!(material is SurfaceMaterial<V>) || !LorsaRa.Modelling.Materials.Helper.IsFilled((material as SurfaceMaterial<V>).Mode))
                {
                    return false;
                }
                IMeshParameters<V> meshParameters = Helper.MeshParameters<V>(material);
                if (geometry is IMeshable<ISurfaceMeshParameters<V>, V> &&
                    meshParameters is ISurfaceMeshParameters<V>)
                {
                    IEnumerable<string> channels = VertexDeclaration.Select(e => e.ChannelName);
                    ISurfaceMeshParameters<V> surfaceMeshParameters = meshParameters as ISurfaceMeshParameters<V>;
                    // Every channel named in the vertex declaration must appear among the required
                    // surface channels. The 2D declaration, for example, has only a position
                    // element, so the parameters must require a channel with that name. Extra
                    // required channels are allowed.
                    return channels.All(channel => surfaceMeshParameters.RequiredSurfaceChannels.Any(ch => ch.Name.Equals(channel)));
                }
            }
            return false;
        }
    }
}
