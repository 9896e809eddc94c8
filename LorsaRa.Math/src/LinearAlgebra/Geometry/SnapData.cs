using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents snap data collected from a geometry.
  /// </summary>
  public class SnapData<V> where V : struct, IVector<V, double>
  {
    /// <summary>
    /// Ctor.
    /// </summary>
    public SnapData()
    {
      // Both lists start empty and cannot be replaced from outside; geometries append to them.
      this.Corners = new List<V>();
      this.Edges = new List<PointTuple<V>>();
    }

    /// <summary>
    /// Corners.
    /// </summary>
    public List<V> Corners { get; private set; }
    /// <summary>
    /// Edges.
    /// </summary>
    public List<PointTuple<V>> Edges { get; private set; }
    /// <summary>
    /// Center point.
    /// </summary>
    public V Center { get; set; }
  }
}
