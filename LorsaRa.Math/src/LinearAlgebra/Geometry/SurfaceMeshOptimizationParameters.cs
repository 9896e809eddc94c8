#region using

using LorsaRa.Common;
using System;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents parameters of mesh optimization process.
  /// </summary>
  public class SurfaceMeshOptimizationParameters : MeshOptimizationParameters, ISurfaceMeshOptimizationParameters
  {
    /// <summary>
    /// Left false by the parameterless constructor.
    /// </summary>
    bool _reduceEdges;

    /// <summary>
    /// Constructor.
    /// </summary>
    public SurfaceMeshOptimizationParameters(bool reducePoints, bool reduceElements,
      LorsaRa.Math.Geometry.Tolerances tolerances, bool reduceEdges)
      : base(reducePoints, reduceElements, tolerances)
    {
      _reduceEdges = reduceEdges;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SurfaceMeshOptimizationParameters()
    {
    }

    /// <summary>
    /// True, if optimizer shall generate from elements edge lines.
    /// </summary>
    public bool ReduceEdges { get { return _reduceEdges; } }

    /// <seealso cref="IMeshOptimizationParameters.Equals(IMeshOptimizationParameters)"/>
    public override bool Equals(IMeshOptimizationParameters other)
    {
      // The base check runs first; the cast then rejects parameter types that are not surface
      // optimization parameters, even when the base fields match.
      if (!base.Equals(other)) return false;
      var o = other as SurfaceMeshOptimizationParameters;
      if (o == null) return false;
      return ReduceEdges == o.ReduceEdges;
    }
  }
}
