/*
 * Caches vertex storage per device and geometry. The static methods build a CacheKey from the
 * device, the geometry and mesh-parameter value hashes and the vertex declaration. They then pass
 * that key, with the geometry, to the base MeshCache.
 */
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Viewers;
using SharpDX.Direct3D9;
using System;
using LorsaRa.Math.LinearAlgebra;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene
{
    public class GeometryMeshCache<V> : MeshCache<GeometryMeshCache<V>.CacheKey, IGeometry<V>>
       where V : struct, IVector<V, double>
    {

        public GeometryMeshCache() { }

        #region public static methods
        public static VerticesStorage GetCachedMesh(
            Device device,
            IGeometry<V> geometry,
            IMeshParameters<V> meshParameters,
            VertexDeclaration vertexDeclaration)
        {
            CacheKey key = new CacheKey(device, geometry, meshParameters, vertexDeclaration);

            return GetCachedMesh(geometry, key);
        }

        public static void CacheMesh(Device device,
            IGeometry<V> geometry,
            IMeshParameters<V> meshParameters,
            VertexDeclaration vertexDeclaration,
            VerticesStorage verticesStorage)
        {
            CacheKey key = new CacheKey(device, geometry, meshParameters, vertexDeclaration);

            CacheMesh(geometry, key, verticesStorage);
        }

        #endregion

        #region Helper classes
        /// <summary>
        /// Keys compare by value hashes rather than object identity. Two distinct geometry objects
        /// with equal value hashes and equal parameters therefore share one cached storage.
        /// </summary>
        public struct CacheKey : IEquatable<CacheKey>, IMeshCacheKey
        {
            public CacheKey(Device device,
                IGeometry<V> geometry,
                IMeshParameters<V> meshParameters,
                VertexDeclaration vertexDeclaration)
            {
                // Only the hashes are kept; geometry and meshParameters are read once here and
                // must not be null.
                _device = device;
                _vertexDeclaration = vertexDeclaration;
                _geometryHashCode = geometry.ValueHash;
                _meshParametersHashCode = meshParameters.ValueHash;
            }

            private Device _device;
            public Device Device { get { return _device; } }
            private VertexDeclaration _vertexDeclaration;

            private GeometryValueHash _geometryHashCode;
            private MeshParametersValueHash _meshParametersHashCode;

            #region IEquatable<CacheKey> Members

            public bool Equals(CacheKey other)
            {
                // All four parts must match. The declaration is checked by reference first and
                // then by Equals, and the device by ==.
                return _geometryHashCode.Equals(other._geometryHashCode) &&
                   _meshParametersHashCode.Equals(other._meshParametersHashCode) &&
                   (ReferenceEquals(_vertexDeclaration, other._vertexDeclaration) || _vertexDeclaration.Equals(other._vertexDeclaration)) &&
                   (_device == other._device);
            }

            #endregion

            #region object members
            public override bool Equals(object obj)
            {

                // Anything that is not a CacheKey, including null, is unequal.
                return (obj is CacheKey) ? Equals((CacheKey)obj) : false;
            }
            #endregion
        }
        #endregion
    }
}
