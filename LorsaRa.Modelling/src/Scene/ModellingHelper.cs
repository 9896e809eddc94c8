/*
 * Keeps per-host modelling state that the tools of one scene editor share. It holds a working
 * plane that one factory may swap in for a while and later restore, and a string-keyed store of
 * boxed values that one step pushes and a later step pops. The plane swap records the displaced
 * plane and the owning factory, and only that same factory, compared by reference, may replace the
 * plane again or restore it. Each read removes its value, so a push is consumed by at most one
 * successful pop.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WorkingPlane;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene
{
    public class ModellingHelper<V>
        where V : struct, IVector<V, double>
    {
        #region fields

        private ISceneViewerHost<V> _sceneEditor;
        /// <summary>
        /// The host's plane from before the first replacement; it stays here until the owner
        /// restores it.
        /// </summary>
        private WorkingPlane<V> _workingPlaneCache;
        /// <summary>
        /// Non-null exactly while a temporary plane is in place, and always compared by reference
        /// rather than by equality.
        /// </summary>
        private SceneNodeFactory<V> _wokringPlaneOwnerFactory;
        /// <summary>
        /// Values are stored as object, so value types are boxed and must be read back as exactly
        /// the same type, e.g. an int pushed and popped as long throws InvalidCastException.
        /// </summary>
        private Dictionary<string, object> _temporaryValueCache;

        #endregion // fields

        public ModellingHelper(ISceneViewerHost<V> sceneViewerHost)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewerHost, nameof(sceneViewerHost));
            _sceneEditor = sceneViewerHost;
            _temporaryValueCache = new Dictionary<string, object>();
        }

        public ISceneViewerHost<V> SceneEditor
        {
            get { return _sceneEditor; }
        }

        public void SetTemporaryWorkingPlane(WorkingPlane<V> workingPlane, SceneNodeFactory<V> factory)
        {
            ValidationHelper.ValidateNonNullArgument(workingPlane, nameof(workingPlane));
            ValidationHelper.ValidateNonNullArgument(factory, nameof(factory));

            // An owner factory is only recorded during a replacement, so a replacement by another
            // factory without removal is refused; the owner may replace its plane again.
            if (_wokringPlaneOwnerFactory != null && !ReferenceEquals(_wokringPlaneOwnerFactory, factory))
            {
                throw new InvalidOperationException("Working plane is already replaced.");
            }
            else
            {
                // The original plane is saved once, so RemoveTemporaryWokringPlane can restore it.
                if (_wokringPlaneOwnerFactory == null)
                    _workingPlaneCache = SceneEditor.WorkingPlane;
                _wokringPlaneOwnerFactory = factory;
                SceneEditor.WorkingPlane = workingPlane;
            }
        }

        /// <summary>
        /// Restores the saved plane and clears ownership only for the owning factory; any other
        /// factory, or null, gets false and changes nothing. Example: A replaces O with P1, then
        /// with P2, and this call with A puts O back.
        /// </summary>
        public bool RemoveTemporaryWokringPlane(SceneNodeFactory<V> factory)
        {
            if (_wokringPlaneOwnerFactory != null && ReferenceEquals(_wokringPlaneOwnerFactory, factory))
            {
                SceneEditor.WorkingPlane = _workingPlaneCache;
                _workingPlaneCache = null;
                _wokringPlaneOwnerFactory = null;
                return true;
            }

            return false;
        }

        public bool IsTemporaryWorkingPlaneSet(SceneNodeFactory<V> factory)
        {
            return _wokringPlaneOwnerFactory != null && ReferenceEquals(_wokringPlaneOwnerFactory, factory);
        }

        public bool ContainsValue(string key)
        {
            return _temporaryValueCache.ContainsKey(key);
        }

        public void PushValue<T>(string key, T value)
        {
            // Assigning through the indexer overwrites an earlier value under the same key instead
            // of throwing.
            _temporaryValueCache[key] = value;
        }

        public T PopValue<T>(string key)
        {
            object value;
            if (!_temporaryValueCache.TryGetValue(key, out value))
            {
                // A missing key fails with a plain Exception; a stored value of another type fails
                // at the cast below, after the key has already been removed.
                throw new Exception(string.Format("Failed to pop value for key: {0}.", key));
            }
            _temporaryValueCache.Remove(key);
            return (T)value;
        }

        public bool TryPopValue<T>(string key, out T value)
        {
            object stored;
            if (_temporaryValueCache.TryGetValue(key, out stored))
            {
                _temporaryValueCache.Remove(key);
                value = (T)stored;
                return true;
            }
            else
            {
                // On a miss the out value is default(T), e.g. false for bool or null for a
                // reference type.
                value = default(T);
                return false;
            }
        }

        public T TryPopValue<T>(string key, T defaultValue)
        {
            object stored;
            if (_temporaryValueCache.TryGetValue(key, out stored))
            {
                _temporaryValueCache.Remove(key);
                return (T)stored;
            }
            else
            {
                // Unlike the out overload, the caller picks what a miss returns, and a miss leaves
                // the store unchanged.
                return defaultValue;
            }
        }

    }
}
