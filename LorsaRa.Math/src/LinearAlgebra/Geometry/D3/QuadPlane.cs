/*
 * Region bounded by a set of planes: a point or volume is contained unless it lies on some plane's
 * back side.
 */
using System;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// Quadrant plane - plane bounded by four planes.
    /// </summary>
    public class QuadPlane : ITransformable<Vector3>
    {
        Plane[] _planes;

        public QuadPlane(Plane[] planes)
        {
            // Keeps the caller's array, not a copy.
            _planes = planes;
        }

        /// <summary>
        /// Any result other than BackSide passes, so volumes crossing a plane count as contained;
        /// an empty array contains everything.
        /// </summary>
        public bool Contains(IPlaneIntersectable bounding, double tolerance)
        {
            return _planes.All((p) => bounding.Intersection(p.Normal, p.D, tolerance) != PlaneIntersection.BackSide);
        }

        public bool Contains(Vector3 point, double tolerance)
        {
            return _planes.All((p) => p.Intersection(point, tolerance) != PlaneIntersection.BackSide);
        }

        public void Transform(ITransformation<Vector3, double> transformation)
        {
            foreach (var p in _planes)
            {
                p.Transform(transformation);
            }
        }
    }
}
