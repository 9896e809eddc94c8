/*
 * Represents a 2D box as a half size around the origin of a local frame plus a transformation that
 * places that frame in the world, so its local extent is [−HalfSize, HalfSize]. Point and line
 * queries first map their input back through the inverse transformation, reuse the axis-aligned
 * BoundingBox routines, and then map results forward again. Include grows the box in the local
 * frame and re-centres the frame while keeping its rotation. FromPoints builds a box from a point
 * list and, when exactly four points are given, guesses a rotation from the dominant edge
 * direction.
 */
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;


namespace LorsaRa.Math.LinearAlgebra.Geometry.D2 {
    public class OrientedBoundingBox : LorsaRa.Math.LinearAlgebra.Geometry.OrientedBoundingBox<Vector2> {
        public OrientedBoundingBox(Vector2 halfSize)
            : base(halfSize) { }

        public OrientedBoundingBox(Vector2 halfSize, ITransformation<Vector2, double> transformation)
            : base(halfSize, transformation) { }
        
        public OrientedBoundingBox(Vector2 position, Vector2 halfSize)
            : base(halfSize,
                MatrixD2.Translation(position)) { }

        public OrientedBoundingBox(Vector2 position, Vector2 halfSize, double angle)
            : base(halfSize, MatrixD2.Translation(position) *
                MatrixD2.Rotation(angle, position)) { }

        public override IBoundingSphere<Vector2> BoundingSphere {
            // The sphere is centred on Position with HalfSize.Norm·2 as its size argument, so half
            // size (3,4) gives 10.
            get { return new BoundingSphere(Position, HalfSize.Norm * 2); }  
        }
        
        public override int Dimension {
            get { return 2; }
        }

        public override Vector2[] Corners {
            get {
                return CreateCorners(HalfSize, Transformation);
            }
        }

        /// <summary>
        /// The other region's axis-aligned corners are mapped into this box's local
        /// frame. All four corners are transformed.
        /// </summary>
        public override void Include(IBoundingRegion<Vector2> bounding) {
            // A null region, or one without a bounding box, leaves this box unchanged.
            IBoundingBox<Vector2> boundingBox = bounding?.BoundingBox;
            if (boundingBox == null) {
                return;
            }
            Vector2 min = boundingBox.MinCorner;
            Vector2 max = boundingBox.MaxCorner;
            Vector2 minMax = new Vector2(min.X1, max.X2);
            Vector2 maxMin = new Vector2(max.X1, min.X2);
            MatrixD2 transform = Transformation.ToMatrixD2();
            MatrixD2 inverse = transform.Inverse;

            inverse.TransformPoint(ref min);
            inverse.TransformPoint(ref max);
            inverse.TransformPoint(ref minMax);
            inverse.TransformPoint(ref maxMin);
            
            // MinCorner and MaxCorner are combined with local-frame points here, so they act as
            // this box's local corners. All four mapped corners are needed because a rotation can
            // carry any of them to an extreme.
            Vector2 maxCorner = MaxCorner;
            Vector2 minCorner = MinCorner;
            Vector2.Max(ref maxCorner, max);
            Vector2.Max(ref maxCorner, min);
            Vector2.Max(ref maxCorner, minMax);
            Vector2.Max(ref maxCorner, maxMin);
            Vector2.Min(ref minCorner, min);
            Vector2.Min(ref minCorner, max);
            Vector2.Min(ref minCorner, minMax);
            Vector2.Min(ref minCorner, maxMin);
            
            // The new offset is the old transformation applied to the local centre (max + min)/2,
            // so the frame keeps its rotation and only its origin moves to the middle of the grown
            // box.
            HalfSize = (maxCorner - minCorner) / 2;
            transform.Offset = transform.TransformPoint((maxCorner + minCorner) / 2);
            Transformation = transform;
        }

        public override void Include(Vector2 point) {
            MatrixD2 transform = Transformation.ToMatrixD2();

            transform.Inverse.TransformPoint(ref point);

            Vector2 maxCorner = MaxCorner;
            Vector2 minCorner = MinCorner;
            Vector2.Max(ref maxCorner, point);
            Vector2.Min(ref minCorner, point);

            // Local corners (−1,−1) and (1,1) with a point mapping to (3,0) give half size (2,1)
            // and a new origin at the old frame's local (1,0).
            HalfSize = (maxCorner - minCorner) / 2;
            transform.Offset = transform.TransformPoint((maxCorner + minCorner) / 2);
            Transformation = transform;
        }

