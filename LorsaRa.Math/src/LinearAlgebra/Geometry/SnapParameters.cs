#region using

using LorsaRa.Math.LinearAlgebra.Geometry.D3;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Parameters for tolerance test.
  /// </summary>
  public class SnapParameters<V> : ISnapParameters<V> where V : struct, IVector<V, double>
  {
    /// <summary>
    /// <see cref="ISnapParameters{V}.Tolerance"/>
    /// </summary>
    public double Tolerance { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.HitTestTolerance"/>
    /// </summary>
    public double HitTestTolerance { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.CursorPosition"/>
    /// </summary>
    public Vector2 CursorPosition { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.RayStart"/>
    /// </summary>
    public V RayStart { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.RayDirection"/>
    /// </summary>
    public V RayDirection { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.Frustum"/>
    /// </summary>
    public Frustum Frustum { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.ToWorldTransformation"/>
    /// </summary>
    public ITransformation<V, double> ToWorldTransformation { get; set; }

    /// <summary>
    /// <see cref="ISnapParameters{V}.WorldToViewport"/>
    /// </summary>
    public ITransformation<V, double> WorldToViewport { get; set; }
  }
}
