/*
 * Models a 3D segment, ray or infinite line as a start point plus a direction vector; the end
 * point is never stored and is derived as start + direction, so a segment spans the parameters
 * 0..1 of Point(t) = start + t * direction. Instances answer closest-point, distance, plane-side
 * and bounding queries and produce mesh, snap and hash data. Static helpers intersect a line with
 * an axis plane (x, y or z fixed) or with another line, and the nested LineIntersectable calls
 * them on a start/direction copy made by CreateIntersectable. Property setters report changes
 * through SetValue using names that DidMeshChanged recognises, and Serialize writes the same three
 * values that the nested Activator reads back.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class Line : Geometry<Vector3>, ILine<Vector3>, IParametricCurve<Vector3>, IGeometry
    {
        public static readonly IProperty StartProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Line>(
                "Start", true, false,
                new ResourceValue<string>("Start"), null);

        public static readonly IProperty EndProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Line>(
                "End", true, false,
                new ResourceValue<string>("End"), null);

        public static readonly IProperty TypeProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Line>(
                "Type", true, false,
                new ResourceValue<string>("Type"), null);

        /// <summary>
        /// For a segment this is the whole vector from start to end, not a unit vector. Its length
        /// sets the length of each step in t.
        /// </summary>
        private Vector3 _start;
        private Vector3 _direction;
        private LineTypes _type;
        /// <summary>
        /// Shared by all instances and handed out by TInterval according to Type. Rays and lines
        /// get a finite range of 3000 direction lengths instead of an unbounded one.
        /// </summary>
        private static IInterval<double> _tIntervalForSegment;
        private static IInterval<double> _tIntervalForRay;
        private static IInterval<double> _tIntervalForLine;

        static Line()
        {
            Line._tIntervalForSegment = new Interval<double>(0.0, true, 1.0, true, false);
            Line._tIntervalForRay = new Interval<double>(0.0, true, 3000.0, true, false);
            Line._tIntervalForLine = new Interval<double>(-3000.0, true, 3000.0, true, false);
        }

        public Line()
        {
        }

        /// <summary>
        /// When vectorIsDirection is false, vector is taken as an end point. Example: start (1,0,0)
        /// and vector (4,0,0) store direction (3,0,0), and End then returns (4,0,0).
        /// </summary>
        public Line(Vector3 start, Vector3 vector, bool vectorIsDirection, LineTypes type)
        {
            this._start = start;
            if (vectorIsDirection)
                this._direction = vector;
            else
                this._direction = vector - this._start;
            this._type = type;
        }

        /// <summary>
        /// The two-point form always builds a Segment.
        /// </summary>
        public Line(Vector3 start, Vector3 end)
          : this(start, end, false, LineTypes.Segment)
        {
        }

        public Vector3 Start
        {
            get
            {
                return this._start;
            }
            set
            {
                // Only the start moves; direction is kept, so End shifts by the same amount.
                this.SetValue<Vector3>("Start", value != this._start, value, ref this._start, false);
            }
        }

        public Vector3 End
        {
            get
            {
                return this._start + this._direction;
            }
            set
            {
                // End has no field of its own. The callback rewrites direction as v - start, so
                // Start stays fixed. Example: start (1,1,1) with End set to (3,1,1) stores
                // direction (2,0,0).
                this.SetValue<Vector3>("End", value != this.End, value, this.End, v => this._direction = v - this._start, false);
            }
        }

        public Vector3 Direction
        {
            get
            {
                return this._direction;
            }
            set
            {
                this.SetValue<Vector3>("Direction", value != this._direction, value, ref this._direction, false);
            }
        }

        public LineTypes Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this.SetValue<LineTypes>("Type", !(value == this._type), value, ref this._type, false);
            }
        }

        /// <summary>
        /// A zero direction gives a degenerate line that Mesh skips.
        /// </summary>
        public bool IsValidCurve
        {
            get
            {
                return !this.Direction.IsZero;
            }
        }

        /// <summary>
        /// For a segment this is the norm of direction. Rays and lines report infinity, which
        /// TCount uses to fall back to 2 parameters.
        /// </summary>
        public double Length
        {
            get
            {
                if (this.Type == LineTypes.Segment)
                    return this.Start.Distance(this.End);
                return double.PositiveInfinity;
            }
        }

        bool IParametricCurve<Vector3>.IsClosed
        {
            get
            {
                return false;
            }
        }

        IInterval<double> IParametricCurve<Vector3>.TInterval
        {
            get
            {
                // Any type other than the three kinds throws instead of returning an interval.
                switch (this.Type)
                {
                    case LineTypes.Segment:
                        return Line._tIntervalForSegment;
                    case LineTypes.Ray:
                        return Line._tIntervalForRay;
                    case LineTypes.Line:
                        return Line._tIntervalForLine;
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        void IParametricCurve<Vector3>.Positions(bool transform, double[] ts, IList<Vector3> positions)
        {
            // Appends one point per parameter, using the same formula as Point.
            foreach (double t in ts)
                positions.Add(this.Start + t * this.Direction);
        }

        void IParametricCurve<Vector3>.Tangents(bool transform, double[] ts, IList<Vector3> tangents)
        {
            // The tangent is the raw direction for every t. It is neither normalised nor dependent
            // on t.
            foreach (double t in ts)
                tangents.Add(this.Direction);
        }

        /// <summary>
        /// With forceSplit, the count is ceil(Length / step) + 1, with a floor of 2. For example, a
        /// length of 10 and a step of 3 gives ceil(3.33) + 1 = 5 parameters. For a ray or line,
        /// Length is infinite, so the count stays 2.
        /// </summary>
        int IParametricCurve<Vector3>.TCount(double step, bool forceSplit)
        {
            if (forceSplit && !double.IsInfinity(this.Length))
            {
                int count = Convert.ToInt32(System.Math.Ceiling(this.Length / step)) + 1;
                // This floor matters for a zero-length segment: ceil(0) + 1 = 1, which is raised
                // to 2.
                if (count < 2)
                    count = 2;
                return count;
            }
            return 2;
        }

        public LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            // The 2D line is built from the X12 parts of start and direction, with the flag
            // marking the second value as a direction, and keeps the same type.
            return new LorsaRa.Math.LinearAlgebra.Geometry.D2.Line(this.Start.X12, this.Direction.X12, true, this.Type);
        }

        /// <summary>
        /// Joins consecutive points into segments, so n points give n - 1 segments and fewer than
        /// two points give an empty list. The last point is not joined back to the first.
        /// </summary>
        public static IList<ILineSegment<Vector3>> Segments(IEnumerable<Vector3> points)
        {
            List<ILineSegment<Vector3>> segments = new List<ILineSegment<Vector3>>();
            bool first = true;
            Vector3 previous = Vector3.Zero;
            foreach (Vector3 point in points)
            {
                if (!first)
                    segments.Add((ILineSegment<Vector3>)new Line(previous, point));
                else
                    first = false;
                previous = point;
            }
            return segments;
        }

        public static string GetName(LineTypes type)
        {
            // A type outside the three cases leaves the name null.
            string name = null;
            switch (type)
            {
                case LineTypes.Line:
                    name = Resources.Line;
                    break;
                case LineTypes.Ray:
                    name = Resources.Line_Ray;
                    break;
                case LineTypes.Segment:
                    name = Resources.Line_Segment;
                    break;
            }
            return name;
        }

        /// <summary>
        /// t = 0 gives Start and t = 1 gives End. A negative t gives a point behind the start.
        /// </summary>
        public Vector3 Point(double t)
        {
            return this._start + this._direction * t;
        }

        public double ClosestPointParameterTo(Vector3 point)
        {
            // Hands the helper the unnormalised dot product of (point - start) with direction,
            // together with the direction and the type. The parameter it returns is fed straight
            // into Point by ClosestPointTo.
            return LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPointParameterTo<Vector3>((point - this._start).DotProduct(this._direction), this._direction, this.Type);
        }

        public Vector3 ClosestPointTo(Vector3 point)
        {
            return this.Point(this.ClosestPointParameterTo(point));
        }

        public double DistanceSquared(Vector3 point)
        {
            return point.DistanceSquared(this.ClosestPointTo(point));
        }

        /// <summary>
        /// Takes the square root of the squared distance to the closest point. Callers that only
        /// compare distances can use DistanceSquared and skip the root.
        /// </summary>
        public double Distance(Vector3 point)
        {
            return System.Math.Sqrt(this.DistanceSquared(point));
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        public override string Name
        {
            get
            {
                return Line.GetName(this.Type);
            }
        }

        public override bool IsTransformable
        {
            get
            {
                return true;
            }
        }

        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            // The parameters' CurveMesher gets the first chance; a true result means it has filled
            // the mesh and the fallback below is skipped.
            if (!this.IsValidCurve || parameters.CurveMesher.Mesh(this, mesh, parameters))
                return;
            if (this.Type == LineTypes.Line)
            {
                // The offset is direction times InifiniteLenght and is not normalised, so the
                // drawn extent also grows with the length of direction.
                Vector3 offset = this.Direction * parameters.InifiniteLenght;
                mesh.Points.Add(this.Start - offset);
                mesh.Points.Add(this.Start + offset);
            }
            else if (this.Type == LineTypes.Ray)
            {
                mesh.Points.Add(this.Start);
                mesh.Points.Add(this.Start + this.Direction * parameters.InifiniteLenght);
            }
            else if (this.Type == LineTypes.Segment)
            {
                mesh.Points.Add(this.Start);
                mesh.Points.Add(this.End);
            }
            // The element joins the mesh points at indices 0 and 1.
            mesh.Add(new int[2]
            {
        0,
        1
            }
            );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool XValueIntersection(
          double xValue,
          Vector3 lineStart,
          Vector3 lineDirection,
          LineTypes lineType,
          double tolerance,
          ref Vector3 isec)
        {
            // A direction whose X1 part is below 2E-15 in magnitude runs parallel to the plane x =
            // xValue and is reported as no hit.
            if (System.Math.Abs(lineDirection.X1) < 2E-15)
                return false;
            // Solves start.X1 + t * direction.X1 = xValue. Example: start (0,0,0), direction
            // (2,4,0) and xValue 1 give t = 0.5 and the point (1,2,0).
            double t = (xValue - lineStart.X1) / lineDirection.X1;
            switch (lineType)
            {
                case LineTypes.Ray:
                    // Multiplying t by the norm turns the parameter into a distance along the
                    // line, so tolerance is compared in length units. A ray is rejected only when
                    // the hit lies more than tolerance behind its start.
                    if (t < 0.0 && t * lineDirection.Norm < -tolerance)
                        return false;
                    break;
                case LineTypes.Segment:
                    double norm = lineDirection.Norm;
                    // A segment accepts distances from -tolerance to norm + tolerance, so hits
                    // just past either end still count. A Line has no range check.
                    if (t * norm < -tolerance || t * norm > norm + tolerance)
                        return false;
                    break;
            }
            // isec is written only on success; on a false return the caller's value is left
            // unchanged.
            isec.X1 = xValue;
            isec.X2 = lineStart.X2 + lineDirection.X2 * t;
            isec.X3 = lineStart.X3 + lineDirection.X3 * t;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool YValueIntersection(
          double yValue,
          Vector3 lineStart,
          Vector3 lineDirection,
          LineTypes lineType,
          double tolerance,
          ref Vector3 isec)
        {
            // Same steps as XValueIntersection, solving for the plane y = yValue.
            if (System.Math.Abs(lineDirection.X2) < 2E-15)
                return false;
            double t = (yValue - lineStart.X2) / lineDirection.X2;
            switch (lineType)
            {
                case LineTypes.Ray:
                    if (t < 0.0 && t * lineDirection.Norm < -tolerance)
                        return false;
                    break;
                case LineTypes.Segment:
                    double norm = lineDirection.Norm;
                    if (t * norm < -tolerance || t * norm > norm + tolerance)
                        return false;
                    break;
            }
            isec.X1 = lineStart.X1 + lineDirection.X1 * t;
            isec.X2 = yValue;
            isec.X3 = lineStart.X3 + lineDirection.X3 * t;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ZValueIntersection(
          double zValue,
          Vector3 lineStart,
          Vector3 lineDirection,
          LineTypes lineType,
          double tolerance,
          ref Vector3 isec)
        {
            // Same steps as XValueIntersection, solving for the plane z = zValue.
            if (System.Math.Abs(lineDirection.X3) < 2E-15)
                return false;
            double t = (zValue - lineStart.X3) / lineDirection.X3;
            switch (lineType)
            {
                case LineTypes.Ray:
                    if (t < 0.0 && t * lineDirection.Norm < -tolerance)
                        return false;
                    break;
                case LineTypes.Segment:
                    double norm = lineDirection.Norm;
                    if (t * norm < -tolerance || t * norm > norm + tolerance)
                        return false;
                    break;
            }
            isec.X1 = lineStart.X1 + lineDirection.X1 * t;
            isec.X2 = lineStart.X2 + lineDirection.X2 * t;
            isec.X3 = zValue;
            return true;
        }

        public static bool LinesIntersectionPoint(
          Vector3 l1Start,
          Vector3 l1Direction,
          LineTypes l1Type,
          Vector3 l2Start,
          Vector3 l2Direction,
          LineTypes l2Type,
          double tolerance,
          ref Vector3 isec)
        {
            Vector3 dir1 = l1Direction;
            Vector3 dir2 = l2Direction;
            // Finds the parameters t1, t2 that minimise the gap offset + t1 * dir1 - t2 * dir2
            // between the two infinite lines, using the dot products below.
            Vector3 offset = l1Start - l2Start;
            double dot11 = dir1.DotProduct(dir1);
            double dot12 = dir1.DotProduct(dir2);
            double dot22 = dir2.DotProduct(dir2);
            double dot1Offset = dir1.DotProduct(offset);
            double dot2Offset = dir2.DotProduct(offset);
            // The inverse is infinite only when the denominator is exactly zero, which happens for
            // parallel or zero directions. Parallel lines are reported as not intersecting even
            // when they overlap.
            double inverseDenominator = 1.0 / (dot11 * dot22 - dot12 * dot12);
            if (double.IsInfinity(inverseDenominator))
                return false;
            // Example: segments from (0,0,0) with direction (2,0,0) and from (1,-1,0) with
            // direction (0,2,0) give t1 = t2 = 0.5, a zero gap and isec (1,0,0).
            double t1 = (dot12 * dot2Offset - dot22 * dot1Offset) * inverseDenominator;
            double t2 = (dot11 * dot2Offset - dot12 * dot1Offset) * inverseDenominator;
            // Each parameter is clamped to its own kind's range without re-solving the other. The
            // gap test below then measures between the clamped points.
            switch (l1Type)
            {
                case LineTypes.Ray:
                    t1 = t1 < 0.0 ? 0.0 : t1;
                    break;
                case LineTypes.Segment:
                    t1 = t1 > 1.0 ? 1.0 : t1;
                    t1 = t1 < 0.0 ? 0.0 : t1;
                    break;
            }
            switch (l2Type)
            {
                case LineTypes.Ray:
                    t2 = t2 < 0.0 ? 0.0 : t2;
                    break;
                case LineTypes.Segment:
                    t2 = t2 > 1.0 ? 1.0 : t2;
                    t2 = t2 < 0.0 ? 0.0 : t2;
                    break;
            }
            if ((offset + t1 * dir1 - t2 * dir2).NormSquared > tolerance * tolerance)
                return false;
            // The reported point lies on the first line.
            isec = l1Start + t1 * dir1;
            return true;
        }

        public static void IntersectionPoints(
          List<PointIntersection<Vector3>> buffer,
          Vector3 firstLineStart,
          Vector3 firstLineDirection,
          LineTypes firstLineType,
          Vector3 secondLineStart,
          Vector3 secondLineDirection,
          LineTypes secondLineType,
          double tolerance)
        {
            Vector3 dir1 = firstLineDirection;
            Vector3 dir2 = secondLineDirection;
            Vector3 offset = firstLineStart - secondLineStart;
            double dot11 = dir1.DotProduct(dir1);
            double dot12 = dir1.DotProduct(dir2);
            double dot22 = dir2.DotProduct(dir2);
            double dot1Offset = dir1.DotProduct(offset);
            double dot2Offset = dir2.DotProduct(offset);
            // Uses the same closest-parameter solution as LinesIntersectionPoint. The difference
            // is that parallel input is handled by checking endpoints instead of being rejected.
            double inverseDenominator = 1.0 / (dot11 * dot22 - dot12 * dot12);
            if (double.IsInfinity(inverseDenominator))
            {
                // For parallel input, collects the endpoints of each line that lie on the other,
                // and AddNotContained skips repeats. Example: segments (0,0,0)-(2,0,0) and
                // (1,0,0)-(3,0,0) yield (1,0,0) and (2,0,0), the ends of their overlap. Parallel
                // lines that are apart yield nothing.
                List<Vector3> points = new List<Vector3>();
                if (Line.Contains(firstLineStart, firstLineDirection, firstLineType, secondLineStart, tolerance))
                    LorsaRa.Common.Collections.Helper.AddNotContained<Vector3>(points, secondLineStart);
                if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineContains<Vector3>(firstLineStart, secondLineStart, secondLineDirection, secondLineType, tolerance))
                    LorsaRa.Common.Collections.Helper.AddNotContained<Vector3>(points, firstLineStart);
                // Only segments have an end point to test. For rays and lines just the start is
                // checked.
                if (firstLineType == LineTypes.Segment)
                {
                    Vector3 firstEnd = firstLineStart + firstLineDirection;
                    if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineContains<Vector3>(firstEnd, secondLineStart, secondLineDirection, secondLineType, tolerance))
                        LorsaRa.Common.Collections.Helper.AddNotContained<Vector3>(points, firstEnd);
                }
                if (secondLineType == LineTypes.Segment)
                {
                    Vector3 point = secondLineStart + secondLineDirection;
                    if (Line.Contains(firstLineStart, firstLineDirection, firstLineType, point, tolerance))
                        LorsaRa.Common.Collections.Helper.AddNotContained<Vector3>(points, point);
                }
                foreach (Vector3 isecPoint in points)
                    buffer.Add(new PointIntersection<Vector3>(isecPoint));
            }
            else
            {
                double t1 = (dot12 * dot2Offset - dot22 * dot1Offset) * inverseDenominator;
                double t2 = (dot11 * dot2Offset - dot12 * dot1Offset) * inverseDenominator;
                switch (firstLineType)
                {
                    case LineTypes.Ray:
                        t1 = t1 < 0.0 ? 0.0 : t1;
                        break;
                    case LineTypes.Segment:
                        t1 = t1 > 1.0 ? 1.0 : t1;
                        t1 = t1 < 0.0 ? 0.0 : t1;
                        break;
                }
                switch (secondLineType)
                {
                    case LineTypes.Ray:
                        t2 = t2 < 0.0 ? 0.0 : t2;
                        break;
                    case LineTypes.Segment:
                        t2 = t2 > 1.0 ? 1.0 : t2;
                        t2 = t2 < 0.0 ? 0.0 : t2;
                        break;
                }
                // Results are appended to buffer, which is never cleared here. A gap larger than
                // tolerance adds nothing.
                if ((offset + t1 * dir1 - t2 * dir2).NormSquared > tolerance * tolerance)
                    return;
                buffer.Add(new PointIntersection<Vector3>(firstLineStart + t1 * dir1));
            }
        }

        public static bool Contains(
          Vector3 lineStart,
          Vector3 lineDirection,
          LineTypes lineType,
          Vector3 point,
          double tolerance)
        {
            // A segment checks the point against its closest point on the segment with
            // VectorEqual. The other kinds compare the squared distance with tolerance squared.
            if (lineType == LineTypes.Segment)
            {
                double t = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPointParameterTo<Vector3>((point - lineStart).DotProduct(lineDirection), lineDirection, lineType);
                return LorsaRa.Math.LinearAlgebra.Helper.VectorEqual<Vector3>(lineStart + t * lineDirection, point, tolerance);
            }
            return new Line(lineStart, lineDirection, true, lineType).DistanceSquared(point) <= tolerance * tolerance;
        }

        public override IIntersectable<Vector3> CreateIntersectable(
          ITransformation<Vector3, double> transformation)
        {
            Vector3 start = this.Start;
            Vector3 direction = this.Direction;
            if (transformation != null)
                transformation.TransformLine(ref start, ref direction);
            return new Line.LineIntersectable(start, direction, this.Type);
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            if (this.Type == LineTypes.Segment)
            {
                // A segment intersects the plane if its start touches the plane, or if its end is
                // classified differently from its start. Otherwise both ends share one side and
                // that side is returned.
                PlaneIntersection planeIntersection = Plane.Intersection(normal, d, this.Start, tolerance);
                return planeIntersection == PlaneIntersection.Intersects || Plane.Intersection(normal, d, this.End, tolerance) != planeIntersection ? PlaneIntersection.Intersects : planeIntersection;
            }
            // Rays and lines are classified through their bounding box.
            return (this.BoundingBox as BoundingBox).Intersection(normal, d, tolerance);
        }

        public override bool Equals(LorsaRa.Math.LinearAlgebra.Geometry.IGeometry other, Tolerances tolerances)
        {
            if (!(other is Line line))
                return false;
            // Distances are compared as squares, which avoids square roots. A segment with swapped
            // endpoints has a different start, so it is not equal.
            double num = tolerances.DistanceTolerance * tolerances.DistanceTolerance;
            return line._type == this._type && this._start.DistanceSquared(line._start) <= num && System.Math.Abs(this._direction.Norm - line._direction.Norm) <= tolerances.DistanceTolerance && LorsaRa.Math.LinearAlgebra.Helper.Angle<Vector3>(this._direction, line._direction) <= tolerances.AngleTolerance;
        }

        public override void Serialize(ISerializationData data)
        {
            // Direction is stored, not End. The Activator reads back these three names.
            data.AddValueType<Vector3>(this._start, "Start");
            data.AddValueType<Vector3>(this._direction, "Direction");
            data.AddValueType<LineTypes>(this._type, "Type");
        }

        public override void GrowBoundingBox(
          ref Vector3 minCorner,
          ref Vector3 maxCorner,
          ITransformation<Vector3, double> transformation)
        {
            // Only a segment has finite bounds. Both endpoints are transformed first, then added
            // to the box.
            if (this.Type == LineTypes.Segment)
            {
                Vector3 p = this.Start;
                Vector3 p2 = this.End;
                if (transformation != null)
                {
                    transformation.TransformPoint(ref p);
                    transformation.TransformPoint(ref p2);
                }
                Helper.Grow(p, ref minCorner, ref maxCorner);
                Helper.Grow(p2, ref minCorner, ref maxCorner);
            }
            else
            {
                // Rays and lines overwrite the corners with the extreme values, replacing any
                // bounds gathered so far.
                minCorner = Vector3.MinValue;
                maxCorner = Vector3.MaxValue;
            }
        }

        /// <summary>
        /// The box's half-extent along the local x axis is half the length, and its centre is the
        /// segment's midpoint. For a ray or line this is infinite.
        /// </summary>
        public override LorsaRa.Math.LinearAlgebra.Geometry.OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(
          ITransformation<Vector3, double> transformation)
        {
            // The local frame turns E1 toward the unit direction and is placed at start +
            // direction / 2. Any given transformation is appended after that placement.
            ITransformation<Vector3, double> copy = MatrixD3.Rotation(Vector3.E1, this.Direction.Normalized) * MatrixD3.Translation(this.Start + this.Direction / 2.0);
            if (transformation != null)
                copy = copy.Append(transformation);
            // The extents across the line are zero, so the box is flat apart from its length.
            return new OrientedBoundingBox(new Vector3(this.Length / 2.0, 0.0, 0.0), copy);
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            if (this.Type == LineTypes.Segment)
            {
                snapData.Corners.Add(this.Start);
                Vector3 end = this.End;
                snapData.Corners.Add(end);
                snapData.Edges.Add(new PointTuple<Vector3>(this.Start, end));
                // The centre is the midpoint start + direction / 2.
                snapData.Center = this.Start + this.Direction / 2.0;
            }
            else if (this.Type == LineTypes.Line)
            {
                Vector3 direction = this.Direction;
                // The snap edge reaches 1e6 direction lengths each way. This scales with the
                // length of direction.
                snapData.Edges.Add(new PointTuple<Vector3>(this.Start - direction * 1000000.0, this.Start + direction * 1000000.0));
            }
            else
            {
                // A type outside the three cases adds no snap data.
                if (this.Type != LineTypes.Ray)
                    return;
                Vector3 direction = this.Direction;
                snapData.Edges.Add(new PointTuple<Vector3>(this.Start, this.Start + direction * 1E+06));
            }
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            hash.ValueHashCodes.AddRange(this._start.GetBytes());
            hash.ValueHashCodes.AddRange(this._direction.GetBytes());
            // The type is hashed as a 16-bit value, after the bytes of start and direction.
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes((short)this._type));
        }

        protected override void DoTransform(ITransformation<Vector3, double> transformation)
        {
            // Goes through the setters, so each change is reported. Direction is transformed as a
            // vector, without translation.
            this.Start = transformation.TransformPoint(this.Start);
            this.Direction = transformation.TransformVector(this.Direction);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // These names match the ones the setters pass to SetValue, so any change to the line's
            // geometry counts as a mesh change.
            return propertyName == "Start" || propertyName == "End" || propertyName == "Direction" || propertyName == "Type";
        }

        public class Activator : Geometry<Vector3>.Activator
        {
            public override bool CanFillProperties
            {
                get
                {
                    // Returns false, and CreateObject builds the whole line from the deserialized
                    // values.
                    return false;
                }
            }

            public override object CreateObject(IDeserializationData data)
            {
                Vector3 start = (Vector3)data.GetPropertyValue("Start");
                Vector3 direction = (Vector3)data.GetPropertyValue("Direction");
                LineTypes lineType = (LineTypes)data.GetPropertyValue("Type");
                // The values are those Serialize wrote. The flag is true because the second value
                // is a direction, not an end point.
                return new Line(start, direction, true, lineType);
            }
        }

        /// <summary>
        /// Holds a snapshot of start, direction and type, often already transformed by
        /// CreateIntersectable, and forwards each query to the static helpers of Line.
        /// </summary>
        public class LineIntersectable :
          IIntersectable<Vector3>,
          ILineIntersectable<Vector3>,
          IPointIntersectable<Vector3>
        {
            private Vector3 _start;
            private Vector3 _direction;
            private LineTypes _type;

            public LineIntersectable(Vector3 start, Vector3 direction, LineTypes lineType)
            {
                this._start = start;
                this._direction = direction;
                this._type = lineType;
            }

            public bool Intersects(
              Vector3 lineStart,
              Vector3 lineDirection,
              LineTypes lineType,
              double tolerance)
            {
                Vector3 isec = Vector3.Zero;
                // The computed point is discarded; only the yes/no result is returned.
                return Line.LinesIntersectionPoint(this._start, this._direction, this._type, lineStart, lineDirection, lineType, tolerance, ref isec);
            }

            public void IntersectionPoints(
              List<PointIntersection<Vector3>> buffer,
              Vector3 lineStart,
              Vector3 lineDirection,
              LineTypes lineType,
              double tolerance)
            {
                Line.IntersectionPoints(buffer, this._start, this._direction, this._type, lineStart, lineDirection, lineType, tolerance);
            }

            public bool Intersects(Vector3 point, double tolerance)
            {
                return Line.Contains(this._start, this._direction, this._type, point, tolerance);
            }

            public bool SolidContains(Vector3 point, double tolerance)
            {
                // A line has no volume, so nothing is ever inside it as a solid.
                return false;
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                // A line has no area, so surface containment is always false.
                return false;
            }

            public bool CurveContains(Vector3 point, double tolerance)
            {
                // Curve containment and point intersection both use Contains with the stored
                // start, direction and type.
                return Line.Contains(this._start, this._direction, this._type, point, tolerance);
            }
        }
    }
}
