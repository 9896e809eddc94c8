/*
 * Base scene node view that follows one scene node and keeps a list of geometry views, at most one
 * per geometry viewer of the scene viewer's current view mode. It subscribes to the node's
 * PropertyChanged and routes changes through the virtual DoOnSceneNodePropertyChanged; global
 * transformation changes queue a parameters block update on each geometry view. Changes that need
 * rebuilding queue this view with the scene viewer. Which geometry views are created, updated or
 * disposed depends on whether the node is enabled and visible. Dispose unhooks the node, disposes
 * the geometry views and dequeues this view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using System.Diagnostics.CodeAnalysis;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Views
{
	/// <summary>
	/// Scene node view.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class SceneNodeViewBase<V> : ISceneNodeView<V> where V : struct, IVector<V, double>
	{
		private ISceneNode<V>			_sceneNode;
		private ISceneNodeViewer<V>		_sceneNodeViewer;
		private ISceneViewer<V>			_sceneViewer;
        private bool					_isSelected			=	false;
		private bool					_isHighlighted		=	false;
		/// <summary>
		/// Created in the constructor and set back to null only by Dispose; the methods that walk
		/// this list assume it is non-null.
		/// </summary>
		private List<IGeometryView<V>>	_geometryViews		=	null;
		#region constructors
		public SceneNodeViewBase(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");
			ValidationHelper.ValidateNonNullArgument(sceneNodeViewer, "sceneNodeViewer");
			ValidationHelper.ValidateNonNullArgument(sceneViewer, "sceneViewer");

			_sceneNode				=	sceneNode;
			_sceneNodeViewer		=	sceneNodeViewer;
			_sceneViewer			=	sceneViewer;
			_sceneNode.PropertyChanged	+=	OnSceneNodePropertyChanged;   
			// The view is queued for an update right away, so its geometry views are built later
			// through the scene viewer rather than in the constructor.
			NeedsRecreateGeometryViews();
			_geometryViews			=	new List<IGeometryView<V>>();
		}
		#endregion

		#region public properties
		public ISceneNode<V> SceneNode
		{
			get { return _sceneNode; }
		}
		public ISceneNodeViewer<V> SceneNodeViewer
		{
			get { return _sceneNodeViewer; }
		}
		public ISceneViewer<V> SceneViewer
		{
			get { return _sceneViewer; }
		}
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if(value == _isSelected)
					return;
				
				_isSelected = value;
				OnIsSelectedChanged();
			}
		}
		public bool IsHighlighted
		{
			get { return _isHighlighted; }
			set
			{
				if(value == _isHighlighted)
					return;
				
				_isHighlighted = value;
				OnIsHighlightedChanged();
			}
		}
		public virtual bool IsEnabled
		{
			get { return SceneNode.IsEnabledInStructure && Nodes.Helper.IsVisibleInStructure(SceneNode); }
		}
		public bool HasGeometryViews
		{
			get { return _geometryViews != null && _geometryViews.Count > 0; }
		}

		#endregion

		#region IDisposable implementation
		public virtual void Dispose()
		{
			// A null node marks a view that is already disposed, so a second Dispose returns at
			// once.
			if(_sceneNode == null)
				return;

			_sceneNode.PropertyChanged -= OnSceneNodePropertyChanged;
			DisposeGeometryViews();
			// Removes any pending update so the scene viewer does not call back into this disposed
			// view.
			_sceneViewer.DequeViewUpdate(this);

			_geometryViews = null;
			_sceneNodeViewer = null;
			_sceneViewer = null;
			_sceneNode = null;
		}
		#endregion

		#region public methods
		public virtual void UpdateViews()
		{
			// A disabled or hidden node loses all its geometry views; an enabled one gets missing
			// views created and existing ones updated.
			if(IsEnabled)
				DoUpdateViews();
			else
				DisposeGeometryViews();
		}
		public virtual void EnsureViews()
		{
			// Unlike UpdateViews, existing geometry views are not updated here; only missing ones
			// are created and those of incompatible viewers are disposed.
			if(IsEnabled)
				EnsureGeometryViews();
			else
				DisposeGeometryViews();
		}
		public void	InvalidateGeometryViews()
		{
			InvalidateGeometryViews(false);
		}

		public virtual ITransformation<V, double>	GetNodeTransformation()
		{
			return _sceneNode.GlobalTransformation;
		}

		public void	EnqueGeometryViewsParametersBlockUpdate()
		{
			// After Dispose the scene viewer is null, so the method returns without touching the
			// cleared list.
			if(SceneViewer == null)
				return;
			for(int i = 0; i < _geometryViews.Count; ++i)
				_geometryViews[i].GeometryViewer.EnqueParametersBlockUpdate(_geometryViews[i]);
			SceneViewer.ForceRedraw();
		}
		#endregion

		#region protected methods
		protected void	NeedsRecreateGeometryViews()
		{
			if(SceneViewer != null)
				SceneViewer.EnqueViewUpdate(this);
		}

		protected virtual void DoUpdateViews()
		{
			EnsureGeometryViews(true);
		}

		protected void InvalidateGeometryViews(bool disposeCurrentViews=false)
		{
			// Passing true drops the current geometry views now, instead of leaving them in place
			// until the queued update rebuilds them.
			if(disposeCurrentViews)
				DisposeGeometryViews();
			NeedsRecreateGeometryViews();
			if(SceneViewer != null)
				SceneViewer.ForceRedraw();
		}
		protected virtual bool DoOnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e, string singlePropertyName)
		{
			// Only GlobalTransformation is handled here; returning true tells overrides that the
			// property was consumed.
			if(singlePropertyName == "GlobalTransformation")
			{
				OnGlobalTransformationChanged();
				SceneViewer.ForceRedraw();
				return true;
			}
			return false;
		}
		protected virtual void OnIsSelectedChanged()
		{
			// intentionally left empty
		}
		protected virtual void OnIsHighlightedChanged()
		{
			// intentionally left empty
		}
		protected virtual void EnsureGeometryViews(bool updateExistingViews = false)
		{
			var geometryViewers	=	SceneViewer.SceneViewMode.GeometryViewers;
			if(geometryViewers == null)
				return;
			IGeometryView<V>	geometryView	=	null;
			// Each viewer of the current mode is checked against this view. An incompatible or
			// unsuitable viewer has its geometry view, if any, removed and disposed. A compatible
			// viewer either gets a new view or, when updateExistingViews is set, has its existing
			// view updated.
			for(int i = 0;i < geometryViewers.Length;++i)
			{
				geometryView	=	null;
				if(!LorsaRa.Common.Helper.IsCompatibleAndSuitable(geometryViewers[i], (ISceneNodeView<V>)this) == true)
				{
					// Searching backwards lets RemoveAt run without skipping entries; only the
					// first match found is removed.
					for(int j = _geometryViews.Count-1;j >= 0;--j)
						if(_geometryViews[j].GeometryViewer == geometryViewers[i])
						{
							geometryView	=	_geometryViews[j];
							_geometryViews.RemoveAt(j);
							geometryView.Dispose();
							break;
						}
				}
				else
				{
					for(int j = 0;j < _geometryViews.Count;++j)
						if(_geometryViews[j].GeometryViewer == geometryViewers[i])
						{
							geometryView	=	_geometryViews[j];
							break;
						}
					if(geometryView == null)
						try
						{
							// A failing Create is logged and skipped, so the remaining viewers are
							// still processed; a null result adds nothing.
							geometryView	=	geometryViewers[i].Create(this);
							if(geometryView != null)
								_geometryViews.Add(geometryView);
						}
						catch(Exception x)
						{
							ApplicationLog.Instance.AddException(x);
						}
					else if(updateExistingViews && geometryView.GeometryViewer.Update(geometryView) == false)
					{
						_geometryViews.Remove(geometryView);
						geometryView.Dispose();
					}
				}
			}
		}
		protected virtual void OnGlobalTransformationChanged()
		{
			EnqueGeometryViewsParametersBlockUpdate();
		}
		protected void DisposeGeometryViews()
		{
			for(int i = 0;i < _geometryViews.Count;++i)
				_geometryViews[i].Dispose();
			_geometryViews.Clear();
		}
#endregion

		#region private methods
		private void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The handler can still be reached after Dispose has cleared the scene viewer, and
			// such late notifications are ignored.
			if(_sceneViewer == null)
				return;
			DoOnSceneNodePropertyChanged(sender, e, e.SinglePropertyName());
		}
		#endregion
	}
}
