/*
 * Base for Direct3D9 viewers that turn scene node views into GPU meshes and set device state
 * around drawing them. Create and Update share one path. GetGeometryAndMaterial picks the inputs,
 * and SetupMesh either reuses vertex storage from the device's mesh cache or builds it from
 * GetGeometryData through FillVerticesStorage. The effect is then taken from the control's effect
 * cache under EffectKey, or loaded on a miss, before the mesh's parameter block is written.
 * Created meshes are listed per scene viewer in RenderableItems. Device lost and reset queue them
 * for parameter-block refreshes, which UpdateParameterBlocks applies and clears.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;


public abstract class GeometryViewer<V> : IGeometryViewer<Mesh<V>, V> where V : struct, IVector<V,Double> {
	public abstract void UpdateParametersBlock(Mesh<V> mesh, Effect effect);
	protected abstract void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry geometry, out IMaterial<V> material, out IMeshParameters<V> meshParameters);
	/// <summary>
	/// The returned byte arrays are handed back to ArrayPool&lt;Byte&gt;.Shared by
	/// FillVerticesStorage, so they must be rented from that pool. Only the first
	/// usedVerticesLength and usedIndicesLength bytes are copied, and a null or empty index buffer
	/// selects non-indexed storage.
	/// </summary>
	protected abstract void GetGeometryData(IGeometry geometry, IMaterial<V> material, IMeshParameters<V> meshParameters, ISceneViewer<V> sceneViewer, out Byte[] vertices, out Int32 usedVerticesLength,
			out Byte[] indices, out Int32 usedIndicesLength, out Int32 singleIndexSize, out PrimitiveType primitiveType);

	/// <summary>
	/// Groups meshes that share a vertex buffer and orders them by offset within it. A null mesh or
	/// storage sorts after the other one, and x is checked first, so two nulls compare as 1.
	/// </summary>
	private class MeshComparerClass : IComparer<Mesh<V>> {
		public Int32 Compare(Mesh<V> x, Mesh<V> y) {
			var mx = x?.VerticesStorage;
			var my = y?.VerticesStorage;
			if(mx == null)
				return 1;
			if(my == null)
				return -1;
			var xvb = mx.VertexBuffer;
			var yvb = my.VertexBuffer;
			var res = xvb.GetHashCode().CompareTo(yvb.GetHashCode());
			if(res == 0)
				res = mx.VertexBufferOffset.CompareTo(my.VertexBufferOffset);
			return res;
		}

		public static MeshComparerClass Instance = new();
	}

	public GeometryViewer(VertexDeclaration vertexDeclaration, String effectPath, Int32 sortOrder, Boolean useWithTransparency, IComparer<Mesh<V>> meshComparer = null) {
		ValidationHelper.ValidateNonNullArgument(vertexDeclaration, "vertexDeclaration");
		SortOrder = sortOrder;
		EffectPath = effectPath;
		EnableDepthTest = true;
		UseWithTransparency = useWithTransparency;
		RenderableItems = new Dictionary<ISceneViewer<V>, List<Mesh<V>>>();
		VertexDeclaration = vertexDeclaration;
		MeshComparer = meshComparer ?? MeshComparerClass.Instance;
		PassCount = 1;
	}

	public GeometryViewer(String effectPath, Int32 sortOrder, Boolean useWithTransparecny, params IVertexElement[] elements) :
		this(new VertexDeclaration(elements), effectPath, sortOrder, useWithTransparecny) {
		PassCount = 1;
	}

	public Int32 SortOrder { get; }
	/// <summary>
	/// Meshes made by Create, grouped by the scene viewer they were built for; the device lost and
	/// reset handlers walk one viewer's list.
	/// </summary>
	public Dictionary<ISceneViewer<V>, List<Mesh<V>>> RenderableItems;

	/// <summary>
	/// Set once, on first use by EnsureEffectKey, as EffectPath plus the technique name. It is then
	/// reused for every control, so the technique picked for the first control fixes the key.
	/// </summary>
	public String EffectKey { get; private set; }
	public String EffectPath { get; private set; }
	public Boolean EnableDepthTest { get; set; }
	public Boolean UseWithTransparency { get; private set; }
	private Type _cacheViewerType;

	public static Predicate<ISceneNodeView<V>> MeshCachePredicate { get; set; }
	public Predicate<ISceneNodeView<V>> IsSuitable { get; set; }
	public IComparer<Mesh<V>> MeshComparer { get; }
	public event Action<Effect, SceneViewer<V>, Boolean> Rendering;
	public Int32 PassCount { get; protected set; }


	/// <summary>
	/// Overrides call this first; it sets the depth test to EnableDepthTest for the pass.
	/// </summary>
	public virtual void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, Int32 pass) {
		device.SetRenderState(RenderState.ZEnable, EnableDepthTest);
	}

	public void OnRendering(Effect effect, SceneViewer<V> sceneViewer, Boolean value) {
		Rendering?.Invoke(effect, sceneViewer, value);
	}

	public virtual void UnsetData(Device device, Effect effect, SceneViewer<V> sceneViewer) {
	}

	/// <summary>
	/// Only plain geometry node views can match; the geometry and material checks are left to the
	/// protected overload.
	/// </summary>
	public virtual Boolean IsCompatible(ISceneNodeView<V> sceneNodeView) {
		if(sceneNodeView is GeometryNodeView<Mesh<V>, V> geometryNodeView) {
			var geometry = geometryNodeView.Geometry;
			var material = geometryNodeView.ActualMaterial;
			return IsCompatible(geometry, material);
		}
		return false;
	}
	/// <summary>
	/// Returns null when no geometry is found or SetupMesh yields no mesh, as with a host that is
	/// not a SharpDXControl or geometry with zero vertices. Because SetupMesh returns before
	/// creating a mesh when there is no device container, a non-null mesh here means the control
	/// below is present.
	/// </summary>
	public virtual Mesh<V> Create(ISceneNodeView<V> view) {
		GetGeometryAndMaterial(view, out var geometry, out var material, out var meshParameters);
		if(geometry == null)
			return null;
		Mesh<V> mesh = null;
		SetupMesh(view, material, geometry, meshParameters, ref mesh);
		if(mesh != null) {
			var effectControl = view.SceneViewer.RenderWindowHost as SharpDXControl;
			var effect = SharpDXEffect(effectControl);
			if(effect == null) {
				effect = CreateSharpDXEffect(effectControl);
				// The loaded effect is stored so later meshes of this viewer on the same device
				// container find it.
				effectControl.DeviceContainer.EffectCache[EffectKey] = effect;
			}

			mesh.UpdateParametersBlock(effect);
			if(!RenderableItems.TryGetValue(view.SceneViewer, out var renderableItems)) {
				renderableItems = new List<Mesh<V>>();
				RenderableItems[view.SceneViewer] = renderableItems;
			}
			renderableItems.Add(mesh);
		}
		return mesh;
	}

	IGeometryView<V> IGeometryViewer<V>.Create(ISceneNodeView<V> view) {
		return Create(view);
	}

	/// <summary>
	/// Rebuilds the given mesh in place through SetupMesh, then refreshes its material and
	/// parameter block. Returns false when geometry is missing or when SetupMesh cleared the mesh
	/// because the geometry now has no vertices.
	/// </summary>
	public virtual Boolean Update(Mesh<V> mesh) {
		GetGeometryAndMaterial(mesh.SceneNodeView, out var geometry, out var material, out var meshParameters);
		if(geometry == null)
			return false;
		SetupMesh(mesh.SceneNodeView, material, geometry, meshParameters, ref mesh);
		if(mesh != null) {
			mesh.SetMaterial(material);
			var effectControl = mesh.SceneNodeView.SceneViewer.RenderWindowHost as SharpDXControl;
			var effect = SharpDXEffect(effectControl);
			if(effect == null) {
				effect = CreateSharpDXEffect(effectControl);
				effectControl.DeviceContainer.EffectCache[EffectKey] = effect;
			}
			mesh.UpdateParametersBlock(effect);
			return true;
		}
		return false;
	}

	public Boolean Update(IGeometryView<V> viewGeometry) {
		return Update(viewGeometry as Mesh<V>);
	}
	public virtual Boolean OnMaterialPropertyChanged(PropertyChangedEventArgs e) {
		return false;
	}

	/// <summary>
	/// A set, so a mesh queued several times, for example by both device lost and reset, is updated
	/// only once.
	/// </summary>
	private HashSet<Mesh<V>> _parametersBlockUpdateQueue = new();
	public void EnqueParametersBlockUpdate(IGeometryView<V> geometryView) {
		_parametersBlockUpdateQueue.Add(geometryView as Mesh<V>);
	}

	/// <summary>
	/// Applies every queued update against the one effect passed in, then empties the queue.
	/// </summary>
	public void UpdateParameterBlocks(Effect effect) {
		foreach(var item in _parametersBlockUpdateQueue)
			item.UpdateParametersBlock(effect);
		_parametersBlockUpdateQueue.Clear();
	}

	public void DequeParametersBlockUpdate(Mesh<V> effect) {
		_parametersBlockUpdateQueue.Remove(effect);
	}

	/// <summary>
	/// Queues every mesh known for this scene viewer for a parameter-block rewrite; OnDeviceReset
	/// queues the same meshes.
	/// </summary>
	public void OnDeviceLost(SceneViewer<V> sceneViewer) {
		if(RenderableItems.TryGetValue(sceneViewer, out var renderableItems)) {
			foreach(var renderableItem in renderableItems) {
				EnqueParametersBlockUpdate(renderableItem);
			}
		}
	}

	public void OnDeviceReset(SceneViewer<V> sceneViewer) {
		if(RenderableItems.TryGetValue(sceneViewer, out var renderableItems)) {
			foreach(var renderableItem in renderableItems) {
				EnqueParametersBlockUpdate(renderableItem);
			}
		}
	}


	/// <summary>
	/// Returns null when the control's cache holds no effect under the key yet; Create and Update
	/// then load one and store it.
	/// </summary>
	public Effect SharpDXEffect(SharpDXControl control) {
		EnsureEffectKey(control);
		control.DeviceContainer.EffectCache.TryGetValue(EffectKey, out var effect);
		return effect;
	}

	/// <summary>
	/// Meshes over Vector3 or Vector2 combine the node transformation with the scene viewer's
	/// rendering offset; any other view gets the identity matrix.
	/// </summary>
	public virtual RawMatrix GetTransformation(IGeometryView<V> geometryView) {
		if(geometryView is Mesh<Vector3> vector3SharpDxMesh)
			return Sharpdx.Helper.GetTransformation(vector3SharpDxMesh.SceneNodeView.GetNodeTransformation(), vector3SharpDxMesh.SceneNodeView.SceneViewer.RenderingOffset);
		else if(geometryView is Mesh<Vector2> vector2SharpDxMesh)
			return Sharpdx.Helper.GetTransformation(vector2SharpDxMesh.SceneNodeView.GetNodeTransformation(), vector2SharpDxMesh.SceneNodeView.SceneViewer.RenderingOffset);
		return Sharpdx.Helper.RawMatrixIdentity;
	}

	protected VertexDeclaration VertexDeclaration { get; }

	/// <summary>
	/// The concrete viewer type, read once and cached, goes into cache keys so different viewer
	/// classes keep separate vertex storage for the same geometry.
	/// </summary>
	protected Type CacheViewerType {
		get {
			if(_cacheViewerType == null)
				_cacheViewerType = GetType();
			return _cacheViewerType;
		}
	}

	protected virtual Boolean IsCompatible(IGeometry<V> geometry, IMaterial<V> material) {
		return geometry != null && material != null;
	}

	/// <summary>
	/// Leaves mesh untouched when the host has no device container. On a cache hit, the stored
	/// vertex storage is attached without calling GetGeometryData. On a miss, the geometry is
	/// built: with vertices, the mesh's old storage leaves the cache, new storage is filled and
	/// cached under a non-null key; with no vertices, mesh becomes null.
	/// </summary>
	protected void SetupMesh(ISceneNodeView<V> view, IMaterial<V> material, IGeometry geometry, IMeshParameters<V> meshParameters, ref Mesh<V> mesh) {
		var effectControl = view.SceneViewer.RenderWindowHost as SharpDXControl;
		var deviceContainer = effectControl?.DeviceContainer;
		if(deviceContainer == null)
			return;
		var cacheKey = CreateCacheKey(view, geometry, meshParameters);
		var newVerticesStorage = deviceContainer.MeshCache.GetCachedMesh(cacheKey);
		if(newVerticesStorage == null) {//No cache
			GetGeometryData(geometry, material, meshParameters, view.SceneViewer, out var vertices, out var usedVerticesLength, out var indices, out var usedIndicesLength, out var singleIndexSize,
				out var primitiveType);
			if(usedVerticesLength > 0) {
				// The old entry is removed while mesh still refers to its previous storage, before
				// FillVerticesStorage replaces it.
				if(cacheKey != null)
					deviceContainer.MeshCache.RemoveValue(mesh?.VerticesStorage);
				CreateMesh(view, geometry, material, ref mesh);
				FillVerticesStorage(deviceContainer.BufferManager, vertices, usedVerticesLength, indices, usedIndicesLength, singleIndexSize, primitiveType, mesh);
				if(cacheKey != null && mesh.VerticesStorage != null)
					deviceContainer.MeshCache.Add(cacheKey, mesh.VerticesStorage);
			} else {
				mesh = null;
			}
		} else {
			CreateMesh(view, geometry, material, ref mesh);
			if(mesh != null)
				mesh.VerticesStorage = newVerticesStorage;
		}
	}

	/// <summary>
	/// Property-backed views key on the geometry reference and use EmptyMeshParametersValueHash
	/// when parameters are missing. Other views go through CreateMeshKey, which then receives a
	/// null hash.
	/// </summary>
	protected virtual ICacheKey CreateCacheKey(ISceneNodeView<V> view, IGeometry geometry, IMeshParameters<V> meshParameters) {
		if(view is GeometryPropertyNodeView<V>) {
			return new GeometryReferenceCacheKey(geometry, meshParameters?.ValueHash ?? MeshCache<VerticesStorage>.EmptyMeshParametersValueHash, CacheViewerType);
		}
		return MeshCache<VerticesStorage>.CreateMeshKey(geometry, meshParameters?.ValueHash, CacheViewerType);
	}

	/// <summary>
	/// Keeps an existing mesh so Update works on the same object; only a null one is replaced by a
	/// new mesh.
	/// </summary>
	protected virtual void CreateMesh(ISceneNodeView<V> view, IGeometry geometry, IMaterial<V> material, ref Mesh<V> mesh) {
		mesh ??= new Mesh<V>(material, view, this, VertexDeclaration);
	}

	protected virtual String GetTechniqueName(SharpDXControl sharpDXControl) {
		return null;
	}

	private void EnsureEffectKey(SharpDXControl control) {
		if(EffectKey == null) {
			var techniqueName = GetTechniqueName(control);
			if(techniqueName != null)
				EffectKey = EffectPath + techniqueName;
			else
				EffectKey = EffectPath;
		}
	}

	/// <summary>
	/// Loads the effect file and, when a technique name is given, swaps the file's current
	/// technique handle for one naming that technique.
	/// </summary>
	private Effect CreateSharpDXEffect(SharpDXControl sharpDXControl) {
		var result = Helper.LoadEffectFromFile(sharpDXControl.Device, EffectPath);
		var techniqueName = GetTechniqueName(sharpDXControl);
		if(techniqueName != null) {
			if(result.Technique != null && !result.Technique.IsDisposed)
				result.Technique.Dispose();
			result.Technique = new EffectHandle(techniqueName);
		}

		return result;
	}

	/// <summary>
	/// Vertex count is bytes over stride, so 360 bytes at stride 24 give 15 vertices, which a
	/// TriangleList turns into 5 triangles. With indices, the primitive count comes from the index
	/// count instead: 72 bytes of 2-byte indices give 36 indices and 12 triangles. The vertex array
	/// always goes back to the shared pool, and the index array only when it was written.
	/// </summary>
	private static void FillVerticesStorage(BufferManager bufferManager, Byte[] vertices, Int32 usedVerticesLength, Byte[] indices, Int32 usedIndicesLength, Int32 singleIndexSize,
		PrimitiveType primitiveType, Mesh<V> sharpDxMesh) {
		var vertexCount = usedVerticesLength / sharpDxMesh.VertexDeclaration.Stride;
		VerticesStorage verticesStorage;
		if(indices == null || usedIndicesLength == 0) {
			var primitiveCount = GetPrimitiveCount(primitiveType, vertexCount);
			verticesStorage = bufferManager.CreateVerticesStorage(vertexCount, primitiveCount, primitiveType, sharpDxMesh.VertexDeclaration);
		} else {
			var indexCount = usedIndicesLength / singleIndexSize;
			var primitiveCount = GetPrimitiveCount(primitiveType, indexCount);
			verticesStorage = bufferManager.CreateVerticesStorage(vertexCount, indexCount, primitiveCount, primitiveType, sharpDxMesh.VertexDeclaration, singleIndexSize);
		}

		sharpDxMesh.VerticesStorage = verticesStorage;
		// The buffer is unlocked inside the using block, before its data stream is disposed.
		using(var ds = verticesStorage.LockVertexBuffer()) {
			ds.Write(vertices, 0, usedVerticesLength);
			verticesStorage.UnLockVertexBuffer();
		}

		ArrayPool<Byte>.Shared.Return(vertices);
		if(indices != null && usedIndicesLength > 0) {
			using(var ds = verticesStorage.LockIndexBuffer()) {
				ds.Write(indices, 0, usedIndicesLength);
				verticesStorage.UnLockIndexBuffer();
			}

			ArrayPool<Byte>.Shared.Return(indices);
		}
	}

	/// <summary>
	/// Lists split vertices evenly, so 7 list vertices make 3 lines or 2 triangles with the rest
	/// dropped. Strips share vertices between neighbours, so 5 strip vertices make 4 lines or 3
	/// triangles. TriangleFan and any unlisted type give zero.
	/// </summary>
	private static Int32 GetPrimitiveCount(PrimitiveType primitiveType, Int32 verticesCount) {
		switch(primitiveType) {
			case PrimitiveType.PointList: {
				return verticesCount;
			}
			case PrimitiveType.LineList: {
				return verticesCount / 2;
			}
			case PrimitiveType.LineStrip: {
				return verticesCount - 1;
			}
			case PrimitiveType.TriangleList: {
				return verticesCount / 3;
			}
			case PrimitiveType.TriangleStrip: {
				return verticesCount - 2;
			}
			case PrimitiveType.TriangleFan:
			default:
				return 0;
		}
	}
}