        public static OrientedBoundingBox FromPoints(System.Collections.Generic.IList<Vector2> points) {
            double rotation = 0;

            // Only exactly four points trigger rotation detection; any other count gives an
            // axis-aligned box.
            if (points.Count == 4) {
                // The copy keeps the caller's list from being reordered by Swap or rotated by
                // TransformPoints; other counts never reach those steps because rotation stays 0.
                points = new System.Collections.Generic.List<Vector2>(points);
                // It seems that there are 4 points closed to a box -> Try to find orientation
                if (!Triangle.IsClockwise(points[0], points[1], points[2]).Equals(Triangle.IsClockwise(points[2], points[3], points[0]))) {
                    points.Swap(2, 3);
                }
                rotation = FindProbableRotation(points);
            }

            BoundingBox boundingBox = BoundingBox.FromPoints(points);
            if (boundingBox == null) {
                return null;
            }
            // A rotation of exactly 0, which includes the near-axis angles that
            // FindProbableRotation maps to 0, keeps the first axis-aligned box.
            if (rotation == 0) {
                return new OrientedBoundingBox(boundingBox.Position, boundingBox.HalfSize);
            }

            rotation = AngleHelper.NormalizeToPiHalf(rotation);
            
            // Rotating the points by −rotation about the first box's centre aligns them with the
            // axes, so the second box supplies the half size for the rotated box.
            MatrixD2.Rotation(-rotation, boundingBox.Position).TransformPoints(points);
            
            boundingBox = BoundingBox.FromPoints(points);
            if (boundingBox == null) {
                return null;
            }
            return new OrientedBoundingBox(boundingBox.Position, boundingBox.HalfSize, rotation);
        }

        public static Vector2[] CreateCorners(Vector2 halfSize, ITransformation<Vector2, double> transformation) {
            // The corners run (−x,−y), (x,−y), (x,y), (−x,y), so consecutive entries share an
            // edge; Intersects(IBoundingRegion) relies on this order.
            Vector2[] corners = new Vector2[]{ new Vector2(-halfSize.X1, -halfSize.X2), new Vector2(halfSize.X1, -halfSize.X2),
                new Vector2(halfSize.X1, halfSize.X2), new Vector2(-halfSize.X1, halfSize.X2)};
            if (transformation != null) {
                transformation.TransformPoints(corners);
            }
            return corners;
        }

        /// <summary>
        /// Walks the points as a closed polygon, groups edges whose direction lies within 2° of a
        /// group's angle, and sums the group lengths. Null input, fewer than two points, or only
        /// zero-length edges give 0.
        /// </summary>
        public static double FindProbableRotation(System.Collections.Generic.IList<Vector2> points) {
            if (points == null || points.Count < 2) {
                return 0;
            }

            double diff = AngleHelper.DegreeToRadian(2);

            var angleSum = new System.Collections.Generic.List<AngleMapItem>();
            for (int i = 0; i < points.Count; i++) {
                Vector2 dir;
                if (i < points.Count - 1) {
                    dir = points[i+1] - points[i];
                } else {
                    dir = points[0] - points[i];
                }
                if (dir.IsZero) {
                    continue;
                }
                double angle = AngleHelper.NormalizeToPiHalf(dir.Angle(Vector2.E1));
                if (dir.DotProduct(Vector2.E2) < 0) {
                    angle = (2 * System.Math.PI) - angle; // Convert it to radian 0-360
                }

                // Matching is against each group's stored angle, which stays the angle of its
                // first edge; later edges only add length.
                AngleMapItem item = angleSum.FirstOrDefault(am =>
                    System.Math.Abs(am.Angle - angle) < diff);
                if (TypeHelper.IsNull(item)) {
                    angleSum.Add(new AngleMapItem() { Angle = angle, Length = dir.Norm });
                } else {
                    item.Length += dir.Norm;
                }
            }

            if (angleSum.Count == 0) {
                return 0;
            }

            double maxlength = angleSum.Max<AngleMapItem>(am => am.Length);
            // Ties in total length go to the group found first.
            AngleMapItem maxAngle = angleSum.First(am => am.Length == maxlength);
            // Angles within 2° of a multiple of 90° count as axis-aligned and return 0. For 30°
            // (0.5236 rad), (0.5236 + 0.0349) mod 1.5708 = 0.5585 > 0.0698, so 0.5236 is returned;
            // 89° gives 0.0174 and returns 0.
            if ((maxAngle.Angle + diff) % (System.Math.PI/2) >
                    diff*2) {
                return maxAngle.Angle;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// The line is moved into the local frame and intersected with the origin-centred box. Only
        /// entries added from index start onward are transformed back, so earlier buffer contents
        /// stay untouched.
        /// </summary>
        public override void IntersectionPoints(System.Collections.Generic.List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance) {
            if (Transformation != null) {
                Transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
            }
            int start = buffer.Count;
            BoundingBox.IntersectionPoints(Vector2.Zero, HalfSize, buffer, lineStart, lineDirection, lineType, tolerance);
            if (Transformation != null) {
                for (int i = start; i < buffer.Count; i++) {                    
                    buffer[i] = buffer[i].Transform(Transformation);
                }
            }
        }

        public override bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType) {
            // Uses a tolerance of 0.
            return Intersects(lineStart, lineDirection, lineType, 0);
        }

        public override bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance) {
            if (Transformation != null) {
                Transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
            }
            // Tests against MinCorner and MaxCorner in the local frame after the inverse mapping.
            return BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, MinCorner, MaxCorner, tolerance);
        }

