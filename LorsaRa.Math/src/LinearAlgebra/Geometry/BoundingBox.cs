/*
 * Defines an abstract axis-aligned box, stored as a minimum and a maximum corner over a generic
 * double vector type. Subclasses supply the corners, intersection, inclusion and transformation
 * for a given dimension. Center, size and half-size are worked out from the two corners on every
 * read, and setting size or half-size grows the box evenly around its current center.
 * Serialization and value hashing write half-size and then position rather than the raw corners. A
 * nested Unset singleton stands for a box with no extent.
 */
using System;
using System.Collections.Generic;
 
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public abstract class BoundingBox<V>
        : IBoundingBox<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Base for deserialization activators: subclasses build the box in CreateObject, and
        /// because CanFillProperties is false, FillProperties throws NotImplementedException.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            public abstract object CreateObject( IDeserializationData data );

            public bool CanFillProperties { get { return false; } }
            public void FillProperties( IDeserializationData data, object item ) { throw new NotImplementedException(); }
        }


        /// <summary>
        /// Both corners are default(V) and Dimension reports -1, while each geometric member below
        /// throws NotImplementedException, so this box cannot be queried geometrically.
        /// </summary>
        public class Unset : BoundingBox<V>
        {
            /// <summary>
            /// Single shared instance, since the private constructor blocks any other.
            /// </summary>
            public static Unset Instance = new Unset();
            private Unset()
                : base(default(V), default(V))
            {
            }

            public override int Dimension { get { return -1; } }
            public override IBoundingSphere<V> BoundingSphere { get { throw new NotImplementedException(); } }
            public override V[] Corners { get { throw new NotImplementedException(); } }
            public override bool Intersects(V point, double tolerance) { throw new NotImplementedException(); }
            public override void IntersectionPoints(List<PointIntersection<V>> buffer, V lineStart, V lineEnd, LineTypes lineType, double tolerance) { throw new NotImplementedException(); }
            public override bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance) { throw new NotImplementedException(); }
            public override bool Intersects(IBoundingRegion<V> boundingRegion, double tolerance) { throw new NotImplementedException(); }
            public override void Include(IBoundingRegion<V> bounding) { throw new NotImplementedException(); }
            public override void Include(V point) { throw new NotImplementedException(); }
            public override void Transform(ITransformation<V, double> transformation) { throw new NotImplementedException(); }
            public override OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation) { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Public fields of a struct type, so vector methods called on them change this box
        /// directly, and the derived properties below read them fresh each time.
        /// </summary>
        public V MinCorner;
        public V MaxCorner;

        public abstract int Dimension { get; }

        /// <summary>
        /// Midpoint of the corners: MinCorner 0 and MaxCorner 4 give 2.
        /// </summary>
        public V Position { get { V position = MinCorner; position.Plus(MaxCorner); position.DivideBy(2); return position; } }
        /// <summary>
        /// The setter halves the value and assigns it to HalfSize, which keeps Position fixed.
        /// </summary>
        public V Size { get { V size = HalfSize; size.Product(2); return size; } set { value.DivideBy(2); HalfSize = value; } }
        /// <summary>
        /// The getter is MaxCorner minus Position. The setter grows the box by the difference from
        /// the current half-size: with corners 0 and 4 (half-size 2), setting 3 grows by 1 to give
        /// -1 and 5, with the center still 2.
        /// </summary>
        public V HalfSize { get { V halfSize = MaxCorner; halfSize.Minus(Position); return halfSize; } set { V hs = value;  hs.Minus(HalfSize); Grow(hs); } }

        public abstract IBoundingSphere<V> BoundingSphere { get; }

        public bool IsTransformable { get { return true; } }

        public string Name { get { return ResourceValue<string>.GetValue("BoundingBox");
            } }

        public abstract V[] Corners { get;  }

        /// <summary>
        /// Corners are position minus and plus halfSize: position 1 and halfSize 2 give corners -1
        /// and 3.
        /// </summary>
        protected BoundingBox(V position, V halfSize)
        {
            MinCorner = position;
            MaxCorner = position;

            MinCorner.Minus(halfSize);
            MaxCorner.Plus(halfSize);
        }

        protected BoundingBox()
        { }

        public IBoundingRegion<V> BoundingRegion {   get { return this;  } }
        IBoundingBox<V> IHaveBoundingRegion<V>.BoundingBox { get { return this;  } }

        public bool IsValid
        {
            get { return true; }
        }

        V IBoundingBox<V>.MinCorner { get  {  return MinCorner; } set  { MinCorner = value;  } }
        V IBoundingBox<V>.MaxCorner { get { return MaxCorner; } set { MaxCorner = value; } }

        /// <summary>
        /// Because V is a struct, the copy holds its own corner values, and changing it leaves this
        /// box unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as BoundingBox<V>;
        }


        /// <summary>
        /// Only another BoundingBox&lt;V&gt; can compare equal, and both of its corners must match
        /// within the distance tolerance.
        /// </summary>
        public bool Equals(IGeometry other, Tolerances tolerances)
        {
            BoundingBox<V> otherBox = other as BoundingBox<V>;
            if (otherBox == null)
                return false;

            return otherBox.MinCorner.VectorEqual(MinCorner, tolerances.DistanceTolerance) &&
                otherBox.MaxCorner.VectorEqual(MaxCorner, tolerances.DistanceTolerance);
        }

        public abstract bool Intersects(V point, double tolerance);
        public abstract void IntersectionPoints(List<PointIntersection<V>> buffer, V lineStart, V lineEnd, LineTypes lineType, double tolerance);
        public abstract bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance);
        public abstract bool Intersects(IBoundingRegion<V> box, double tolerance);
        public abstract void Include(IBoundingRegion<V> bounding);
        public abstract void Include(V point);
        public abstract void Transform(ITransformation<V, double> transformation);
        public abstract OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation);

        public void InvalidateCachedValues()
        {
            
        }

        /// <summary>
        /// With no transformation the corners are appended as returned. Otherwise TransformPoints
        /// changes the array from Corners in place before it is appended.
        /// </summary>
        public void AddBoundingBoxCorners(List<V> corners, ITransformation<V, double> transformation)
        {
            if (transformation == null)
            {
                corners.AddRange(this.Corners);
            }
            else
            {
                V[] boxCorners = Corners;
                transformation.TransformPoints(boxCorners);
                corners.AddRange(boxCorners);
            }
        }

        /// <summary>
        /// Half-size is written before position, and FillGeometryHashCode uses the same order.
        /// </summary>
        public void Serialize( ISerializationData data )
        {
            data.Add(HalfSize, "HalfSize", SerializationType.ValueType);
            data.Add(Position, "Position", SerializationType.ValueType);
        }

        public void FillGeometryHashCode( GeometryValueHash hash )
        {
            hash.ValueHashCodes.AddRange(HalfSize.GetBytes());
            hash.ValueHashCodes.AddRange(Position.GetBytes());
        }

        /// <summary>
        /// Builds a vector from halfGrow through Set and passes it to the vector overload.
        /// </summary>
        public void Grow(double halfGrow)
        {
            V v = new V();
            v.Set(halfGrow);
            Grow(v);
        }

        /// <summary>
        /// Each side moves outward by halfGrow, so the full size grows by twice that amount:
        /// corners 0 and 4 grown by 1 become -1 and 5. Negative values shrink the box.
        /// </summary>
        public void Grow( V halfGrow )
        {
            MaxCorner.Plus( halfGrow );
            MinCorner.Minus(halfGrow);
        }
    }
}
