/*
 * Specializes the generic geometry node view for 2D WPF rendering, with Mesh as the view type and
 * Vector2 coordinates. One constructor builds it from a geometry node; the other takes a scene
 * node with explicit geometry and material, and both forward to the base.
 */
using LorsaRa.Modelling.WPF.Views.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.WPF.Scene.Views.D2
{
	public class GeometryNodeView : Modelling.Scene.Views.GeometryNodeView<Mesh, Vector2>
    {
        public GeometryNodeView(IGeometryNode<Vector2> geometryNode, ISceneNodeViewer<Vector2> sceneNodeViewer, ISceneViewer<Vector2> sceneViewer)
			: base(geometryNode, sceneNodeViewer, sceneViewer)
		{ }

        public GeometryNodeView(ISceneNode<Vector2> sceneNode, IGeometry<Vector2> geometry, IMaterial<Vector2> material, ISceneNodeViewer<Vector2> sceneNodeViewer, ISceneViewer<Vector2> sceneViewer)
			: base(sceneNode, geometry, material, sceneNodeViewer, sceneViewer)
		{ }
    }
}
