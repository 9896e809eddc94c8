/*
 * Resolves the point's world position by applying the optional transformation to the origin, and
 * does so in both CreateIntersectable and GrowBoundingBox, so a hit test and the bounding box
 * agree on where the point is. PointIntersectable keeps that resolved position and answers line
 * and distance queries against it. Its solid, surface and curve containment tests always return
 * false. The Activator rebuilds a point without reading any stored values.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using LorsaRa.Common.XML;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Point geometry located at the local origin; its position in the world comes only from the
    /// transformation.
    /// </summary>
    public class Point : Geometry.Point<Vector3>, IGeometry
    {
        public Point()
        {
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            // The point is always taken at the origin with no transformation applied.
            return Plane.Intersection(normal, d, Vector3.Zero, tolerance);
        }
        
        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            Vector3 p = Vector3.Zero;

            // A null transformation leaves p at the origin, which is the same rule GrowBoundingBox
            // follows.
            if(transformation != null)
            {
                transformation.TransformPoint(ref p);
            }

            return new PointIntersectable(p);
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Vector3 p = Vector3.Zero;
            if (transformation != null)
            {
                transformation.TransformPoint(ref p);
            }
            // The corners are passed by reference, so Helper.Grow works on the caller's box in
            // place.
            Helper.Grow(p, ref minCorner, ref maxCorner);
        }

        new public class Activator : Geometry.Geometry<Vector3>.Activator
        {
            public override bool CanFillProperties
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// The data argument is never read, because the shown class stores no instance values
            /// of its own.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new Point();
            }
        }

        public class PointIntersectable : IIntersectable<Vector3>
        {
            private Vector3 _position;

            public PointIntersectable(Vector3 position)
            {
                this._position = position;
            }

            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                // On a hit, the stored position itself is reported, since a point can only be met
                // at that one place.
                if(Geometry.Helper.LineContains<Vector3>(_position, lineStart, lineDirection, lineType, tolerance))
                {
                    buffer.Add(new PointIntersection<Vector3>(_position));
                }
            }

            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                return Geometry.Helper.LineContains<Vector3>(_position, lineStart, lineDirection, lineType, tolerance);
            }

            public bool Intersects(Vector3 point, double tolerance)
            {
                // The comparison is strict, so a zero tolerance never matches, not even the exact
                // position.
                return _position.DistanceSquared(point) < tolerance * tolerance;
            }

            /// <summary>
            /// A point has no interior, area or length. All three containment tests therefore
            /// return false, and only the Intersects overloads can match it.
            /// </summary>
            public bool SolidContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool CurveContains(Vector3 point, double tolerance)
            {
                return false;
            }
        }
    }
}
