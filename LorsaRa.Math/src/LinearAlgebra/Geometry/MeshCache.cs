using System;
using System.Collections.Generic;
using System.Threading;
using LorsaRa.Common;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A cache for mesh objects.
    /// This cache is thread safe.
    /// </summary>
    public class MeshCache<MT> : MeshCacheBase where MT : class
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public MeshCache()
        {
            this.Cache = new Dictionary<ICacheKey, MT>();
            this.MeshToKeys = new Dictionary<MT, ICacheKey>();
            _lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Creates a cache key from mesh generation parameters;
        /// </summary>
        public static ICacheKey CreateMeshKey(IGeometry geometry, MeshParametersValueHash meshParametersHash, System.Type meshType)
        {
            if (!CanBeCached(geometry))
                return null;

            // Meshable geometries that are not already meshes are keyed by value hash, so equal
            // shapes share one cached mesh; meshes are keyed by reference.
            if (geometry is IMeshable && !(geometry is IMesh<Vector2>) && !(geometry is IMesh<Vector3>))
                return new GeometryValueHashCacheKey(geometry, meshParametersHash ?? EmptyMeshParametersValueHash, meshType);

            return new GeometryReferenceCacheKey(geometry, meshParametersHash ?? EmptyMeshParametersValueHash, meshType);
        }
        #endregion // Constructors
        #region Properties

        /// <summary>
        /// Gets whether is cache empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Both dictionaries are filled and emptied together, so either count alone would
                // do.
                return Cache.Count == 0 && MeshToKeys.Count == 0;
            }
        }
        #endregion // Properties
        #region Public methods

        /// <summary>
        /// Gets cached mesh for a key.
        /// </summary>
        /// <returns>Cached mesh or null.</returns>
        public MT GetCachedMesh(ICacheKey key)
        {
            if(key == null)
                return null;
            _lock.EnterReadLock();
            Cache.TryGetValue(key, out var result);
            _lock.ExitReadLock();
            return result;
        }

        /// <summary>
        /// Adds mesh to the cache.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool Add(ICacheKey key, MT mesh)
        {
            if (key == null)
                return false;

            _lock.EnterWriteLock();
            try
            {
                DoAdd(key, mesh);
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Removes mesh of any geometry with specified key from cache.
        /// </summary>
        /// <param name="key">Mesh geneartion parameters key.</param>
        /// <returns>True on success.</returns>
        public bool RemoveKey(ICacheKey key)
        {
            if(key == null)
                return false;
            
            _lock.EnterWriteLock();
            bool result = DoRemoveKey(key);
            _lock.ExitWriteLock();

            return result;
        }

        /// <summary>
        /// Removes all keys that create specified mesh.
        /// </summary>
        /// <param name="mesh">Mesh for which to remove keys.</param>
        /// <returns>True on success.</returns>
        public bool RemoveValue(MT mesh)
        {
            if (mesh == null)
                return false;

            bool result = false;

            _lock.EnterWriteLock();
            MeshToKeys.TryGetValue(mesh, out var key);
            if (key != null)
                result = DoRemoveKey(key);
            _lock.ExitWriteLock();

            return result;
        }

        /// <summary>
        /// Clear all stored keys from the cache.
        /// </summary>
        public void Clear()
        {
            _lock.EnterWriteLock();
            DoClear();
            _lock.ExitWriteLock();
        }
        #endregion // Public methods
        #region Fields
        #region ReadOnly properties
        protected Dictionary<ICacheKey, MT> Cache { get; }
        #endregion // ReadOnly properties
        #region Protected properties
        /// <summary>
        /// The reverse map lets RemoveValue find a mesh's key without scanning the cache; it holds
        /// one key per mesh, so adding the same mesh under a second key replaces the first.
        /// </summary>
        protected Dictionary<MT, ICacheKey> MeshToKeys { get; }//need to "invert" cache for effectiveness when a geometry is removed
        #endregion // Protected properties

        public static MeshCache<MT> Instance = new MeshCache<MT>();

        public static MeshParametersValueHash EmptyMeshParametersValueHash = new MeshParametersValueHash(null);

        ReaderWriterLockSlim _lock;
        #endregion //Fields
        #region Protected methods

        protected virtual void DoClear()
        {
            Cache.Clear();
            MeshToKeys.Clear();
        }

        protected virtual void DoAdd(ICacheKey key, MT mesh)
        {
            Cache[key] = mesh;
            MeshToKeys[mesh] = key;
        }

        protected virtual bool DoRemoveKey(ICacheKey key)
        {
            // The reverse entry is dropped first, while the mesh can still be looked up by key.
            Cache.TryGetValue(key, out var mesh);
            if (mesh != null)
                MeshToKeys.Remove(mesh);
            return Cache.Remove(key);
        }
        #endregion // Protected methods
    }

    /// <summary>
    /// Base implmentation for mesh cache.
    /// This allows forbiding cache for some geometries.
    /// </summary>
    public class MeshCacheBase
    {
        static MeshCacheBase()
        {
            // Forbidden geometries are compared by reference, not by value equality.
            _forbidenGeometries = new HashSet<IGeometry>(
                ComparisonHelper.ToEqualityComparer(
                    (IGeometry a, IGeometry b) => a == b,
                    (IGeometry a) => a.GetHashCode()));
        }

        /// <summary>
        /// Disables cache for some geometry.
        /// </summary>
        public static void DisableCacheForGeometry(IGeometry geometry)
        {
            // This static set is shared by all caches and is not guarded by any cache lock.
            _forbidenGeometries.Add(geometry);
        }

        /// <summary>
        /// Eanbled cache for geometry.
        /// </summary>
        public static void EnableCacheForGeometry(IGeometry geometry)
        {
            _forbidenGeometries.Remove(geometry);
        }

        /// <summary>
        /// Gets whether the geometry can use cache.
        /// </summary>
        protected static bool CanBeCached(IGeometry geometry)
        {
            return !_forbidenGeometries.Contains(geometry);
        }

        protected HashSet<IGeometry> ForbidenGeometries
        {
            get
            {
                return _forbidenGeometries;
            }
        }

        private static HashSet<IGeometry> _forbidenGeometries;       
    }
}
