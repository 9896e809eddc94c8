using System;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Scene.Viewers
{
	/// <summary>
	/// Scene node viewer that is responsible for creating node views for a specific scene node.
	/// </summary>
	public abstract class SceneNodeViewer<V> : ISceneNodeViewer<V> where V : struct, IVector<V, double>
	{
		#region public methods
		public abstract ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer);
		#endregion

		#region constructor
		protected SceneNodeViewer()
		{
		}
		#endregion

		#region ISuitable<ISceneNode<V>> implementation
		/// <summary>
		/// Optional extra filter that sits next to IsCompatible.
		/// </summary>
		public Predicate<ISceneNode<V>> IsSuitable
		{
			get; set;
		}
		#endregion

		/// <summary>
		/// Rejects null nodes and nodes that are disabled or hidden anywhere in their structure.
		/// </summary>
		public virtual bool IsCompatible(ISceneNode<V> sceneNode)
		{
			return sceneNode != null && sceneNode.IsEnabledInStructure && Nodes.Helper.IsVisibleInStructure(sceneNode);
		}
	}
}
