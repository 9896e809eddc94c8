/*
 * Fixes the generic geometry node to Vector2 for plane scenes. Its constructors pass the geometry
 * and an optional material to the generic base, and the nested Activator rebuilds a node from the
 * stored Geometry and Material properties.
 */
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// Node with geometry
  /// </summary>
  public class GeometryNode<T> : GeometryNode<T, Vector2>
    where T : class, IGeometry<Vector2>
  {
    public new class Activator : SceneNode<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // The stored geometry is cast to T, so a stored geometry of another type makes the cast
        // throw; a missing material becomes null.
        return new GeometryNode<T>((T)data.GetPropertyValue("Geometry"), data.GetPropertyValue<IMaterial<Vector2>>("Material", null));
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="geometry">Geometry</param>
    public GeometryNode(T geometry) : base(geometry)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="geometry">Geometry</param>
    /// <param name="material">Material</param>
    public GeometryNode(T geometry, IMaterial<Vector2> material) : base(geometry, material)
    {
    }

    private GeometryNode()
    {
    }
  }
}
