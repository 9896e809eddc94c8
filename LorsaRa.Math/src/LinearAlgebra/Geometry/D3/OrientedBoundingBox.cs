/*
 * Models a 3D box as a symmetric extent, HalfSize, around the origin of its own frame, which
 * Transformation places in world space. Point, line and plane queries first carry their input into
 * that local frame with Transformation.Inverse. They then test it against the axis-aligned range
 * from -HalfSize to HalfSize, or against the local MinCorner and MaxCorner, and map any produced
 * hits back through Transformation. Both Include methods widen the local range and keep the
 * frame's orientation. They then move the frame's offset so the grown box is again centred on the
 * local origin. Overlap with another region is decided by testing segments between corners of each
 * box against the other.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using System;
    using System.Collections.Generic;
    using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
    
    public class OrientedBoundingBox : Geometry.OrientedBoundingBox<Vector3>, IBoundingRegion
    {
        /// <summary>
        /// Returns the box itself, so no separate region object exists.
        /// </summary>
        public IBoundingRegion BoundingRegion
        {
            get
            {
                return this;
            }
        }

        public override IBoundingSphere<Vector3> BoundingSphere
        {
            get
            {
                // A new sphere is built on each read, centred on Position, with a second argument
                // of twice the half-diagonal length; a half size of (1,2,2) has Norm 3, giving 6.
                return new BoundingSphere(Position, HalfSize.Norm * 2.0);
            }
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        public override Vector3[] Corners
        {
            get
            {
                // Recomputed on each read from HalfSize and Transformation, so the corners are in
                // world space.
                return CreateCorners(HalfSize, Transformation);
            }
        }

        public IEnumerable<Plane> Planes
        {
            get 
            {
                // The six face planes come in local coordinates only; Transformation is not
                // applied. Each normal points outward: normal (0,-1,0) with d = -X2 gives -y - X2
                // = 0, the face y = -X2. The order is the two Y faces, then X, then Z.
                Vector3 halfSize = HalfSize;
                yield return new Plane(new Vector3(0, 1, 0), -halfSize.X2);
                yield return new Plane(new Vector3(0, -1, 0), -halfSize.X2);

                yield return new Plane(new Vector3(1, 0, 0), -halfSize.X1);
                yield return new Plane(new Vector3(-1, 0, 0), -halfSize.X1);
                yield return new Plane(new Vector3(0, 0, 1), -halfSize.X3);
                yield return new Plane(new Vector3(0, 0, -1), -halfSize.X3);
            }
        }
        
        public OrientedBoundingBox(Vector3 halfSize) : base(halfSize)
        {
        }

        public OrientedBoundingBox(Vector3 halfSize, ITransformation<Vector3, double> transformation)
            : base(halfSize, transformation)
        {
        }

        /// <summary>
        /// Places an unrotated box with its centre at position.
        /// </summary>
        public OrientedBoundingBox(Vector3 position, Vector3 halfSize)
            : base(halfSize, MatrixD3.Translation(position))
        {
        }

        public override bool Intersects(Vector3 point, double tolerance)
        {
            // A null Transformation means the local frame is world space. point is a by-value
            // copy, so moving it into the local frame does not affect the caller.
            if(Transformation != null)
            {
                Transformation.Inverse.TransformPoint(ref point);
            }

            Vector3 v = point;
            // Absolute values fold all eight octants onto one test; with half size (1,1,1), local
            // point (-1.05,0,0) and tolerance 0.1, 1.05 <= 1.1, so it counts as inside.
            v.Abs();

            return v.X1 <= HalfSize.X1 + tolerance && v.X2 <= HalfSize.X2 + tolerance && v.X3 <= HalfSize.X3 + tolerance;
        }

        public override void Include(IBoundingRegion<Vector3> bounding)
        {
            // A null region, or a region without a bounding box, leaves this box unchanged.
            IBoundingBox<Vector3> boundingBox = bounding != null ? bounding.BoundingBox : null;
            if(boundingBox == null)
            {
                return;
            }
            Vector3 minCorner = boundingBox.MinCorner;
            Vector3 maxCorner = boundingBox.MaxCorner;

            MatrixD3 origin = LinearAlgebra.Helper.ToMatrixD3(Transformation);
            // The region's axis-aligned box is turned back into its eight world corners so each
            // can be carried into this box's local frame.
            Vector3[] regionCorners = BoundingBox.CreateCorners((minCorner + maxCorner) / 2.0, (maxCorner - minCorner) / 2.0);
            var inverse = origin.Inverse;

            Vector3 newMax = MaxCorner;
            Vector3 newMin = MinCorner;

            // All eight corners of the region are folded into both Max and Min because the inverse
            // transform can rotate them so that any corner is the largest on an axis.
            for (int i = 0; i < regionCorners.Length; i++)
            {
                inverse.TransformPoint(ref regionCorners[i]);
                Vector3.Max(ref newMax, regionCorners[i]);
                Vector3.Min(ref newMin, regionCorners[i]);
            }

            HalfSize = (newMax - newMin) / 2.0;

            // After growth the local range is usually off-centre. The new centre is mapped to
            // world space while origin still holds the old offset, and then becomes the offset, so
            // HalfSize stays symmetric.
            origin.Offset = origin.TransformPoint((newMax + newMin) / 2.0);

            // Every entry of origin except Offset is kept, so the box's orientation does not
            // change.
            Transformation = origin;
        }

        public override void Include(Vector3 point)
        {
            var origin = LinearAlgebra.Helper.ToMatrixD3(Transformation);
            // The point is taken into the current local frame before the local corner range is
            // widened.
            origin.Inverse.TransformPoint(ref point);

            Vector3 newMax = MaxCorner;
            Vector3 newMin = MinCorner;
            
            Vector3.Max(ref newMax, point);
            Vector3.Min(ref newMin, point);

            // Example: local range (-1,-1,-1)..(1,1,1) taking local point (3,0,0) gives max
            // (3,1,1), half size (2,1,1) and local centre (1,0,0), which becomes the new world
            // offset.
            HalfSize = (newMax - newMin) / 2.0;

            origin.Offset = origin.TransformPoint((newMax + newMin)/2.0);

            Transformation = origin;
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            if (Transformation != null)
            {
                // The plane equation is rewritten into the local frame so it can be tested against
                // the axis-aligned local corners.
                Plane.Transform(Transformation.Inverse, ref normal, ref d);
            }
            Vector3 vMin = MinCorner;
            Vector3 vMax = MaxCorner;
            Vector3 point1 = vMin;
            Vector3 point2 = vMax;
            // Per axis, point1 takes the coordinate that maximises the dot product with the normal
            // and point2 the one that minimises it, giving the corners farthest along and against
            // the normal; a zero component sends max to point1.
            if (normal.X1 >= 0)
            {
                point1.X1 = vMax.X1;
                point2.X1 = vMin.X1;
            }
            if (normal.X2 >= 0)
            {
                point1.X2 = vMax.X2;
                point2.X2 = vMin.X2;
            }
            if (normal.X3 >= 0)
            {
                point1.X3 = vMax.X3;
                point2.X3 = vMin.X3;
            }
            var intersection1 = Plane.Intersection(normal, d, point1, tolerance);
            var intersection2 = Plane.Intersection(normal, d, point2, tolerance);
            // If the two extreme corners fall in different classes, the plane cuts or touches the
            // box. Example: normal (1,0,0), d 0 and half size 1 put point1 at x=1 on FrontSide and
            // point2 at x=-1 on BackSide, giving Intersects. Otherwise both share one result,
            // which is returned.
            if (intersection1 != intersection2)
            {
                return PlaneIntersection.Intersects;
            }
            return intersection1;
        }
        
        public static Vector3[] CreateCorners(Vector3 halfSize, ITransformation<Vector3, double> transformation)
        {
            // Corners start around the local origin; then transformation, when given, moves them
            // in place into world space.
            Vector3[] corners = BoundingBox.CreateCorners(Vector3.Zero, halfSize);
            if (transformation != null)
            {
                transformation.TransformPoints(corners);
            }
            return corners;
        }

        public override void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            if (Transformation != null)
            {
                Transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
            }

            // Only entries added by this call are mapped back to world space later, leaving the
            // caller's earlier entries alone.
            int bufferCount = buffer.Count;

            Vector3 intersection = Vector3.Zero;
            Vector3 min = MinCorner;
            Vector3 max = MaxCorner;

            // A hit with one of the six local face planes is kept only if it lies within the local
            // extent plus tolerance, and its reported normal is that face's outward axis. A line
            // through an edge or corner can add more than one entry for the same spot.
            if (Plane.Plane23Intersection(max.X1, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E1));
            }
            if (Plane.Plane23Intersection(min.X1, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E1Negated));
            }
            if (Plane.Plane31Intersection(max.X2, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E2));
            }
            if (Plane.Plane31Intersection(min.X2, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E2Negated));
            }
            if (Plane.Plane12Intersection(max.X3, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E3));
            }
            if (Plane.Plane12Intersection(min.X3, lineStart, lineDirection, lineType, ref intersection) && ContainsWithoutTransformation(intersection, tolerance))
            {
                buffer.Add(new PointIntersection<Vector3>(intersection, Vector3.E3Negated));
            }
            if (Transformation != null)
            {
                for(int i = bufferCount; i < buffer.Count; i++)
                {
                    // Each local hit is passed through PointIntersection.Transform with
                    // Transformation to bring it back to world space.
                    buffer[i] = buffer[i].Transform(Transformation);
                }
            }
        }

        public override bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            if (Transformation != null)
            {
                Transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);
            }

            Vector3 hs = HalfSize;
            // The local box spans -HalfSize to HalfSize, passed as min and max to the axis-aligned
            // line test.
            Vector3 nhs = HalfSize;
            nhs.Negate();
            return BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref nhs, ref hs, tolerance);
        }

        public override bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType)
        {
            return Intersects(lineStart, lineDirection, lineType, 0);
        }

        public override bool Intersects(IBoundingRegion<Vector3> boundingRegion, double tolerance)
        {
            // Compound regions answer from their own side, so this box's segment tests never
            // handle one directly.
            if (boundingRegion is CompoundBoundingRegion<Vector3>)
                return boundingRegion.Intersects(this, tolerance);

            // Segments between corner pairs are tested against the region: consecutive pairs 0-1
            // to 6-7, pairs i to i+4 for i from 0 to 3, plus 0-3 and 4-7, thirteen in all.
            Vector3[] corners = Corners;
            for (int i = 0; i < corners.Length - 1; i++)
                if (boundingRegion.Intersects(corners[i], corners[i + 1] - corners[i], LineTypes.Segment, tolerance))
                    return true;
            for (int i = 0; i < corners.Length / 2; i++)
                if (boundingRegion.Intersects(corners[i], corners[i + 4] - corners[i], LineTypes.Segment, tolerance))
                    return true;
            if (boundingRegion.Intersects(corners[0], corners[3] - corners[0], LineTypes.Segment, tolerance))
                return true;
            if (boundingRegion.Intersects(corners[4], corners[7] - corners[4], LineTypes.Segment, tolerance))
                return true;
            // Testing corner 0 as a point catches overlap that the segment tests miss, such as
            // this box lying within the region.
            if (boundingRegion.Intersects(corners[0], tolerance))
                return true;
            // For another oriented box, the same thirteen segments of that box are also tested
            // against this one, in the reverse role.
            if (boundingRegion is OrientedBoundingBox)
            {
                corners = ((boundingRegion as OrientedBoundingBox)).Corners;
                for (int i = 0; i < corners.Length - 1; i++)
                    if (Intersects(corners[i], corners[i + 1] - corners[i], LineTypes.Segment, tolerance))
                        return true;
                if (Intersects(corners[0], corners[3] - corners[0], LineTypes.Segment, tolerance))
                    return true;
                if (Intersects(corners[4], corners[7] - corners[4], LineTypes.Segment, tolerance))
                    return true;
                for (int i = 0; i < corners.Length / 2; i++)
                    if (Intersects(corners[i], corners[i + 4] - corners[i], LineTypes.Segment, tolerance))
                        return true;
            }
            return false;
        }

        protected override IBoundingBox<Vector3> CreateBoundingBox()
        {
            // The world axis-aligned box is built from the transformed corners.
            return LorsaRa.Math.LinearAlgebra.Geometry.D3.BoundingBox.FromPoints(Corners);
        }

        bool ContainsWithoutTransformation(Vector3 point, double tolerance)
        {
            // Same test as Intersects(point, tolerance) but without the inverse transform, for
            // points already in the local frame, such as the hits in IntersectionPoints.
            Vector3 v = point;
            v.Abs();

            return v.X1 <= HalfSize.X1 + tolerance && v.X2 <= HalfSize.X2 + tolerance && v.X3 <= HalfSize.X3 + tolerance;
        }
    }
}
