/*
 * Models a 2D line, ray or segment as a start point plus a direction vector, with End derived as
 * Start + Direction, so a segment spans parameters 0 to 1. The property setters, serialization,
 * hashing, equality and in-place transformation all work on these two vectors and the LineTypes
 * value. Meshing, bounding boxes, snap data and the parametric-curve members read the same state.
 * A set of static routines solves line/line, line/point and line/axis-value intersections in
 * parametric form, and CreateIntersectable packages a possibly transformed copy for those routines
 * through the nested LineIntersectable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.Properties;


namespace LorsaRa.Math.LinearAlgebra.Geometry.D2 {
    public class Line : Geometry<Vector2>, ILine<Vector2>, IParametricCurve<Vector2>, ILineSegment<Vector2>, I3DExpandable {
        /// <summary>
        /// AvailableProperties lists these descriptors; Direction has none, so DidMeshChanged
        /// matches it by its literal name.
        /// </summary>
        public static readonly IProperty StartProperty =
            Common.PropertyDefinitions.Helper.PropertyOf<Line>("Start", true, false, new ResourceValue<string>("Start"), null);
        public static readonly IProperty EndProperty =
            Common.PropertyDefinitions.Helper.PropertyOf<Line>("End", true, false, new ResourceValue<string>("End"), null);
        public static readonly IProperty TypeProperty =
            Common.PropertyDefinitions.Helper.PropertyOf<Line>("Type", true, false, new ResourceValue<string>("Type"), null);


        #region Fields

        /// <summary>
        /// The parameter range is shared by all instances and closed at both ends, so t = 0 gives
        /// Start and t = 1 gives End; the same range is returned for every line type, including
        /// rays and infinite lines.
        /// </summary>
        private static readonly IInterval<double> _tInterval =
            new Interval<double>(0, true, 1, true, false);
        private Vector2 _start;
        /// <summary>
        /// _direction is the full vector from Start to End, not a unit vector, so its length is the
        /// segment length and scales every parameter t.
        /// </summary>
        private Vector2 _direction;
        private LineTypes _type;
        

        #endregion

        #region Constructors

        public Line() { }

        /// <summary>
        /// With vectorIsDirection false the second vector is read as an end point and converted:
        /// start (1,2) and vector (4,6) give direction (3,4). With true it is stored as given.
        /// </summary>
        public Line(Vector2 start, Vector2 vector, bool vectorIsDirection, LineTypes type) {
            _start = start;

            if (vectorIsDirection) {
                _direction = vector;
            } else {
                _direction = vector - _start;
            }
            _type = type;
        }

        /// <summary>
        /// Two points always produce a Segment.
        /// </summary>
        public Line(Vector2 start, Vector2 end)
            : this(start, end, false, LineTypes.Segment) { }

        #endregion

        #region Field

        public Vector2 Start {
            get {
                return _start;
            }
            // Moving Start keeps _direction, so End shifts by the same offset: start (0,0) with
            // direction (3,0) moved to (1,1) gives End (4,1).
            set { 
                this.SetValue("Start", value != _start, value,
                    ref _start, false);
            }
        }

        public Vector2 End {
            get {
                return _start + _direction;
            }
            // The callback rebuilds _direction from the new end and the current start, so Start
            // stays fixed: start (1,1) and new End (4,5) give direction (3,4).
            set { 
                this.SetValue("End", value != End, value,
                    End, v => {
                        _direction = v - _start;
                    }, false);
            }
        }

        public Vector2 Direction {
            get {
                return _direction;
            }
            // Setting Direction moves End but leaves Start where it is.
            set { 
                this.SetValue("Direction", value != _direction, value,
                    ref _direction, false);
            }
        }

        public LineTypes Type {
            get {
                return _type;
            }
            set { 
                this.SetValue("Type", value != _type, value,
                    ref _type, false);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A zero direction gives no usable curve, and Mesh returns without output for such lines.
        /// </summary>
        public bool IsValidCurve {
            get { return !Direction.IsZero; }
        }

        /// <summary>
        /// Only Start, End and Type are exposed here; Direction is reachable only through its own
        /// C# property.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties {
            get {
                yield return StartProperty;
                yield return EndProperty;
                yield return TypeProperty;
            }
        }
        
        #endregion

        #region Curve
		/// <summary>
		/// For segments this equals the norm of Direction. Rays and lines report positive infinity,
		/// which CreateOrientedBoundingBox uses as the full length.
		/// </summary>
		public double Length {
            get {
                if (Type == LineTypes.Segment) {
                    return Start.Distance(End);
                } else {
                    return double.PositiveInfinity;
                }
			}
		}

		/// <summary>
		/// Diese Kurve ist nicht geschlossen
		/// </summary>
		bool IParametricCurve<Vector2>.IsClosed {
            get {
				return false;
			}
		}

		/// <summary>
		/// Der mögliche t-Wert
		/// </summary>
		IInterval<double> IParametricCurve<Vector2>.TInterval {
            get {
				return _tInterval;
			}
		}
        
		/// <summary>
		/// Berechnet die Position der Kurve bei t
		/// </summary>
		/// <param name="transform">Gibt an, ob die Kurve transformiert werden soll</param>
		/// <param name="ts">Die Kurvenparameter</param>
		void IParametricCurve<Vector2>.Positions(bool transform, double[] ts, 
                                 IList<Vector2> positions) {
            // The transform flag is not read. Each t maps to Start + t·Direction and is appended,
            // so t = 0.5 on a segment from (0,0) to (4,2) yields (2,1).
            foreach (double t in ts) {
                positions.Add(Start + t * Direction);
            }
		}

		/// <summary>
		/// Ermittelt die Tangenten der Kurve bei t
		/// </summary>
		/// <param name="transform">Gibt an, ob die Tangenten transformiert werden solle</param>
		/// <param name="ts">Gibt an, bei welchen Kurvenparametern die Tangente bestimmt werden soll</param>
		void IParametricCurve<Vector2>.Tangents(bool transform, double[] ts, 
                                IList<Vector2> tangents) {
            // Every tangent is the unnormalised Direction, the same for all t, and the transform
            // flag is ignored as in Positions.
            foreach (double t in ts) {
                tangents.Add(Direction);
            }
		}

		/// <summary>
		/// Ermittelt die Anzahl der möglichen Teilschritte unter Berücksichitigung, dass die gegeben
		/// Schrittweite nicht überschritten wird.
		/// </summary>
		int IParametricCurve<Vector2>.TCount(double step, bool forceSplit) {
            // The result is 2 whatever step and forceSplit are; a straight piece needs only its
            // two ends.
            return 2;
		}
        #endregion

        public D3.IGeometry CreateNonTransformed3DEquivalent() {
            // Lifts the line into the z = 0 plane. The direction gets z = 0 and is passed with
            // vectorIsDirection true, and the type is kept.
            return new D3.Line(new Vector3(Start, 0), new Vector3(Direction, 0), true, Type);
        }

		#region static funcs
		/// <summary>
		/// Pairs each point with its predecessor, so n points give n − 1 segments and zero or one
		/// point gives an empty list; the last point is not joined back to the first.
		/// </summary>
		public static IList<ILineSegment<Vector2>> Segments(IEnumerable<Vector2> points) {
            var segments = new List<ILineSegment<Vector2>>();
            bool first = true;
            // This placeholder is never read, because the first flag skips the first point before
            // last is assigned.
            Vector2 last = Vector2.Zero;
            foreach (Vector2 current in points) {
                if (!first) {
                    segments.Add(new Line(last, current));
                } else {
                    first = false;
                }
                last = current;
            }
            return segments;
        }

        /// <summary>
        /// Maps the type to its localized resource name; a value outside the three cases returns
        /// null.
        /// </summary>
        public static string GetName(LineTypes type) {
            string name = null;
            switch(type) {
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
		#endregion

        
        /// <summary>
        /// Unlike the curve positions, this is not bounded by TInterval, so any t, negative or
        /// above 1, is evaluated.
        /// </summary>
        public Vector2 Point(double t) {
            return _start + _direction * t;
        }

        /// <summary>
        /// Passes the projection of (point − Start) onto the unnormalised direction, together with
        /// the direction and type, to the shared helper. The helper returns the parameter that
        /// Point and ClosestPointTo evaluate.
        /// </summary>
        public double ClosestPointParameterTo(Vector2 point) {
            return LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPointParameterTo(
                (point - _start).DotProduct(_direction), _direction, Type);
        }

        public Vector2 ClosestPointTo(Vector2 point) {
            return Point(ClosestPointParameterTo(point));
        }

        /// <summary>
        /// Distance takes the root of this value. Contains compares it with tolerance² so that no
        /// root is needed.
        /// </summary>
        public double DistanceSquared(Vector2 point) {
            return point.DistanceSquared(ClosestPointTo(point));
        }

        public double Distance(Vector2 point) {
            return System.Math.Sqrt(DistanceSquared(point));
        }

        public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBox(
                ITransformation<Vector2, double> transformation) {
            // Builds a frame whose local x axis is rotated onto the normalized direction and whose
            // origin moves to the midpoint Start + Direction/2; start (0,0) with direction (4,0)
            // gives centre (2,0).
            ITransformation<Vector2, double> trans = MatrixD2.Rotation(Vector2.E1, Direction.Normalized, Vector2.Zero) * MatrixD2.Translation(Start + Direction / 2);
            
            if (transformation != null) {
                // A caller-supplied transformation is appended after the line's own frame.
                trans = trans.Append(transformation);
            }
            // The half size (Length/2, 0) gives the box no extent across the line; the segment
            // from (0,0) with direction (4,0) gets half size (2,0).
            return new OrientedBoundingBox(new Vector2(Length / 2, 0), trans);
        }

        public override int Dimension {
            get { return 2; }
        }

        public override string Name {
            get { return GetName(Type); }
        }

        public override bool IsTransformable {
            get { return true; }
        }

        #region Mesh
		public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters) {
            // The configured curve mesher gets the first attempt; the two fallback points and the
            // single edge are written only when it returns false.
            if (!IsValidCurve) return;

            if (!parameters.CurveMesher.Mesh(this, mesh, parameters)) {
                switch (Type) {
                    case LineTypes.Line:
                        // Line and ray ends are scaled from the unnormalised Direction, so their
                        // reach grows with its length: direction (2,0) and InifiniteLenght 100 put
                        // the points at Start ± (200,0).
                        Vector2 diff = Direction * parameters.InifiniteLenght;
                        mesh.Points.Add(Start-diff);
                        mesh.Points.Add(Start+diff);
                        break;
                    case LineTypes.Ray:
                        mesh.Points.Add(Start);
                        mesh.Points.Add(Start + Direction * parameters.InifiniteLenght);
                        break;
                    case LineTypes.Segment:
                        mesh.Points.Add(Start);
                        mesh.Points.Add(End);
                        break;
                }
                mesh.Add(new int[] { 0, 1 });
            }
        }		
		#endregion

        #region LineIntersectable

        /// <summary>
        /// Holds start, direction and type as they were at creation, already transformed by
        /// CreateIntersectable, and answers queries through the static routines below. It has no
        /// area, so solid and surface containment are always false.
        /// </summary>
        public class LineIntersectable : IIntersectable<Vector2> {
            private Vector2 _start;
            private Vector2 _direction;
            private LineTypes _lineType;

            public LineIntersectable(Vector2 start, Vector2 direction, LineTypes linetype) {
                this._start = start;
                this._direction = direction;
                this._lineType = linetype;
            }

            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance) {
                Vector2 isec = Vector2.Zero;
                // isec is written only when the routine returns true. Each reported intersection
                // carries the normalized result of _direction.GetPerpendicular(lineDirection) as
                // its second argument.
                if (LinesIntersectionPoint(_start, _direction, _lineType, lineStart, lineDirection, lineType, tolerance, ref isec)) {
                    buffer.Add(new PointIntersection<Vector2>(isec, 
                            _direction.GetPerpendicular(lineDirection).Normalized));
                }
            }

            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance) {
                return LinesIntersects(_start, _direction, _lineType, lineStart, lineDirection, lineType, tolerance);
            }

            /// <summary>
            /// Point hits and CurveContains share the same tolerance test in Contains.
            /// </summary>
            public bool Intersects(Vector2 point, double tolerance) {
                return Contains(_start, _direction, _lineType, point, tolerance);
            }

            public bool SolidContains(Vector2 point, double tolerance) {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance) {
                return false;
            }

            public bool CurveContains(Vector2 point, double tolerance) {
                return Contains(_start, _direction, _lineType, point, tolerance);
            }
        }

        #endregion

        #region Intersection
        
        /// <summary>
        /// Returns true only when each segment's two endpoints get different IsClockwise results
        /// against the other segment. No tolerance is applied, and the second pair of checks runs
        /// only when the first pair differs.
        /// </summary>
        public static bool LineSegmentsIntersects(
            Vector2 l1Start, Vector2 l1End,
            Vector2 l2Start, Vector2 l2End) {
            bool l1RightL2Start = Triangle.IsClockwise(ref l1Start, ref l1End, ref l2Start);
            bool l1RightL2End = Triangle.IsClockwise(ref l1Start, ref l1End, ref l2End);
            
            if (l1RightL2Start != l1RightL2End) {
                bool l2RightL1Start = Triangle.IsClockwise(ref l2Start, ref l2End, ref l1Start);
                bool l2RightL1End = Triangle.IsClockwise(ref l2Start, ref l2End, ref l1End);

                if (l2RightL1Start != l2RightL1End) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same orientation test as the overload above, with all four points passed by
        /// reference.
        /// </summary>
        public static bool LineSegmentsIntersects(
            ref Vector2 l1Start, ref Vector2 l1End,
            ref Vector2 l2Start, ref Vector2 l2End) {
            bool l1RightL2Start = Triangle.IsClockwise(ref l1Start, ref l1End, ref l2Start);
            bool l1RightL2End = Triangle.IsClockwise(ref l1Start, ref l1End, ref l2End);
            
            if (l1RightL2Start != l1RightL2End) {
                bool l2RightL1Start = Triangle.IsClockwise(ref l2Start, ref l2End, ref l1Start);
                bool l2RightL1End = Triangle.IsClockwise(ref l2Start, ref l2End, ref l1End);

                if (l2RightL1Start != l2RightL1End) {
                    return true;
                }
            }
            return false;
        }

        public static bool LinesIntersects(
            Vector2 l1Start, Vector2 l1Direction, LineTypes l1Type,
            Vector2 l2Start, Vector2 l2Direction, LineTypes l2Type,
            double tolerance) {

            // Two infinite lines always intersect unless their normalized directions match (or
            // are opposite) within the tolerance per component; parallel lines intersect only
            // when they coincide.
            if (l1Type == LineTypes.Line && l2Type == LineTypes.Line) {
                // Taking absolute components of the difference and of the sum of the unit
                // directions lets one per-component tolerance check catch both equal and opposite
                // directions; (1,0) and (−2,0) give sum (0,0).
                Vector2 directionDiff = l1Direction.Normalized - l2Direction.Normalized;
                directionDiff.Abs();
                Vector2 directionSum = l1Direction.Normalized + l2Direction.Normalized;
                directionSum.Abs();
                bool parallel = (directionDiff.X1 <= tolerance && directionDiff.X2 <= tolerance) ||
                                (directionSum.X1 <= tolerance && directionSum.X2 <= tolerance);
                return !parallel || Contains(l1Start, l1Direction, l1Type, l2Start, tolerance);
            }

            double x1 = l1Start.X1;
            double y1 = l1Start.X2;
            double u1 = l1Direction.X1;
            double v1 = l1Direction.X2;

            double x2 = l2Start.X1;
            double y2 = l2Start.X2;
            double u2 = l2Direction.X1;
            double v2 = l2Direction.X2;

            // znen is the 2D cross product of the directions. Below 1e-06 the pair counts as
            // parallel and returns false, even when collinear pieces overlap, and this absolute
            // threshold does not scale with direction length.
            double znen = (u1*v2-v1*u2);
            // Converts the distance tolerance into parameter units of l2: tolerance 0.1 with a
            // direction of length 2 gives 0.05.
            double toleranceScale1 = (tolerance / l2Direction.Norm);
            if (System.Math.Abs(znen) < 1e-06) {
                return false;
            }
            double xx1 = x2 - x1;
            double yy1 = y2 - y1;

            // Solves l1Start + s1·l1Direction = l2Start + s2·l2Direction by Cramer's rule. For l1
            // = (0,0) + s1·(2,0) and l2 = (1,−1) + s2·(0,2), znen is 4, xx1 is 1, yy1 is −1, and
            // s2 = (0·1 − 2·(−1))/4 = 0.5.
            double s2 = (v1 * xx1 - u1 * yy1) / znen;
            // The bounds are strict, so with tolerance 0 a hit exactly at s2 = 0 or s2 = 1 is
            // rejected. A positive tolerance widens the range, for example to (−0.05, 1.05) with
            // the scale above, and type Line accepts any s2.
            switch (l2Type) {
                case LineTypes.Ray:
                    if (s2 <= - toleranceScale1) return false;
                    break;
                case LineTypes.Segment:
                    if (s2 <= - toleranceScale1 || s2 >= 1 + toleranceScale1) return false;
                    break;
                default:
                    break;
            }
            double toleranceScale2 = (tolerance / l1Direction.Norm);
            double s1;
            // s1 comes from whichever l1 component is larger in magnitude, which avoids dividing
            // by a zero or tiny component; in the example u1 = 2, so s1 = (1 + 0·0.5)/2 = 0.5.
            if (System.Math.Abs(u1) > System.Math.Abs(v1)) {
                s1 = (xx1 + u2*s2) / u1;
            } else {
                s1 = (yy1 + v2*s2) / v1;
            }
            // l1 gets the same range checks as l2, using its own tolerance scale.
            switch (l1Type) {
                case LineTypes.Ray:
                    if (s1 <= -toleranceScale2) return false;
                    break;
                case LineTypes.Segment:
                    if (s1 <= -toleranceScale2 || s1 >= 1+toleranceScale2) return false;
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Uses the same solve and range checks as LinesIntersects but without the special case for
        /// two infinite lines, so parallel or coincident lines always return false and leave isec
        /// unchanged.
        /// </summary>
        public static bool LinesIntersectionPoint(
            Vector2 l1Start, Vector2 l1Direction, LineTypes l1Type,
            Vector2 l2Start, Vector2 l2Direction, LineTypes l2Type,
            double tolerance, ref Vector2 isec) {
            double x1 = l1Start.X1;
            double y1 = l1Start.X2;
            double u1 = l1Direction.X1;
            double v1 = l1Direction.X2;

            double x2 = l2Start.X1;
            double y2 = l2Start.X2;
            double u2 = l2Direction.X1;
            double v2 = l2Direction.X2;

            // u1 * s1 = x2 - x1 + u2 * s2 
            // v1 * s1 = y2 - y1 + v2 * s2 

            double znen = (u1*v2-v1*u2);
            double toleranceScale1 = (tolerance / l2Direction.Norm);
            if (System.Math.Abs(znen) < 1e-06) {
                return false;
            }
            double xx1 = x2 - x1;
            double yy1 = y2 - y1;

            double s2 = (v1 * xx1 - u1 * yy1) / znen;
            switch (l2Type) {
                case LineTypes.Ray:
                    if (s2 <= - toleranceScale1) return false;
                    break;
                case LineTypes.Segment:
                    if (s2 <= - toleranceScale1 || s2 >= 1 + toleranceScale1) return false;
                    break;
                default:
                    break;
            }
            double toleranceScale2 = (tolerance / l1Direction.Norm);
            double s1;
            if (System.Math.Abs(u1) > System.Math.Abs(v1)) {
                s1 = (xx1 + u2*s2) / u1;
            } else {
                s1 = (yy1 + v2*s2) / v1;
            }
            switch (l1Type) {
                case LineTypes.Ray:
                    if (s1 <= -toleranceScale2) return false;
                    break;
                case LineTypes.Segment:
                    if (s1 <= -toleranceScale2 || s1 >= 1+toleranceScale2) return false;
                    break;
                default:
                    break;
            }
            // The point is taken on l1 at s1; in the example above this is (0,0) + 0.5·(2,0) =
            // (1,0).
            double isecPointX = x1 + u1 * s1;
            double isecPointY = y1 + v1 * s1;
            isec = new Vector2(isecPointX, isecPointY);
            return true;
        }

        public static bool Contains(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, 
                Vector2 point, double tolerance) {
            // Segments compare the helper's closest point with the point through VectorEqual. Rays
            // and infinite lines build a temporary Line and compare squared distance with
            // tolerance², so tolerance 0.1 accepts a squared distance up to 0.01.
            if (lineType == LineTypes.Segment) {
                double t = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPointParameterTo(
                (point - lineStart).DotProduct(lineDirection), lineDirection, lineType);

                return LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(lineStart + lineDirection * t, point, tolerance);
            } else {
                return new Line(lineStart, lineDirection, true, lineType).DistanceSquared(point) <= tolerance * tolerance;
            }
        }

        public static bool XValueIntersection(double xValue, double tolerance, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, ref Vector2 isec) {
            // A direction with no x component runs parallel to the vertical line x = xValue, so
            // there is no single crossing.
            if (System.Math.Abs(lineDirection.X1) < 1e-15) {
                return false;
            } else {
                // param is the line parameter at which x equals xValue: start x 1, direction x 2
                // and xValue 5 give param 2.
                double param = (xValue - lineStart.X1) / lineDirection.X1;

                // Both range tests scale param by |direction|² and compare with tolerance². For
                // direction (2,0) and tolerance 0.1, a ray accepts param ≥ −0.0025 and a segment
                // accepts param in [−0.0025, 1.0025]; type Line skips the tests.
                switch (lineType) {
                    case LineTypes.Ray:
                        if (param * lineDirection.NormSquared < (-tolerance * tolerance)) //Schon kleinere Parameter nahe am Null-Abstand?
                            return false;
                        break;
                    case LineTypes.Segment:
                        double dirnormsq = lineDirection.NormSquared;
                        double tolerancesq = (tolerance * tolerance);
                        double paramlen = param * dirnormsq;

                        if (paramlen < -tolerancesq || (paramlen - dirnormsq) > tolerancesq) //außerhalb des Längenbereichs des SegmentVectors
                            return false;
                        break;
                }

                // isec is written only on success, and its x is set to xValue exactly instead of
                // being recomputed.
                isec.X1 = xValue;
                isec.X2 = lineStart.X2 + lineDirection.X2 * param;
                return true;
            }
        }
            
        /// <summary>
        /// Mirrors XValueIntersection with the axes swapped: it needs a nonzero y component, solves
        /// for the parameter at which y equals yValue and applies the same range tests.
        /// </summary>
        public static bool YValueIntersection(double yValue, double tolerance, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, ref Vector2 isec) {
            if (System.Math.Abs(lineDirection.X2) < 1e-15) {
                return false;
            } else {
                double param = (yValue - lineStart.X2) / lineDirection.X2;

                switch (lineType) {
                    case LineTypes.Ray:
                        if (param * lineDirection.NormSquared < (-tolerance * tolerance)) //Schon kleinere Parameter nahe am Null-Abstand?
                            return false;
                        break;
                    case LineTypes.Segment:
                        double dirnormsq = lineDirection.NormSquared;
                        double tolerancesq = (tolerance * tolerance);
                        double paramlen = param * dirnormsq;

                        if (paramlen < -tolerancesq || (paramlen - dirnormsq) > tolerancesq) //außerhalb des Längenbereichs des SegmentVectors
                            return false;
                        break;
                }

                isec.X1 = lineStart.X1 + lineDirection.X1 * param;
                isec.X2 = yValue;
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Any object that is not a Line is unequal, and types must match exactly. Starts are
        /// compared by squared distance against the squared DistanceTolerance, direction lengths by
        /// absolute difference, and directions by angle against AngleTolerance.
        /// </summary>
        public override bool Equals(IGeometry other, Tolerances tolerances) {
            if (!(other is Line line)) {
                return false;
            }
            
            double tolerance = tolerances.DistanceTolerance * tolerances.DistanceTolerance;
            return line._type == _type && _start.DistanceSquared(line._start) <= tolerance &&
                       System.Math.Abs(_direction.Norm - line._direction.Norm) <= tolerances.DistanceTolerance &&
                       _direction.Angle(line._direction) <= tolerances.AngleTolerance;
        }
        
        #region Serialization

        /// <summary>
        /// The keys Start, Direction and Type must match those read in Activator.CreateObject; End
        /// is not stored because it follows from the other two.
        /// </summary>
        public override void Serialize(ISerializationData data) {
            data.AddValueType<Vector2>(_start, "Start");
            data.AddValueType<Vector2>(_direction, "Direction");
            data.AddValueType<LineTypes>(_type, "Type");
        }

        /// <summary>
        /// CreateObject rebuilds the line from the stored direction with vectorIsDirection true, so
        /// Direction is not misread as an end point.
        /// </summary>
        public class Activator : Geometry<Vector2>.Activator {
            public override bool CanFillProperties {
                get { return false; }
            }

            public override object CreateObject(IDeserializationData data) {
                Vector2 start = (Vector2)data.GetPropertyValue("Start"),
                        direction = (Vector2)data.GetPropertyValue("Direction");
                LineTypes type = (LineTypes)data.GetPropertyValue("Type");

                return new Line(start, direction, true, type);
            }
        }

        #endregion
		
		#region Snapping
		/// <summary>
		/// Start is always a snap corner. Only segments add End, the edge between the two and the
		/// midpoint as centre, because rays and lines have no finite end.
		/// </summary>
		public override void AddSnapData(SnapData<Vector2> snapData) {
			
			snapData.Corners.Add(Start);
            if (Type == LineTypes.Segment) {
			    Vector2 end = End;
			    snapData.Corners.Add(end);
			
			    snapData.Edges.Add(new PointTuple<Vector2>(Start, end));
                snapData.Center = Start + Direction / 2;
            }
		}
		#endregion
		#region BoundingBox
		
		/// <summary>
		/// Segments transform copies of their end points, leaving the line unchanged, and grow the
		/// box by both. Rays and lines overwrite both corners with the full Vector2 range,
		/// discarding whatever was accumulated before.
		/// </summary>
		public override void GrowBoundingBox(ref Vector2 minCorner, 
		                                     ref Vector2 maxCorner, ITransformation<Vector2, double>
                                                    transformation) {
			if (Type == LineTypes.Segment) {
                Vector2 start = Start;
                Vector2 end = End;
                if (transformation != null) {
                    transformation.TransformPoint(ref start);
                    transformation.TransformPoint(ref end);
                }
                Helper.Grow(start, ref minCorner, ref maxCorner);
                Helper.Grow(end, ref minCorner, ref maxCorner);
            } else {
                minCorner = Vector2.MinValue;
                maxCorner = Vector2.MaxValue;
            }
		}
	
		#endregion

        /// <summary>
        /// Feeds the raw bytes of start and direction, and the type narrowed to a short, into the
        /// hash.
        /// </summary>
        public override void FillGeometryHashCode(GeometryValueHash hash) {
            hash.ValueHashCodes.AddRange(_start.GetBytes());
            hash.ValueHashCodes.AddRange(_direction.GetBytes());
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes((short)_type));
        }

        /// <summary>
        /// Local copies are transformed, so the stored line is unchanged; the intersectable
        /// receives the world-space start and direction with the same type.
        /// </summary>
        public override IIntersectable<Vector2> CreateIntersectable(
                ITransformation<Vector2, double> transformation) {

            Vector2 lineStart = Start;
            Vector2 lineDirection = Direction;
            if (transformation != null) {
                transformation.TransformLine(ref lineStart, ref lineDirection);
            }
            return new LineIntersectable(lineStart, lineDirection, _type);
        }

        /// <summary>
        /// Direction is matched by its literal name because no property descriptor exists for it.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName) {
            return (propertyName == StartProperty.Name ||
                    propertyName == EndProperty.Name ||
                    propertyName == "Direction" ||
                    propertyName == TypeProperty.Name);
        }

        protected override void DoTransform(ITransformation<Vector2, double> transformation) {
            // Transforms start and direction in place; the type is left as it is, so a segment
            // stays a segment.
            transformation.TransformLine(ref _start, ref _direction);
        }        
    }
}
