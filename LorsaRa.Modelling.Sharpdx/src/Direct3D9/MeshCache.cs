using System;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9;

/// <summary>
/// Removes a cache entry automatically when its vertex storage is disposed.
/// </summary>
public class MeshCache : MeshCache<VerticesStorage>
{
    protected override void DoAdd(ICacheKey key, VerticesStorage mesh)
    {
        mesh.Disposed += OnVerticesStorageDisposed;
        base.DoAdd(key, mesh);
    }

    protected override bool DoRemoveKey(ICacheKey key)
    {
        // Unhooks the handler before removal so that disposing the storage later does not try to
        // remove it again.
        Cache.TryGetValue(key, out VerticesStorage storage);
        if (storage != null)
        {
            storage.Disposed -= OnVerticesStorageDisposed;
            MeshToKeys.Remove(storage);
        }
        return Cache.Remove(key);
    }

    protected override void DoClear()
    {
        // We need to remove the event handler, otherwise it would be removed when disposing the VertexStorage
        // but the Cache of Storages is already empty because we call base.DoClear();
        foreach (VerticesStorage storage in Cache.Values)
        {
            storage.Disposed -= OnVerticesStorageDisposed;
        }
        base.DoClear();
    }

    private void OnVerticesStorageDisposed(object sender, EventArgs e)
    {
        if (sender is not VerticesStorage storage)
        {
            return;
        }
        // Storage not found under any key was already removed, so nothing happens.
        RemoveValue(storage);
    }
}
