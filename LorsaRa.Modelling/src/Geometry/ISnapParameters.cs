/*
 * Declares a settable set of values used for snapping in the vector space V: two tolerances, a
 * plane snap step, a 2D cursor position, a ray, a quad plane, and two transformations. It holds no
 * behaviour of its own.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry
{
  public interface ISnapParameters<V> where V : struct, IVector<V, double>
  {
    double Tolerance
    {
      get;
      set;
    }

    double HitTestTolerance
    {
      get;
      set;
    }

    double PlaneSnapStep
    {
      get;
      set;
    }

    Vector2 CursorPosition
    {
      get;
      set;
    }

    Line Ray
    {
      get;
      set;
    }

    QuadPlane QuadPlane
    {
      get;
      set;
    }

    ITransformation<V, double> ToWorldTransformation
    {
      get;
      set;
    }

    ITransformation<V, double> WorldToViewport
    {
      get;
      set;
    }
  }
}
