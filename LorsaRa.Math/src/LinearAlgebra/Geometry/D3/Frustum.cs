/*
 * Builds a pyramid-shaped volume from an apex and a polygon of base corners, storing one side
 * plane for each base edge, with each plane passing through the apex. There is no plane across the
 * base. The Contains overloads test a geometry, point or box against each plane in turn and reject
 * it only when it lies wholly on a plane's back side. DoSetup fills the planes and is shared by
 * the constructor and SetupFrustum, which reuses an existing instance when the corner count is
 * unchanged.
 */
using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
  public class Frustum : ITransformable<Vector3>
  {
    /// <summary>
    /// Parallel arrays in which index i holds the normal and the origin distance of the plane for
    /// the edge from corner i to corner i+1.
    /// </summary>
    private Vector3[] _normals;
    private double[] _ds;

    public Frustum(Vector3 topCorner, Vector3[] bottomCorners)
    {
      ValidationHelper.ValidateNonNullArgument(bottomCorners, nameof(bottomCorners));

      if (bottomCorners.Length < 3)
      {
        throw new System.NotSupportedException("At least 3 corners are neccessary to define frustum.");
      }

      DoSetup(topCorner, bottomCorners);
    }

    public Vector3[] Normals
    {
      // Returns the internal array itself, so a later SetupFrustum or Transform call changes what
      // the caller holds.
      get { return _normals; }
    }

    public bool Contains(IPlaneIntersectable geometry, double tolerance)
    {
      // Any result other than BackSide passes, so a geometry that straddles a plane still counts
      // as contained.
      for (var i = 0; i < _normals.Length; ++i)
      {
        if (geometry.Intersection(_normals[i], _ds[i], tolerance) == PlaneIntersection.BackSide)
        {
          return false;
        }
      }
      return true;
    }

    public bool Contains(Vector3 point, double tolerance)
    {
      for (var i = 0; i < _normals.Length; ++i)
      {
        if (Plane.Intersection(_normals[i], _ds[i], point, tolerance) == PlaneIntersection.BackSide)
        {
          return false;
        }
      }
      return true;
    }

    public bool Contains(Vector3 minCorner, Vector3 maxCorner, double tolerance)
    {
      for (var i = 0; i < _normals.Length; ++i)
      {
        if (BoundingBox.Intersection(minCorner, maxCorner, _normals[i], _ds[i], tolerance) == PlaneIntersection.BackSide)
        {
          return false;
        }
      }
      return true;
    }

    public void Transform(ITransformation<Vector3, double> transformation)
    {
      // A null transformation leaves the planes unchanged.
      if (transformation == null)
      {
        return;
      }

      for (var i = 0; i < _normals.Length; ++i)
      {
        Plane.Transform(transformation, ref _normals[i], ref _ds[i]);
      }
    }

    public static void SetupFrustum(ref Frustum frustum, Vector3 topCorner, Vector3[] bottomCorners)
    {
      if (bottomCorners == null || bottomCorners.Length < 3)
      {
        frustum = null;
        return;
      }

      // When the counts match, the arrays are overwritten in place instead of being reallocated.
      if (frustum == null || frustum._normals.Length != bottomCorners.Length)
      {
        frustum = new Frustum(topCorner, bottomCorners);
        return;
      }

      frustum.DoSetup(topCorner, bottomCorners);
    }

    private void DoSetup(Vector3 topCorner, Vector3[] bottomCorners)
    {
      if (_normals == null || _normals.Length != bottomCorners.Length)
      {
        _normals = new Vector3[bottomCorners.Length];
      }

      if (_ds == null || _ds.Length != bottomCorners.Length)
      {
        _ds = new double[bottomCorners.Length];
      }

      // Swapping the two base points reverses each normal, so every plane gets the same
      // orientation whether the corners wind one way or the other as seen from the apex.
      if (Order(topCorner, bottomCorners))
      {
        for (var i = 0; i < bottomCorners.Length - 1; ++i)
        {
          _normals[i] = Plane.NormalFromPoints(topCorner, bottomCorners[i + 1], bottomCorners[i]);
          _ds[i] = Plane.DistanceFromOrigin(topCorner, _normals[i]);
        }

        // The closing edge wraps around, so four corners give four planes, with the last one
        // running from corner 3 back to corner 0.
        _normals[_normals.Length - 1] = Plane.NormalFromPoints(topCorner, bottomCorners[0], bottomCorners[bottomCorners.Length - 1]);
        _ds[_normals.Length - 1] = Plane.DistanceFromOrigin(topCorner, _normals[_normals.Length - 1]);
      }
      else
      {
        for (var i = 0; i < bottomCorners.Length - 1; ++i)
        {
          _normals[i] = Plane.NormalFromPoints(topCorner, bottomCorners[i], bottomCorners[i + 1]);
          _ds[i] = Plane.DistanceFromOrigin(topCorner, _normals[i]);
        }

        _normals[_normals.Length - 1] = Plane.NormalFromPoints(topCorner, bottomCorners[bottomCorners.Length - 1], bottomCorners[0]);
        _ds[_normals.Length - 1] = Plane.DistanceFromOrigin(topCorner, _normals[_normals.Length - 1]);
      }
    }

    private static bool Order(Vector3 topCorner, Vector3[] bottomCorners)
    {
      // The winding is judged from the first three corners only.
      var v1 = bottomCorners[1] - bottomCorners[0];
      var v2 = bottomCorners[2] - bottomCorners[1];

      var pointingInside = v1.CrossProduct(v2).DotProduct(bottomCorners[0] - topCorner);

      return pointingInside < 0;
    }
  }
}
