/*
 * Creates the 2D WPF view for each geometry scene node; a node that is not an IGeometryNode
 * reaches the view constructor as null.
 */
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class GeometryNodeViewer : Modelling.Scene.Viewers.GeometryNodeViewer<Vector2>
	{
        public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
        {
            return new GeometryNodeView(node as IGeometryNode<Vector2>, this, sceneViewer);
        }
	}
}
