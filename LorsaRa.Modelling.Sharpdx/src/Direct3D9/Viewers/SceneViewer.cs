/*
 * Runs the Direct3D 9 draw for one scene viewer on each rendering call. It sets the default render
 * states, builds and caches the scene view mode's geometry viewers sorted by SortOrder, and for
 * each viewer that has a cached effect and meshes for this viewer, runs the viewer's passes and
 * draws every mesh. It keeps the view, projection and view-projection matrices in step. A change
 * of view mode, a change of view mode sets or a cache disposal clears the viewer array so the next
 * frame rebuilds it. Device events from the current SharpDXControl are forwarded to the geometry
 * viewers.
 */
namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
	using global::SharpDX;
	using global::SharpDX.Direct3D9;

	using System;
	using System.Buffers;
	using System.Collections.Generic;
	using System.Linq;

	using LorsaRa.Math;
	using LorsaRa.Math.LinearAlgebra;
	using LorsaRa.Common;
	using LorsaRa.Modelling.Scene.Materials;
	using LorsaRa.Modelling.Scene.Viewers;
	using LorsaRa.Modelling.Scene;
	using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

	using System.Windows.Controls;
	using System.Windows.Media.Media3D;
	using LorsaRa.Common.Collections;
	using SharpDX.Mathematics.Interop;
	using LorsaRa.Math.LinearAlgebra.Geometry;
	using System.Linq.Expressions;
	using LorsaRa.Modelling.WPF;

	public abstract class SceneViewer<V> : global::LorsaRa.Modelling.Scene.Viewers.SceneViewer<V> where V : struct, IVector<V, double>
	{
		public SceneViewer(ISceneViewMode<V> sceneViewMode) : base(sceneViewMode)
		{
			// Back faces are culled clockwise and alpha blending is off unless a caller changes
			// these defaults.
			DefaultSettings = new RenderingSettings()
			{
				Cull = Cull.Clockwise,
				AlphaBlendEnabled = false,
			};
		}

		#region Properties

		public RawMatrix SharpDXView
		{
			get => _sharpDXView;
			protected set
			{
				// Setting either matrix recomputes the cached product, so SharpDXViewProjection
				// always matches the latest view and projection.
				_sharpDXView = value;
				_sharpDXViewProjection = value;

				Sharpdx.Helper.Append(_sharpDXViewProjection, _sharpDXProjection, out _sharpDXViewProjection);
			}
		}
		public RawMatrix SharpDXProjection
		{
			get => _sharpDXProjection;
			protected set
			{
				_sharpDXProjection = value;
				_sharpDXViewProjection = _sharpDXView;

				Sharpdx.Helper.Append(_sharpDXViewProjection, _sharpDXProjection, out _sharpDXViewProjection);
			}
		}
		public RawMatrix SharpDXViewProjection => _sharpDXViewProjection;

		public SharpDXControl? SharpDXControl => RenderWindowHost as SharpDXControl;
		public RenderingSettings DefaultSettings { get; }
		#endregion

		#region Methods

		#region Public Methods

		public override void OnRendering(object sender, EventArgs e)
		{
			// Requires the render host to be a SharpDXControl whose device exists; both are
			// dereferenced without checks.
			var deviceContainer = (RenderWindowHost as SharpDXControl)!.DeviceContainer;
			var device = deviceContainer.Device!;

			device.SetRenderState(RenderState.CullMode, DefaultSettings.Cull);
			device.SetRenderState(RenderState.AlphaBlendEnable, DefaultSettings.AlphaBlendEnabled);

			// A null array means the viewer list has to be rebuilt; an empty array means the view
			// mode has no geometry viewers.
			if (_geometryViewers == null)
			{
				if (SceneViewMode.GeometryViewers == null)
				{
					_geometryViewers = new GeometryViewer<V>[0];
				}
				else
				{
					var sortedGeometryViewers = new AlwaysSortedList<GeometryViewer<V>>(ComparisonHelper.ToComparer<GeometryViewer<V>>((a, b) => a.SortOrder.CompareTo(b.SortOrder)), true);
					foreach (var viewer in SceneViewMode.GeometryViewers)
					{
						// Viewers that are not Direct3D 9 GeometryViewer<V> instances are left
						// out, so they are never drawn here.
						if (viewer is GeometryViewer<V> geometryViewer)
						{
							sortedGeometryViewers.Add(geometryViewer);
						}
					}

					_geometryViewers = new GeometryViewer<V>[sortedGeometryViewers.Count];
					sortedGeometryViewers.CopyTo(_geometryViewers, 0);
				}
			}

			foreach (var geometryViewer in _geometryViewers)
			{
				if (geometryViewer.EffectKey == null)
				{
					continue;
				}

				deviceContainer.EffectCache.TryGetValue(geometryViewer.EffectKey, out var effect);

				if (effect == null)
				{
					continue;
				}

				// Parameter blocks are refreshed before this viewer's meshes are looked up, so
				// they are up to date even when no meshes exist for this scene viewer.
				geometryViewer.UpdateParameterBlocks(effect);

				geometryViewer.RenderableItems.TryGetValue(this, out List<Mesh<V>>? meshes);

				if (meshes == null || meshes.Count == 0)
				{
					continue;
				}

				effect.Begin();

				var passCount = geometryViewer.PassCount;

				// The pass index goes to SetData while the effect always runs its pass 0, so the
				// passes differ only in the device state each viewer sets in SetData. For example,
				// the text fill viewer uses three passes with different stencil states.
				for (int j = 0; j < passCount; j++)
				{
					geometryViewer.SetData(device, effect, this, j);

					// OnRendering(true) runs once, on the first pass, and OnRendering(false) runs
					// once after all passes.
					if (j == 0)
					{
						geometryViewer.OnRendering(effect, this, true);
					}

					foreach (var vertexVolumeHelper in meshes)
					{
						// Each mesh's own parameter block supplies its world transform and color
						// before its buffers are drawn.
						effect.ApplyParameterBlock(vertexVolumeHelper.ParametersBlock);

						effect.BeginPass(0);

						var buffers = vertexVolumeHelper.VerticesStorage;

						buffers.SetBuffers(device);
						buffers.Draw(device);

						effect.EndPass();
					}
				}

				// UnsetData runs after the last pass so a viewer can restore the device states it
				// changed.
				geometryViewer.UnsetData(device, effect, this);
				geometryViewer.OnRendering(effect, this, false);

				effect.End();
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Hook called with nothing by default.
		/// </summary>
		protected virtual void SortEffects(List<Mesh<V>> meshes)
		{
		}
		#endregion

		#endregion

		#region EventHandlers

		protected override void OnViewModeSetsChanged(object sender, EventArgs e)
		{
			base.OnViewModeSetsChanged(sender, e);
			_geometryViewers = null;
		}

		protected override void DisposeViewersCache()
		{
			_geometryViewers = null;
		}

		protected override void OnSceneViewModeChanged(ISceneViewMode<V>? newValue, ISceneViewMode<V>? oldValue)
		{
			_geometryViewers = null;
			base.OnSceneViewModeChanged(newValue, oldValue);
		}

		protected override void OnRenderWindowHostChanged(IRenderWindowHost? oldValue, IRenderWindowHost? newValue)
		{
			base.OnRenderWindowHostChanged(oldValue, newValue);

			// Handlers are detached from the old control's device container before they are
			// attached to the new one, so only the current device's events reach this viewer.
			switch (oldValue)
			{
				case SharpDXControl sharpDXOldValue:
					{
						sharpDXOldValue.DeviceContainer.DeviceDestroyed -= OnDeviceDestroyed;
						sharpDXOldValue.DeviceContainer.DeviceLost -= OnDeviceLost;
						sharpDXOldValue.DeviceContainer.DeviceReset -= OnDeviceReset;
						break;
					}
			}

			switch (newValue)
			{
				case SharpDXControl sharpDXNewValue:
					{
						sharpDXNewValue.DeviceContainer.DeviceDestroyed += OnDeviceDestroyed;
						sharpDXNewValue.DeviceContainer.DeviceLost += OnDeviceLost;
						sharpDXNewValue.DeviceContainer.DeviceReset += OnDeviceReset;

						break;
					}
			}
		}

		protected virtual void OnDeviceDestroyed(object? sender, EventArgs e)
		{
			// A destroyed device calls ForceCompleteViewRecreation, while a lost or reset device
			// is only forwarded to the cached geometry viewers.
			ForceCompleteViewRecreation();
		}

		protected virtual void OnDeviceLost(object? sender, EventArgs e)
		{
			// When no viewer list has been built yet, there are no geometry viewers to notify.
			if (_geometryViewers is null)
			{
				return;
			}

			foreach (var geometryViewer in _geometryViewers)
			{
				geometryViewer.OnDeviceLost(this);
			}
		}

		protected virtual void OnDeviceReset(object? sender, EventArgs e)
		{
			if (_geometryViewers is null)
			{
				return;
			}

			foreach (var geometryViewer in _geometryViewers)
			{
				geometryViewer.OnDeviceReset(this);
			}
		}
		#endregion

		#region Private Fields
		private RawMatrix _sharpDXView;
		private RawMatrix _sharpDXProjection;
		private RawMatrix _sharpDXViewProjection;
		/// <summary>
		/// Null until the first rendering call, and null again after any event that clears the
		/// cache.
		/// </summary>
		private GeometryViewer<V>?[] _geometryViewers = default!;
		#endregion
	}
}
