/*
 * Base node viewer for geometry nodes that accepts any node implementing IGeometryNode<V>. The
 * type argument G takes no part in the check.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Viewers
{
  public abstract class GeometryNodeViewer<G, V> :
    SceneNodeViewer<V> where G : IGeometry<V> where V : struct, IVector<V, double>
  {
    public override bool IsCompatible(ISceneNode<V> sceneNode)
    {
      return sceneNode is IGeometryNode<V>;
    }
  }
}
