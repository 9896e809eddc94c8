/*
 * Fixes Mesh<V> as the render representation of a generic geometry node view and passes both
 * constructors straight to the base. One constructor takes a geometry node. The other takes any
 * scene node together with an explicit geometry and material, which is how TextNodeBoxViewer draws
 * a box that is not part of the node itself.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using WPFColor = System.Windows.Media.Color;

namespace LorsaRa.Modelling.Sharpdx.Scene.Views
{
    public class GeometryNodeView<V> : GeometryNodeView<Mesh<V>, V>
        where V : struct, IVector<V, double>
    {
        public GeometryNodeView(IGeometryNode<V> geometryNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
          : base(geometryNode, sceneNodeViewer, sceneViewer)
        {
        }

        public GeometryNodeView(ISceneNode<V> sceneNode, IGeometry<V> geometry, IMaterial<V> material, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
          : base(sceneNode, geometry, material, sceneNodeViewer, sceneViewer)
        {
        }
    }
}
