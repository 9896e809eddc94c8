/*
 * Creates the SharpDX view for a geometry scene node. The node is cast with as, so a node that is
 * not an IGeometryNode reaches GeometryNodeView as null.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public class GeometryNodeViewer<V> : LorsaRa.Modelling.Scene.Viewers.GeometryNodeViewer<IGeometry<V>, V>
       where V : struct, IVector<V, double>
    {

        protected override ISceneNodeView<V> DoCreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            return new Views.GeometryNodeView<V>(node as IGeometryNode<V>, this, sceneViewer);
        }
    }
}
