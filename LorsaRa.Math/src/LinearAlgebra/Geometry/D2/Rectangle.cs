/*
 * Models an axis-aligned rectangle that can act as a closed curve through its four corners, as a
 * filled surface sampled over u and v, and as something lines can be tested against. The shared
 * state is HalfSize, OriginLocation, Mode and the optional Transformation. Most queries follow the
 * same order: undo the transformation, subtract NonTransformMiddle so the rectangle is centred,
 * work on half extents, then reverse both steps. Meshing hands the rectangle to the curve or
 * surface mesher taken from the parameters. CreateIntersectable chooses between a closed polyline
 * of corners and the nested RectangleIntersectable, depending on Mode.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    /// <summary>
    /// Axis-aligned rectangle in its local frame, usable as a closed four-corner curve, a flat
    /// surface, and an intersectable.
    /// </summary>
    public class Rectangle : Geometry.Rectangle<Vector2>, ISurface<Vector2>, IParametricSurface<Vector2>, IParametricCurve<Vector2>, I3DExpandable
    {
        /// <summary>
        /// Activator.CreateObject builds rectangles through this constructor, which leaves every
        /// size and mode at the base defaults.
        /// </summary>
        public Rectangle()
        { }

        public Rectangle(double size, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All)
            : base(size, originLocation, mode)
        { }

        public Rectangle(double width, double height, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All)
            : base(width, height, originLocation, mode)
        { }

        public Rectangle(Size2 size, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All)
            : base(size, originLocation, mode)
        { }

        public override int Dimension => 2;

        /// <summary>
        /// Offset from the origin to the centre; for a LeftBottom origin with half size 2 by 1 the
        /// centre is (2, 1).
        /// </summary>
        public override Vector2 NonTransformMiddle
        {
            get
            {
                switch (OriginLocation)
                {
                    case OriginLocation.LeftBottom:
                        return new Vector2(HalfSize.Width, HalfSize.Height);
                    case OriginLocation.RightBottom:
                        return new Vector2(-HalfSize.Width, HalfSize.Height);
                    case OriginLocation.RightTop:
                        return new Vector2(-HalfSize.Width, -HalfSize.Height);
                    case OriginLocation.LeftTop:
                        return new Vector2(HalfSize.Width, -HalfSize.Height);
                    // Center, and any value not listed, puts the origin at the centre, so the
                    // offset is zero and callers that add or subtract it leave points unchanged.
                    default:
                        return Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// The curve is reported as closed because the tangent at the last corner points back to
        /// corner 0.
        /// </summary>
        bool IParametricCurve<Vector2>.IsClosed => true;
        IInterval<double> IParametricCurve<Vector2>.TInterval => IntervalT;

        /// <summary>
        /// Curve parameters are truncated to a corner index, so t should lie in 0 to 3; the curve
        /// reports exactly four parameters.
        /// </summary>
        void IParametricCurve<Vector2>.Positions(bool transform, double[] ts, IList<Vector2> positions)
        {
            // Recording the count first means only the entries added by this call are transformed,
            // and entries the caller already had stay untouched.
            int startIndex = positions.Count;
            foreach (double t in ts)
                positions.Add(Corners[(int)t]);
            if (transform && HasTransformation)
                positions.TransformPoints(Transformation, startIndex, positions.Count - startIndex);
        }

        void IParametricCurve<Vector2>.Tangents(bool transform, double[] ts, IList<Vector2> tangents)
        {
            int startIndex = tangents.Count;
            foreach (double t in ts)
            {
                // Truncation picks the edge. For example, t = 2.7 becomes 2 and gives Corners[3] -
                // Corners[2]. The tangent is not normalized, so its length is the edge length.
                int u = (int)t;
                // The last corner's tangent wraps to the first corner, closing the loop.
                if (u < 3)
                {
                    tangents.Add(Corners[u + 1] - Corners[u]);
                }
                else
                {
                    tangents.Add(Corners[0] - Corners[u]);
                }
            }
            // Tangents are differences of corners, so they go through TransformVectors, while
            // Positions uses TransformPoints with the same transformation.
            if (transform && HasTransformation)
                tangents.TransformVectors(Transformation, startIndex, tangents.Count - startIndex);
        }

        /// <summary>
        /// Step and forceSplit are ignored because every sample is a corner and the edges between
        /// corners are straight.
        /// </summary>
        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit)
        {
            return 4;
        }

        /// <summary>
        /// Mesh checks this flag before calling a curve mesher, so a rectangle without
        /// circumference, or whose mode fails IsBorder, produces no outline.
        /// </summary>
        public bool IsValidCurve => HalfSize.HasCircumference && Geometry.Helper.IsBorder(Mode);

        /// <summary>
        /// Works in the untransformed, centred frame: first clamp into the box, then push the point
        /// onto the nearest edge.
        /// </summary>
        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
        {
            // The query point is moved into the rectangle's untransformed frame, so the clamping
            // below can use plain half extents.
            if (HasTransformation)
                InverseTransformation.TransformPoint(ref point);
            if (OriginLocation != OriginLocation.Center)
                point -= NonTransformMiddle;
            point = ConstrainPointAlongSize(point, HalfSize);
            // Deltas are zero or negative after clamping; the component closest to zero marks the
            // nearest edge.
            Vector2 deltas = new Vector2(System.Math.Abs(point.X1), System.Math.Abs(point.X2)) - (Vector2)HalfSize;
            // Constrain to boundary
            switch (deltas.AbsMinComponentIndex)
            {
                case 0:
                    // A point whose X1 is exactly 0 takes the else branch and snaps to the
                    // negative edge.
                    if (point.X1 > 0)
                        point.X1 = HalfSize.Width;
                    else
                        point.X1 = -HalfSize.Width;
                    break;
                // Example with half size 2 by 1 and the clamped point (0.5, 0.2): the deltas are
                // (-1.5, -0.8), index 1 wins, X2 moves to 1, and the result is (0.5, 1).
                case 1:
                    if (point.X2 > 0)
                        point.X2 = HalfSize.Height;
                    else
                        point.X2 = -HalfSize.Height;
                    break;
            }
            // These two steps undo the shift and the inverse transformation in reverse order,
            // returning the answer in the caller's frame.
            if (OriginLocation != OriginLocation.Center)
                point += NonTransformMiddle;
            if (HasTransformation)
                Transformation.TransformPoint(ref point);
            return point;
        }

        bool IParametricSurface<Vector2>.UClosed => false;
        bool IParametricSurface<Vector2>.VBeginGrouped => false;
        bool IParametricSurface<Vector2>.VEndGrouped => false;
        IInterval<double> IParametricSurface<Vector2>.UInterval => IntervalUV;
        /// <summary>
        /// TextureCoordinates reads the end of this interval to flip v.
        /// </summary>
        IInterval<double> IParametricSurface<Vector2>.VInterval => IntervalUV;

        int IParametricSurface<Vector2>.UCount(double step, bool forceSplit)
        {
            // Without forced splitting two samples span the side; with it, width 5 and step 2 give
            // ceil(2.5)+1 = 4 samples, never fewer than 2.
            if (forceSplit)
            {
                int count = (int)System.Math.Ceiling(HalfSize.Width * 2 / step) + 1;
                if (count < 2)
                    count = 2;
                return count;
            }
            return 2;
        }

        int IParametricSurface<Vector2>.VCount(double step, bool forceSplit)
        {
            if (forceSplit)
            {
                // This follows the same rule as UCount, applied to the full height instead of the
                // full width.
                int count = (int)System.Math.Ceiling(HalfSize.Height * 2 / step) + 1;
                if (count < 2)
                    count = 2;
                return count;
            }
            return 2;
        }

        /// <summary>
        /// u and v map linearly from the lower-left corner, so 0 to 1 covers the full width and
        /// height.
        /// </summary>
        void IParametricSurface<Vector2>.Positions(bool transform, Vector2[] uvs, IList<Vector2> positions)
        {
            int startIndex = positions.Count;
            foreach (Vector2 uv in uvs)
            {
                double u = uv.X1;
                double v = uv.X2;
                // The base point is the lower-left corner relative to the origin. For a LeftBottom
                // origin with half size 2 by 1 it is (-2, -1) + (2, 1) = (0, 0), so uv (1, 1)
                // lands at (4, 2).
                Vector2 position = new Vector2(-HalfSize.Width, -HalfSize.Height) + new Vector2(NonTransformMiddle.X1, NonTransformMiddle.X2);
                Vector2 delta = new Vector2(HalfSize.Width * 2 * u, HalfSize.Height * 2 * v);
                position += delta;
                positions.Add(position);
            }
            if (transform && HasTransformation)
                positions.TransformPoints(Transformation, startIndex, positions.Count - startIndex);
        }

        void IParametricSurface<Vector2>.Normals(bool transform, Vector2[] uvs, IList<Vector2> normals)
        {
            throw new NotImplementedException();
        }

        void IParametricSurface<Vector2>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
        {
            // v is flipped against the interval end so texture v runs opposite to geometric v.
            double textureCoordinatesMax = ((IParametricSurface<Vector2>)this).VInterval.ToValue;
            foreach (Vector2 uv in uvs)
                textureCoordinates.Add(new Vector2(uv.X1, textureCoordinatesMax - uv.X2));
        }

        /// <summary>
        /// The surface branch of Mesh checks this flag, so a rectangle with zero area is never
        /// passed to a surface mesher.
        /// </summary>
        public bool IsValidSurface => HalfSize.HasArea;

        public Vector2 ClosestPointTo(Vector2 point)
        {
            // In border mode the closest point must lie on the outline, not inside.
            if (Mode == GeometryWithBorderModes.Border)
                return ((ICurve<Vector2>)this).ClosestPointTo(point);
            // Outside border mode the filled rectangle counts, so clamping is enough: a point
            // inside maps to itself, and a point outside maps to the nearest point of the box.
            if (HasTransformation)
                InverseTransformation.TransformPoint(ref point);
            if (OriginLocation != OriginLocation.Center)
                point -= NonTransformMiddle;
            point = ConstrainPointAlongSize(point, HalfSize);
            if (OriginLocation != OriginLocation.Center)
                point += NonTransformMiddle;
            if (HasTransformation)
                Transformation.TransformPoint(ref point);
            return point;
        }

        public void Flip()
        {
        }

        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            // Nothing is returned, so for an invalid curve the mesh is left exactly as it was.
            if (IsValidCurve)
                parameters.CurveMesher.Mesh(this, mesh, parameters);
        }

        /// <summary>
        /// A surface mesh receives the filled rectangle; any other mesh receives only the outline.
        /// </summary>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            if (mesh is ISurface<Vector2>)
            {
                if (IsValidSurface)
                    parameters.SurfaceMesher.Mesh(this, mesh, parameters);
            }
            else
            {
                if (IsValidCurve)
                    parameters.CurveMesher.Mesh(this, mesh, parameters);
            }
        }

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            if (Mode == GeometryWithBorderModes.Border)
            {
                // The first corner is appended again so the polyline closes back to its start.
                Vector2[] corners = TransformedCorners.AppendFirst();
                if (transformation != null)
                    transformation.TransformPoints(corners);
                return new Polyline.PolylineIntersectable(corners);
            }
            else
            {
                // Translating by the centre offset first lets RectangleIntersectable assume a
                // rectangle centred on its origin.
                var t = MatrixD2.Translation(NonTransformMiddle).AppendIfNotNull(Transformation);
                // The caller's transformation is appended last, so it acts after the rectangle's
                // own one. This matches the border branch, where it is applied to corners that are
                // already transformed.
                t = t.AppendIfNotNull(transformation);
                // The intersectable receives the half size, because its tests compare absolute
                // coordinates against half extents.
                return new RectangleIntersectable(HalfSize, t.ToMatrixD2());
            }
        }

        public D3.IGeometry CreateNonTransformed3DEquivalent()
        {
            // Only the full size, origin and mode are carried over; the transformation is not
            // passed.
            return new D3.Rectangle(HalfSize * 2, OriginLocation, Mode);
        }

        public class Activator : Geometry.Rectangle<Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // CreateObject reads nothing from data and returns a rectangle built with the
                // parameterless constructor.
                return new Rectangle();
            }
        }

        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
        {
            // The transformed corners are enough to bound the rectangle, because every point of it
            // lies between its corners.
            TransformedCorners.Grow(ref minCorner, ref maxCorner, transformation);
        }

        /// <summary>
        /// Corners run counterclockwise for every origin location; for non-centred origins the
        /// origin corner comes last.
        /// </summary>
        protected override Vector2[] CreateCorners()
        {
            switch (OriginLocation)
            {
                case OriginLocation.Center:
                    return new Vector2[]
                    {
                    new Vector2(-HalfSize.Width, -HalfSize.Height),
                    new Vector2( HalfSize.Width, -HalfSize.Height),
                    new Vector2( HalfSize.Width,  HalfSize.Height),
                    new Vector2(-HalfSize.Width,  HalfSize.Height),
                    };
                // For half size 2 by 1 this gives (4, 0), (4, 2), (0, 2) and (0, 0).
                case OriginLocation.LeftBottom:
                    {
                        var size = HalfSize * 2;
                        return new Vector2[]
                        {
                    new Vector2(size.Width, 0),
                    new Vector2(size.Width, size.Height),
                    new Vector2(0, size.Height),
                    Vector2.Zero,
                        };
                    }
                case OriginLocation.RightBottom:
                    {
                        var size = HalfSize * 2;
                        return new Vector2[]
                        {
                    new Vector2(0, size.Height),
                    new Vector2(-size.Width, size.Height),
                    new Vector2(-size.Width, 0),
                    Vector2.Zero,
                        };
                    }
                case OriginLocation.RightTop:
                    {
                        var size = HalfSize * 2;
                        return new Vector2[]
                        {
                         new Vector2(-size.Width, 0),
                    new Vector2(-size.Width, -size.Height),
                    new Vector2(0, -size.Height),
                    Vector2.Zero,
                        };
                    }
                case OriginLocation.LeftTop:
                    {
                        var size = HalfSize * 2;
                        return new Vector2[]
                        {
                    new Vector2(0, -size.Height),
                    new Vector2(size.Width, -size.Height),
                    new Vector2(size.Width, 0),
                    Vector2.Zero,
                        };
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tests a centred rectangle of the given half size after mapping queries into its local
        /// frame by the inverse matrix.
        /// </summary>
        public class RectangleIntersectable : IIntersectable<Vector2>
        {
            /// <summary>
            /// This holds half extents and not the full width and height, matching the ±width and
            /// ±height edge lines tested below.
            /// </summary>
            private Size2 _halfSize;
            /// <summary>
            /// This maps the centred local frame to the caller's frame, and every query first goes
            /// through its Inverse.
            /// </summary>
            private MatrixD2 _transformation;

            public RectangleIntersectable(Size2 halfSize, MatrixD2 transformation)
            {
                _halfSize = halfSize;
                _transformation = transformation;
            }

            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                // Start and direction are moved into the centred local frame, where each edge is
                // an axis line at x = ±width or y = ±height.
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
                // The same variable receives the hit of each edge test in turn, and each accepted
                // hit is copied into the buffer before the next test overwrites it.
                Vector2 point = Vector2.Zero;
                // Each of the four edge lines is tested against the query; a hit counts only if it
                // lies within the rectangle's extent.
                if (Line.XValueIntersection(_halfSize.Width, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                {
                    // The outward normal of the right edge is mapped together with the point, so
                    // it follows any rotation in the transformation.
                    Vector2 normal = Vector2.E1;
                    _transformation.TransformLine(ref point, ref normal);
                    buffer.Add(new PointIntersection<Vector2>(point, normal));
                }
                if (Line.XValueIntersection(-_halfSize.Width, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                {
                    Vector2 normal = Vector2.E1Negated;
                    _transformation.TransformLine(ref point, ref normal);
                    buffer.Add(new PointIntersection<Vector2>(point, normal));
                }
                if (Line.YValueIntersection(_halfSize.Height, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                {
                    Vector2 normal = Vector2.E2;
                    _transformation.TransformLine(ref point, ref normal);
                    buffer.Add(new PointIntersection<Vector2>(point, normal));
                }
                if (Line.YValueIntersection(-_halfSize.Height, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                {
                    Vector2 normal = Vector2.E2Negated;
                    _transformation.TransformLine(ref point, ref normal);
                    buffer.Add(new PointIntersection<Vector2>(point, normal));
                }
                // Segment end points inside the rectangle are also reported, so a segment lying
                // wholly inside still yields points.
                if (lineType == LineTypes.Segment)
                {
                    // The segment runs from lineStart to lineStart + lineDirection. With half size
                    // 2 by 1, the segment from (0, 0) to (0.5, 0) hits no edge, yet both ends are
                    // inside, so two points are reported.
                    Vector2 p = lineStart;
                    if (DoSurfaceContains(p, tolerance))
                    {
                        // No edge normal applies to an interior end point, so the segment's
                        // perpendicular is used instead.
                        Vector2 normal = lineDirection.Perpendicular;
                        _transformation.TransformLine(ref p, ref normal);
                        // A point equal to the last entry is skipped, which avoids a duplicate
                        // when an end point sits on an edge already reported.
                        if (buffer.Count == 0 || buffer[buffer.Count - 1].Point != p)
                            buffer.Add(new PointIntersection<Vector2>(p, normal));
                    }
                    // This is the far end, reached by adding the whole direction because the
                    // direction spans the full segment.
                    p = lineStart + lineDirection;
                    if (DoSurfaceContains(p, tolerance))
                    {
                        Vector2 normal = lineDirection.Perpendicular;
                        _transformation.TransformLine(ref p, ref normal);
                        if (buffer.Count == 0 || buffer[buffer.Count - 1].Point != p)
                            buffer.Add(new PointIntersection<Vector2>(p, normal));
                    }
                }
            }

            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                // The tests are the same as in IntersectionPoints, but the method returns at the
                // first hit without building points or normals.
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
                Vector2 point = Vector2.Zero;
                if (Line.XValueIntersection(_halfSize.Width, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                    return true;
                if (Line.XValueIntersection(-_halfSize.Width, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                    return true;
                if (Line.YValueIntersection(_halfSize.Height, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                    return true;
                if (Line.YValueIntersection(-_halfSize.Height, tolerance, lineStart, lineDirection, lineType, ref point) && DoSurfaceContains(point, tolerance))
                    return true;
                // A segment lying inside the rectangle without crossing an edge still intersects
                // the filled rectangle.
                if (lineType == LineTypes.Segment)
                {
                    if (DoSurfaceContains(lineStart, tolerance))
                        return true;
                    if (DoSurfaceContains(lineStart + lineDirection, tolerance))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// The filled rectangle counts, not just its edges.
            /// </summary>
            public bool Intersects(Vector2 point, double tolerance)
            {
                // Tolerance widens both half extents. With half size 2 by 1 and tolerance 0.1, the
                // point (2.05, 0) counts and (2.2, 0) does not.
                _transformation.Inverse.TransformPoint(ref point);
                return System.Math.Abs(point.X1) <= _halfSize.Width + tolerance && System.Math.Abs(point.X2) <= _halfSize.Height + tolerance;
            }

            /// <summary>
            /// Both SolidContains overloads return false whatever point is given.
            /// </summary>
            public bool SolidContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            /// <summary>
            /// The filled area counts, so this gives the same result as Intersects for a point.
            /// </summary>
            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return Intersects(point, tolerance);
            }

            public bool CurveContains(Vector2 point, double tolerance)
            {
                // With half size 2 by 1 and tolerance 0.1, the point (1.95, 0.5) is within 0.05 of
                // the right edge and inside the widened height, so it counts. The point (0, 0) is
                // near no edge and returns false.
                _transformation.Inverse.TransformPoint(ref point);
                // On a vertical edge within tolerance, the point must also lie within the height,
                // widened by tolerance, to count.
                if (System.Math.Abs(System.Math.Abs(point.X1) - _halfSize.Width) <= tolerance)
                    return System.Math.Abs(point.X2) <= _halfSize.Height + tolerance;
                if (System.Math.Abs(System.Math.Abs(point.X2) - _halfSize.Height) <= tolerance)
                    return System.Math.Abs(point.X1) <= _halfSize.Width + tolerance;
                return false;
            }

            /// <summary>
            /// This applies the same bounds as Intersects for a point but skips the inverse
            /// transformation, because its callers pass points already in the local frame.
            /// </summary>
            private bool DoSurfaceContains(Vector2 point, double tolerance)
            {
                return System.Math.Abs(point.X1) <= _halfSize.Width + tolerance && System.Math.Abs(point.X2) <= _halfSize.Height + tolerance;
            }

        }
    }
}
