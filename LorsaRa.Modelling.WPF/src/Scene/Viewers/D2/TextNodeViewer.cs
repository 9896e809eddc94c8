/*
 * Accepts TextNode scene nodes that also pass the base check, and gives each one a plain
 * SceneNodeViewBase bound to this viewer and the scene viewer.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class TextNodeViewer : SceneNodeViewer<Vector2>
	{
		public override bool IsCompatible(ISceneNode<Vector2> sceneNode)
		{
			return base.IsCompatible(sceneNode) && sceneNode is TextNode<Vector2>;
		}

		public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
		{
			return new SceneNodeViewBase<Vector2>(node, this, sceneViewer);
		}
	}
}
