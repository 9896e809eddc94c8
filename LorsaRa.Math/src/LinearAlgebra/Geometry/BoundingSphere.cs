/*
 * Keeps a sphere as a centre and diameter, and answers point, line and box tests by reducing each
 * to a distance check against radius plus tolerance. Include grows the sphere to hold points or
 * another region's box corners. Seal blocks later changes through the Position and Diameter
 * setters and Include(V), while Clone hands back an unsealed copy that can still be edited.
 * Subclasses supply the dimension, the box, transforms and line intersection points.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A bounding sphere (a circle in 2D): <see cref="Position"/> is the centre and <see cref="Diameter"/>
    /// the full width. A sealed sphere cannot be changed.
    /// </summary>
    public abstract class BoundingSphere<V> : IBoundingSphere<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// CanFillProperties is false and FillProperties throws, so a saved sphere must be built
        /// entirely inside CreateObject.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties { get { return false; } }

            public void FillProperties(IDeserializationData data, object item) { throw new NotSupportedException(); }
        }

        private V _position;
        private double _diameter;
        /// <summary>
        /// Starts false; only Seal sets it, and nothing here clears it on the same instance.
        /// </summary>
        private bool _isSealed;

        protected BoundingSphere(V position, double diameter)
        {
            _position = position;
            _diameter = diameter;
        }

        public V Position
        {
            get { return _position; }
            set { CheckNotSealed(); _position = value; }
        }

        public double Diameter
        {
            get { return _diameter; }
            set { CheckNotSealed(); _diameter = value; }
        }

        /// <summary>
        /// Derived on each call, so a diameter of 6 gives 3.
        /// </summary>
        public double Radius { get { return _diameter / 2; } }

        public bool IsSealed { get { return _isSealed; } }

        public abstract int Dimension { get; }

        public abstract IBoundingBox<V> BoundingBox { get; }

        public void Seal()
        {
            _isSealed = true;
        }

        private void CheckNotSealed()
        {
            if (_isSealed)
                throw new InvalidOperationException("The bounding sphere is sealed.");
        }

        public abstract void Transform(ITransformation<V, double> transformation);

        public abstract OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation);

        public abstract void IntersectionPoints(List<PointIntersection<V>> buffer, V lineStart, V lineDirection, LineTypes lineType, double tolerance);

        public bool Intersects(V point, double tolerance)
        {
            // Comparing squared distances avoids a square root: radius 2, tolerance 0.5 and a
            // point 2.4 away give 5.76 <= 6.25, a hit.
            double r = Radius + tolerance;
            return _position.DistanceSquared(point) <= r * r;
        }

        /// <summary>
        /// True when the nearest point of the line, ray or segment lies within the sphere.
        /// </summary>
        public bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance)
        {
            var toCenter = _position;
            toCenter.Minus(lineStart);
            double lengthSquared = lineDirection.NormSquared;
            // t projects the centre onto the line in units of lineDirection; a zero-length
            // direction gives t = 0, so only lineStart is tested.
            double t = lengthSquared == 0 ? 0 : toCenter.DotProduct(lineDirection) / lengthSquared;

            // A ray or segment is clamped at its start, and a segment also at t = 1, which is
            // lineStart plus lineDirection.
            if (lineType != LineTypes.Line && t < 0)
                t = 0;
            if (lineType == LineTypes.Segment && t > 1)
                t = 1;

            var closest = lineDirection;
            closest.Product(t);
            closest.Plus(lineStart);
            return Intersects(closest, tolerance);
        }

        /// <summary>
        /// True when the sphere reaches the bounding box of <paramref name="boundingRegion"/>.
        /// </summary>
        public bool Intersects(IBoundingRegion<V> boundingRegion, double tolerance)
        {
            var box = boundingRegion.BoundingBox;
            var closest = _position;

            // Clamping each coordinate of the centre into the box gives the box point nearest the
            // centre, so centre (5,0) and a box spanning x 0..2 give (2,0).
            for (int i = 0; i < closest.Dimension; i++)
                closest[i] = System.Math.Max(box.MinCorner[i], System.Math.Min(box.MaxCorner[i], closest[i]));

            return Intersects(closest, tolerance);
        }

        /// <summary>
        /// Grows the sphere just enough to hold <paramref name="point"/>, moving its centre towards it.
        /// </summary>
        public virtual void Include(V point)
        {
            CheckNotSealed();
            double distance = _position.Distance(point), radius = Radius;

            if (distance <= radius)
                return;

            // The new radius averages the old radius and the distance, keeping the far side of the
            // old sphere on the boundary: radius 1 and a point 3 away give radius 2 with the
            // centre moved 1 towards the point.
            double newRadius = (radius + distance) / 2;
            var shift = point;
            shift.Minus(_position);
            shift.Product((newRadius - radius) / distance);
            _position.Plus(shift);
            _diameter = newRadius * 2;
        }

        public virtual void Include(IBoundingRegion<V> bounding)
        {
            // Only the box corners are added one by one, so the result encloses the box rather
            // than the region's exact shape, and corner order can change it.
            foreach (var corner in bounding.BoundingBox.Corners)
                Include(corner);
        }

        public object Clone()
        {
            var clone = (BoundingSphere<V>)MemberwiseClone();
            // MemberwiseClone copies the seal flag, so it is cleared here.
            clone._isSealed = false;
            return clone;
        }

        public void Serialize(ISerializationData data)
        {
            // The seal flag is not written, so a reloaded sphere starts unsealed.
            data.AddValueType(_position, "Position");
            data.AddValueType(_diameter, "Diameter");
        }

        public override string ToString()
        {
            return string.Format("{0} ⌀ {1}", _position, _diameter);
        }
    }
}
