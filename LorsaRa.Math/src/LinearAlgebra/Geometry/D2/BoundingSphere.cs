/*
 * Represents a two-dimensional bounding circle kept as a centre and a diameter. It converts to an
 * enclosing axis-aligned square or oriented box, moves and rescales under a transformation, and
 * finds where a line, ray or segment crosses its rim. It can be built around a point set or
 * rebuilt from deserialized Position and Diameter, but it cannot be grown by including points or
 * regions.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LA = LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class BoundingSphere : BoundingSphere<Vector2>, ILineIntersectable<Vector2>
    {
        public static readonly BoundingSphere Infinite;
        public static readonly BoundingSphere Empty;

        /// <summary>
        /// Both shared instances are built here so that Empty can be sealed right after
        /// construction.
        /// </summary>
        static BoundingSphere()
        {
            Infinite = new InfiniteSphere();
            Empty = new BoundingSphere(Vector2.Zero, 0);
            Empty.Seal();
        }

        public BoundingSphere(Vector2 position, double diameter)
            : base(position, diameter)
        {

        }

        public override IBoundingBox<Vector2> BoundingBox
        {
            get
            {
                // The square's half size equals the radius on both axes, so it touches the circle
                // at four points.
                return new BoundingBox(Position, new Vector2(Diameter / 2d));
            }
        }

        public override int Dimension
        {
            get
            {
                return 2;
            }
        }

        public override void Include(IBoundingRegion<Vector2> bounding)
        {
            // Growing is not supported; regions and points alike raise NotSupportedException.
            throw new NotSupportedException();
        }

        public override void Include(Vector2 point)
        {
            throw new NotSupportedException();
        }



        public override void Transform(ITransformation<Vector2, double> transformation)
        {
            // Position moves as a point, so translation applies to it, while the size below uses
            // only TransformVector.
            Position = transformation.TransformPoint(Position);

            // The diameter is scaled by the largest stretch of the linear part, taken from the
            // transformed basis vectors as the largest singular value.
            Vector2 e1 = transformation.TransformVector(Vector2.E1);
            Vector2 e2 = transformation.TransformVector(Vector2.E2);
            // sum is the squared Frobenius norm of the linear part and det its determinant; the
            // largest squared singular value is (sum + sqrt(sum² - 4 det²)) / 2. For a scale of 2
            // on X and 3 on Y: sum 13, det 6, disc 5, giving a factor of sqrt(9) = 3.
            double sum = (e1.X1 * e1.X1) + (e1.X2 * e1.X2) + (e2.X1 * e2.X1) + (e2.X2 * e2.X2);
            double det = (e1.X1 * e2.X2) - (e1.X2 * e2.X1);
            // sum² - 4 det² equals the squared difference of the two squared singular values, so
            // only rounding can make it negative, and Max clamps that to zero.
            double disc = System.Math.Sqrt(System.Math.Max(0d, (sum * sum) - (4d * det * det)));

            // A uniform scale s multiplies the diameter by |s|, and a rotation leaves it
            // unchanged.
            Diameter *= System.Math.Sqrt((sum + disc) / 2d);
        }

        /// <summary>
        /// Solves |d + t v| = r for t, where d is the start relative to the centre and v is the
        /// direction; a acts as a second radius equal to r. Pp is r²|v|² minus the squared cross
        /// product of d and v, which is the quarter discriminant, so it is negative when the line
        /// misses.
        /// </summary>
        public override void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            double r = Diameter / 2d;
            double a = r;
            double dx = lineStart.X1 - Position.X1;
            double dy = lineStart.X2 - Position.X2;
            double vx = lineDirection.X1;
            double vy = lineDirection.X2;
            double dx2 = dx * dx;
            double vy2 = vy * vy;
            double a2 = a * a;
            double dy2 = dy * dy;
            double vx2 = vx * vx;
            double r2 = r * r;
            double vxdx = dx * vx;
            double vydy = dy * vy;
            double del = (a2 * vy2) + (r2 * vx2);
            double Pp = -(dx2 * vy2) + (2 * vxdx * vydy) - (dy2 * vx2) + (del);

            if (Pp >= 0)
            {
                Pp = System.Math.Sqrt(Pp);

                double[] t;
                // Each root is t = (±sqrt(Pp) - d·v) / |v|², the common r² factor cancelling; a
                // zero Pp means the line is tangent and yields one point. Example: unit circle at
                // the origin, start (-2, 0), direction (1, 0): Pp is 1 and t is 3 and 1, giving
                // (1, 0) and (-1, 0).
                if (Pp != 0)
                {
                    t = new double[]
                    {
                        (-(-(a * r * Pp) + (a2 * vydy) + (r2 * vxdx))) / (del),
                        (-((a * r * Pp) + (a2 * vydy) + (r2 * vxdx))) / (del),
                    };
                }
                else
                {
                    t = new double[]
                    {
                        (-(-(a * r * Pp) + (a2 * vydy) + (r2 * vxdx))) / (del),
                    };
                }

                // Roots outside t >= 0 for a Ray or [0, 1] for a Segment are dropped; a Line keeps
                // every root.
                foreach (double key in t)
                {
                    if (lineType == LineTypes.Ray)
                    {
                        if (key < 0)
                        {
                            continue;
                        }
                    }
                    else if (lineType == LineTypes.Segment)
                    {
                        if (key < 0 || key > 1)
                        {
                            continue;
                        }
                    }

                    double px = dx + vx * key;
                    double py = dy + vy * key;

                    Vector2 point = Position + new Vector2(px, py);
                    // The normal is the outward radial direction from the centre to the hit.
                    Vector2 normal = new Vector2(px, py).Normalized;

                    buffer.Add(new PointIntersection<Vector2>(point, normal));
                }
            }
        }

        public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBox(ITransformation<Vector2, double> transformation)
        {
            // The transformation is not applied; the result is the axis-aligned square around the
            // circle.
            return new OrientedBoundingBox(Position, new Vector2(Diameter / 2d));
        }

        public static BoundingSphere FromPoints(IList<Vector2> points)
        {
            if (points.IsNullOrEmpty())
            {
                return null;
            }

            Vector2 center = LinearAlgebra.Helper.GeometricCenter(points);
            // The value passed on is a diameter: twice the computed radius about the points'
            // geometric centre.
            double radius = LinearAlgebra.Helper.ComputeRadius(points, center) * 2d;

            return new BoundingSphere(center, radius);
        }

        public new class Activator : BoundingSphere<Vector2>.Activator
        {
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                Vector2 position = (Vector2)data.GetPropertyValue("Position");
                double diameter = (double)data.GetPropertyValue("Diameter");

                return new BoundingSphere(position, diameter);
            }
        }

        private class InfiniteSphere : BoundingSphere
        {
            /// <summary>
            /// A double.MaxValue diameter at the origin, sealed at construction, with Transform
            /// ignored so that it never changes.
            /// </summary>
            public InfiniteSphere() : base(Vector2.Zero, double.MaxValue)
            {
                Seal();
            }

            public override void Transform(ITransformation<Vector2, double> transformation)
            {
                return;
            }
        }
    }
}
