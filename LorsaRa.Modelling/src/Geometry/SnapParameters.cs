/*
 * Implements ISnapParameters<V> with plain auto-properties, so each value is stored exactly as set
 * and read back unchanged. Nothing is checked or derived. The two transformation properties are
 * interfaces, so they stay null until they are assigned.
 */
using LorsaRa.Common.Colors;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry
{
  public class SnapParameters<V> : ISnapParameters<V>
    where V : struct, IVector<V, double>
  {
    public double Tolerance
    {
      get;
      set;
    }

    public double HitTestTolerance
    {
      get;
      set;
    }

    public double PlaneSnapStep
    {
      get;
      set;
    }

    public Vector2 CursorPosition
    {
      get;
      set;
    }

    public Line Ray
    {
      get;
      set;
    }

    public QuadPlane QuadPlane
    {
      get;
      set;
    }

    public ITransformation<V, double> ToWorldTransformation
    {
      get;
      set;
    }

    public ITransformation<V, double> WorldToViewport
    {
      get;
      set;
    }
  }
}
