/*
 * Supplies the Vector2-specific parts of a compound bounding region: an oriented box built from
 * the axis-aligned BoundingBox's Position and HalfSize, and a box around a single point.
 */
using System;

using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  public class CompoundBoundingRegion : LinearAlgebra.Geometry.CompoundBoundingRegion<Vector2>
  {
    #region Overrides

    public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBox(ITransformation<Vector2, Double> transformation)
    {
      IBoundingBox<Vector2> bb = BoundingBox;
      return new OrientedBoundingBox(bb.Position, bb.HalfSize);
    }

    protected override IBoundingRegion<Vector2> CreateBoundingBox(Vector2 point)
    {
      // Vector2.Zero as the size makes the box cover exactly the given point.
      return new BoundingBox(point, Vector2.Zero);
    }

    #endregion

    #region Constructor and activator

    public class Activator : LinearAlgebra.Geometry.CompoundBoundingRegion<Vector2>.Activator
    { public override Object CreateObject(IDeserializationData data) { return new CompoundBoundingRegion(); } }

    #endregion
  }
}
