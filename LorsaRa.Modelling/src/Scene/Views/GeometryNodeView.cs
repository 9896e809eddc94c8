/*
 * Keeps a scene node view's geometry and material in step with its node, and turns their changes
 * into geometry view invalidation or node view recreation. The Geometry and Material setters skip
 * equal values and run the change handlers. The Init methods used by the constructors run the same
 * handlers with update false, so initial values hook their events without queuing work. The actual
 * material is derived lazily from Material and this view's state through Materials.Helper, and is
 * recomputed when selection or highlight changes. Mesh change events on IMeshable geometries are
 * hooked per geometry and unhooked when the geometry is replaced or the view is disposed.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Scene.Views
{
	/// <summary>
	/// Base type for scene node views with one global geometry view per viewer.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public abstract class GeometryNodeView<T, V> : SceneNodeViewBase<V>
		where T : IGeometryView<V> where V : struct, IVector<V, double>
	{
		/// <summary>
		/// When this holds an IMeshable, the view is subscribed to its MeshChanged event, and
		/// OnGeometryChanged moves that subscription whenever the field changes.
		/// </summary>
		private IGeometry<V>	_geometry	=	null;
		private IMaterial<V>	_material	=	null;
		/// <summary>
		/// Cached result of Materials.Helper.GetActualMaterial; null means not computed yet, so the
		/// ActualMaterial getter computes it on the next read.
		/// </summary>
		private IMaterial<V>	_actualMaterial	=	null;

		#region constructors
		protected GeometryNodeView(IGeometryNode<V> geometryNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer) : 
			base(geometryNode, sceneNodeViewer, sceneViewer)
		{
			// Initial values come from the node with update false, so construction does not
			// invalidate views; the base constructor has already queued this view for an update.
			InitGeometry(geometryNode.Geometry);
			InitMaterial(geometryNode.Material);
		}
		protected GeometryNodeView(ISceneNode<V> sceneNode, IGeometry<V> geometry, IMaterial<V> material, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer) : 
			base(sceneNode, sceneNodeViewer, sceneViewer)
		{
			InitGeometry(geometry);
			InitMaterial(material);
        }
		/// <summary>
		/// This overload sets no material, so Material stays null and the actual material is only
		/// derived when ActualMaterial is first read.
		/// </summary>
		protected GeometryNodeView(ISceneNode<V> sceneNode, IGeometry<V> geometry, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer) : 
			base(sceneNode, sceneNodeViewer, sceneViewer)
		{
			InitGeometry(geometry);
		}
		#endregion

		public IGeometry<V> Geometry
		{
			get { return _geometry; }
			protected set
			{
				if(value == _geometry)
					return;

				var oldValue = _geometry;
				_geometry = value;
				OnGeometryChanged(oldValue, value, update: true);
			}
		}
		public IMaterial<V> Material
		{
			get { return _material; }
			set
			{
				if(value == _material)
					return;

				var oldValue = _material;
				_material = value;
				OnMaterialChanged(oldValue, value, update: true);
			}
		}
		public IMaterial<V> ActualMaterial
		{
			get
			{
				if(_actualMaterial == null)
				{
					// The lazy fill passes update false, so with the base handler, reading the
					// property never invalidates the geometry views.
					_actualMaterial = Materials.Helper.GetActualMaterial(this, Material);
					OnActualMaterialChanged(null, _actualMaterial, update: false);
				}
				return _actualMaterial;
			}
			private set
			{
				SetActualMaterial(value, update: true);
			}
		}
		/// <summary>
		/// When true, a material change queues recreation of the whole node view through the scene
		/// viewer. An override returning false makes OnMaterialChanged only refresh the actual
		/// material instead.
		/// </summary>
		public virtual bool RecreateOnMaterialChange
		{
			get { return true; }
		}

		#region IDisposable implementation
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed"), 
		SuppressMessage("Microsoft.Usage", "CA1806:IgnoreResultsOfNewExpression"), 
		SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes"), 
		SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity"), 
		SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		public override void Dispose()
		{
			// The mesh subscription is removed before the field is cleared, because after that the
			// geometry can no longer be reached to unhook it.
			if(_geometry is IMeshable)
				(_geometry as IMeshable).MeshChanged -= OnGeometryMeshChanged;
			
			_geometry = null;
			_material = null;
			_actualMaterial = null;

			base.Dispose();
		}
		#endregion

		#region protected methods
		protected override void OnIsHighlightedChanged()
		{
			base.OnIsHighlightedChanged();
			// Highlight state feeds into the actual material, so it is recomputed here; if the
			// result differs, the geometry views are invalidated.
			UpdateActualMaterial(update: true);
		}
		protected override void OnIsSelectedChanged()
		{
			base.OnIsSelectedChanged();
			UpdateActualMaterial(update: true);
		}
		protected virtual void OnGeometryChanged(IGeometry<V> oldValue, IGeometry<V> newValue, bool update)
		{
			if(oldValue is IMeshable)
				(oldValue as IMeshable).MeshChanged -= OnGeometryMeshChanged;
			if(newValue is IMeshable)
				(newValue as IMeshable).MeshChanged += OnGeometryMeshChanged;
			// Only the Init methods pass false here, so the first assignment hooks events without
			// invalidating.
			if(update)
				InvalidateGeometryViews();
        }
		protected virtual void OnGeometryMeshChanged(object sender, EventArgs e)
		{
			InvalidateGeometryViews();
		}
		protected virtual void OnActualMaterialChanged(IMaterial<V> oldValue, IMaterial<V> newValue, bool update)
		{
			if(update)
				InvalidateGeometryViews();
		}
		protected override bool DoOnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e, string singlePropertyName)
		{
			if(base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName))
				return true;

			var materialNode	=	SceneNode as IGeometryNode<V>;
			// For a node that is not an IGeometryNode<V>, nothing is done and false is returned,
			// with no redraw. For a geometry node, Geometry and Material are reassigned from the
			// node so the setters' change handling runs, and any other property only forces a
			// redraw.
			if(!TypeHelper.IsNull(materialNode))
				if(singlePropertyName == nameof(Geometry))
				{
					Geometry = materialNode.Geometry;
					return true;
				}
				else if(singlePropertyName == nameof(Material))
				{
					Material = materialNode.Material;
					return true;
				}
				else
					SceneViewer.ForceRedraw();
			return false;
		}
		protected void SetActualMaterial(IMaterial<V> value, bool update)
		{
			// Interfaces cannot overload ==, so this is a reference check. It avoids invalidation
			// when GetActualMaterial returns the same instance again.
			if(value == _actualMaterial)
				return;

			var oldValue = _actualMaterial;
			_actualMaterial = value;
			OnActualMaterialChanged(oldValue, _actualMaterial, update);
        }
		protected void InitMaterial(IMaterial<V> material)
		{
			var oldValue = _material;
			_material = material;
			// Unlike the Material setter, this always runs the handler, even for an unchanged
			// value, and with update false. With RecreateOnMaterialChange set, it therefore
			// computes the actual material directly instead of queuing recreation.
			OnMaterialChanged(oldValue, _material, update: false);
		}
		protected void InitGeometry(IGeometry<V> geometry)
		{
			var oldValue = _geometry;
			_geometry = geometry;
			OnGeometryChanged(oldValue, _geometry, update: false);
		}
		#endregion

		#region private methods
		private void UpdateActualMaterial(bool update)
		{
			SetActualMaterial(Materials.Helper.GetActualMaterial(this, Material), update);
		}
		private void OnMaterialChanged(IMaterial<V> oldValue, IMaterial<V> newValue, bool update)
		{
			//
			// Recreate the views and don't need to update actual material.
			// Recreated views will update actual material with the newest value.
			//
			if(RecreateOnMaterialChange)
			{
				// update is false only during initialization, where no recreation is queued.
				if(update)
					SceneViewer.EnqueViewRecreation(SceneNode);
				else
					UpdateActualMaterial(update: false);
				return;
			}
			//
			// Update actual material against the new value and don't need to recreate
			// the views. Views will see the updates.
			//
			UpdateActualMaterial(update);
		}
		#endregion
	}
}
