/*
 * Base geometry view that holds its owning node view, its typed geometry viewer, its vertex
 * declaration and its material. It listens for property changes on the material when the material
 * implements INotifyPropertyChanged. A material property change is offered to the geometry viewer,
 * and when the viewer returns true, the owning node view invalidates its geometry views.
 * SetMaterial moves the subscription from the old material to the new one, and Dispose drops it by
 * setting a null material.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using System.ComponentModel;
using LorsaRa.Common;

namespace LorsaRa.Modelling.Scene.Views
{
	/// <summary>
	/// Base type for the geometry views that are created for nodes in the scene. 
	/// </summary>
	public abstract class GeometryView<GT, V> : IGeometryView<V> where V : struct, IVector<V, double>
	{
		#region constructors
		protected GeometryView(IMaterial<V> material, ISceneNodeView<V> sceneNodeView, IGeometryViewer<GT, V> viewer, VertexDeclaration vertexDeclaration)
		{
			SceneNodeView	=	sceneNodeView;
			GeometryViewer	=	viewer;
			VertexDeclaration	=	vertexDeclaration;
			SetMaterial(material);
		}
		#endregion

		#region public properties
		public IGeometryViewer<GT, V> GeometryViewer
		{
			get;
			private set;
		}
		/// <summary>
		/// The explicit implementation exposes the typed viewer through the interface's
		/// IGeometryViewer&lt;V&gt; member.
		/// </summary>
		IGeometryViewer<V> IGeometryView<V>.GeometryViewer
		{
			get { return GeometryViewer; }
		}
		public IMaterial<V> Material
		{
			get;
			private set;
		}
		public bool IsTransparent
		{
			get;
			set;
		}
		public ISceneNodeView<V> SceneNodeView
		{
			get;
			private set;
		}
		public VertexDeclaration VertexDeclaration
		{
			get;
			private set;
		}
		#endregion

		#region IDisposable implementation
		public virtual void Dispose()
		{
			SetMaterial(null);
			GeometryViewer = null;
			SceneNodeView = null;
			VertexDeclaration = null;
		}
		#endregion

		#region public methods
		public void OnMaterialPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Relies on GeometryViewer and SceneNodeView still being set; Dispose unhooks this
			// handler before it clears them.
			if(GeometryViewer.OnMaterialPropertyChanged(e))
				SceneNodeView.InvalidateGeometryViews();
		}
		public void SetMaterial(IMaterial<V> value)
		{
			if(Material == value)
				return;
			
			INotifyPropertyChanged oldMaterial = Material as INotifyPropertyChanged;
			if(oldMaterial != null)
				oldMaterial.PropertyChanged -= OnMaterialPropertyChanged;
			Material = value;
			INotifyPropertyChanged newMaterial = Material as INotifyPropertyChanged;
			if(newMaterial != null)
				newMaterial.PropertyChanged += OnMaterialPropertyChanged;
		}
		#endregion
	}
}