        /// <summary>
        /// Compound regions are asked to run the test against this box instead. Otherwise the box
        /// overlaps the region if any edge crosses it, if the region contains corner 0 (box inside
        /// region), or if this box contains the region's centre (region inside box).
        /// </summary>
        public override bool Intersects(IBoundingRegion<Vector2> boundingRegion, double tolerance) {
            if (boundingRegion is LorsaRa.Math.LinearAlgebra.Geometry.CompoundBoundingRegion<Vector2>) {
                return boundingRegion.Intersects(this, tolerance);
            }
            Vector2[] corners = Corners;
            for (int i = 0; i < corners.Length - 1; i++) {
                if (boundingRegion.Intersects(corners[i], corners[i+1] - corners[i], LineTypes.Segment, tolerance)) {
                    return true;
                }
            }
            // This is the closing edge, from corner 0 to corner 3.
            if (boundingRegion.Intersects(corners[0], corners[corners.Length-1] - corners[0],
                                        LineTypes.Segment, tolerance)) {
                return true;
            }
            if (boundingRegion.Intersects(corners[0], tolerance)) {
                return true;
            }
            if (boundingRegion is BoundingBox) {
                return Intersects((boundingRegion as BoundingBox).Position, tolerance);
            } else if (boundingRegion is OrientedBoundingBox) {
                return Intersects((boundingRegion as OrientedBoundingBox).Position, tolerance);
            } else {
                return Intersects(boundingRegion.BoundingBox.Position, tolerance);
            }
        }

        public override bool Intersects(Vector2 point, double tolerance) {
            if (Transformation != null) {
                Transformation.Inverse.TransformPoint(ref point);
            }
            
            Vector2 abs = point;
            abs.Abs();
            // With half size (2,1) and tolerance 0.1, the local point (−2.05,0.5) has absolute
            // value (2.05,0.5), which lies within (2.1,1.1), so it counts as inside.
            return abs.X1 <= HalfSize.X1 + tolerance && abs.X2 <= HalfSize.X2 + tolerance;
        }

        protected override IBoundingBox<Vector2> CreateBoundingBox() {
            // The axis-aligned bounds are taken from the four world-space corners.
            return BoundingBox.FromPoints(Corners);
        }

        /// <summary>
        /// Applies the same half-size test as Intersects(point), for a point already in the local
        /// frame.
        /// </summary>
        private bool ContainsWithoutTransformation(Vector2 point, double tolerance) {
            Vector2 abs = point;
            abs.Abs();
            return abs.X1 <= HalfSize.X1 + tolerance && abs.X2 <= HalfSize.X2 + tolerance;
        }

        /// <summary>
        /// This is a class rather than a struct, so item.Length += in FindProbableRotation updates
        /// the entry held in the list.
        /// </summary>
        class AngleMapItem {

            public double Angle { get; set; }
            public double Length { get; set; }
        }
    }
}
