using System;
using LorsaRa.Common.Collections;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3 {
  /// <summary>
  /// Defines the allowed modes/operations for to merge two geometries together.
  /// </summary>
  [Serializable]
  public enum CSGOperation : byte {
    /// <summary>
    /// Use both parts to produce a new object
    /// </summary>
    Add = 0,

    /// <summary>
    /// Subtract the second object from the first
    /// </summary>
    Subtract,

    /// <summary>
    /// Only use the area where both objects overlap
    /// </summary>
    Intersect
  }
}
