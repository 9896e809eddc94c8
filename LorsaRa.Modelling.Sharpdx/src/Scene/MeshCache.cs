using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Sharpdx.Scene
{
    /// <summary>
    /// Keeps a process-wide map from cache keys to vertex storages, so that equal keys reuse one
    /// stored mesh. Callers can block caching for particular entities through a forbidden list.
    /// Every read and write locks _cache, and that lock guards both collections. When a cached
    /// storage raises Disposed, all keys that point to it are removed. PointMeshCache builds keys
    /// from a device, position, size and shape, and passes a null entity, so the forbidden list
    /// never affects point meshes.
    /// </summary>
    public class MeshCache<KT, ET> where KT : IMeshCacheKey
    {

        /// <summary>
        /// Each closed generic type, for example each PointMeshCache&lt;V&gt;, gets its own static
        /// dictionary and forbidden list.
        /// </summary>
        static MeshCache()
        {
            _cache = new Dictionary<KT, VerticesStorage>();
            _forbidenGeometries = new List<ET>();
        }

        public static VerticesStorage GetCachedMesh(ET entity, KT key)
        {
            lock (_cache)
            {
                // A forbidden entity is reported as a miss even if a storage is stored under the
                // key; a null entity skips this check.
                if (entity != null && _forbidenGeometries.Contains(entity)) return null;
                VerticesStorage storage = null;
                _cache.TryGetValue(key, out storage);
                return storage;
            }
        }

        public static void CacheMesh(ET entity, KT key, VerticesStorage storage)
        {
            lock (_cache)
            {
                if (entity != null && _forbidenGeometries.Contains(entity)) return;
                // The handler is attached before the storage is stored, so a later Disposed event
                // removes it from the cache.
                storage.Disposed += OnVerticesStorageDisposed;
                // An existing entry for an equal key is overwritten, not rejected.
                _cache[key] = storage;
            }
        }

        public static void DisableCacheForGeometry(ET geometry)
        {
            lock (_cache)
            {
                _forbidenGeometries.AddNotContained(geometry);
            }
        }

        public static void EnableCacheForGeometry(ET geometry)
        {
            lock (_cache)
            {
                _forbidenGeometries.Remove(geometry);
            }
        }

        private static void OnVerticesStorageDisposed(object sender, EventArgs e)
        {
            var storage = sender as VerticesStorage;
            if (storage == null) return;
            storage.Disposed -= OnVerticesStorageDisposed;
            lock (_cache)
            {
                // A single storage can be stored under several keys, so all matching keys are
                // collected first and removed afterwards, because the dictionary cannot be changed
                // while it is being enumerated.
                var keysToRemove = _cache.KeysOf(i => ReferenceEquals(i, sender)).ToArray();
                foreach (var key in keysToRemove)
                    _cache.Remove(key);
            }
        }

        private static Dictionary<KT, VerticesStorage> _cache;
        private static IList<ET> _forbidenGeometries;
    }

    public partial class PointMeshCache<V> : MeshCache<PointMeshCache<V>.CacheKey, object> where V : struct, IVector<V, double>
    {
        public partial struct CacheKey : IEquatable<CacheKey>, IMeshCacheKey
        {
            /// <summary>
            /// The device is part of the key, so equal geometry on different devices is cached
            /// separately.
            /// </summary>
            public CacheKey(SharpDX.Direct3D9.Device device, SharpDX.Vector3 position, double size, Modelling.Scene.Materials.PointMaterial<V>.Shapes shape)
            {
                _position = position;
                _size = size;
                _shape = shape;
                _device = device;
            }

            public SharpDX.Direct3D9.Device Device 
            {
                get { return _device; } 
            }

            double _size;
            Modelling.Scene.Materials.PointMaterial<V>.Shapes _shape;
            SharpDX.Vector3 _position;
            SharpDX.Direct3D9.Device _device;

            public override bool Equals(object obj)
            {
                // Boxed values of another type give false; otherwise the IEquatable overload makes
                // the comparison.
                return obj is CacheKey && this.Equals((CacheKey)obj);
            }
        }

        public static VerticesStorage GetCachedMesh(SharpDX.Direct3D9.Device device, SharpDX.Vector3 position, double size, Modelling.Scene.Materials.PointMaterial<V>.Shapes shape)
        {
            var key = new CacheKey(device, position, size, shape);
            return GetCachedMesh(null, key);
        }

        public static void CacheMesh(SharpDX.Direct3D9.Device device, SharpDX.Vector3 position, double size, Modelling.Scene.Materials.PointMaterial<V>.Shapes shape, VerticesStorage verticesStorage)
        {
            var key = new CacheKey(device, position, size, shape);
            CacheMesh(null, key, verticesStorage);
        }
    }
}
