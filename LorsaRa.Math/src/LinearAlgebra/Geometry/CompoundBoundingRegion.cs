using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Contains multiple children and gives certain guarantees. Normally this bounding region contains anywhere between 1 to n children
    /// but it can be made sure that there a n children.
    /// </summary>
    /// <typeparam name="V">The type of the values.</typeparam>
    public abstract class CompoundBoundingRegion<V> : IBoundingRegion<V> where V : struct, IVector<V, Double>
    {
        public CompoundBoundingRegion()
        {
            _children = new List<IBoundingRegion<V>>();
        }

        private IList<IBoundingRegion<V>> _children;
        private bool _isSealed;

        #region Serialization

        public abstract class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public void FillProperties(IDeserializationData data, Object item)
            {
                // Children are added to the list already created by the constructor, so they are
                // appended after any existing children.
                var c = item as CompoundBoundingRegion<V>;
                var children = data.GetPropertyValue("Children") as IEnumerable<IBoundingRegion<V>>;
                if (!children.IsNullOrEmpty())
                    c.Children.Add(children);

                // The sealed flag is restored last so adding children is not affected by it.
                c._isSealed = (Boolean)data.GetPropertyValue("IsSealed");
            }

            public abstract object CreateObject(IDeserializationData data);
        }

        #endregion

        #region IBoundingRegion

        /// <summary>
        /// Creates an oriented bounding box using the given transformation.
        /// </summary>
        /// <param name="transformation">The transformation to transform the geometry to create the bounding region from.</param>
        /// <returns>The created bounding region.</returns>
        public abstract OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation);

        public IBoundingBox<V> BoundingBox
        {
            get
            {
                // An empty compound has no bounding box and callers receive null.
                if (Children.Count == 0)
                    return null;

                var first = Children[0];
                // The first child's box is cloned so Include does not grow the child's own
                // bounding box.
                var bs = (first.BoundingBox.Clone() as IBoundingBox<V>);

                // The first child is skipped by reference because its box is already the start
                // value.
                foreach (var item in Children)
                    if (item != first)
                        bs.Include(item.BoundingBox);

                return bs;
            }
        }

        public bool IsTransformable
        {
            get { return !_isSealed; }
        }

        /// <summary>
        /// Returns the dimension of the space of which this geometry is part of (the entries of the transformation matrix etc.).
        /// E.g. all geometry of a space of a AffineTransformation4D have the dimension 4.
        /// </summary>
        public int Dimension
        {
            get
            {
                V v = new V();
                return v.Dimension;
            }
        }

        public string Name
        {
            get { return ResourceValue<String>.GetValue("CompoundBoundingRegion"); }
        }

        /// <summary>
        /// Creates a bounding box around the given point.
        /// </summary>
        protected abstract IBoundingRegion<V> CreateBoundingBox(V point);

        public IList<IBoundingRegion<V>> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// See <see cref="IBoundingRegion{V}.IsSealed"/>.
        /// </summary>
        public bool IsSealed
        {
            get { return _isSealed; }
        }

        public bool IsValid { get { return _children.Count > 0; } }

        public void Seal()
        {
            _isSealed = true;
        }

        public bool Intersects(V point, double tolerance)
        {
            for (int i = 0; i < _children.Count; i++)
                if (_children[i].Intersects(point, tolerance))
                    return true;

            return false;
        }

        public void Include(IBoundingRegion<V> bounding)
        {
            _children.Add(bounding);
        }

        /// <summary>
        /// Enlarges the bounding in a way that it also contains the given point.
        /// </summary>
        /// <param name="point">The point to enlarge the bounding with.</param>
        public void Include(V point)
        {
            _children.Add(CreateBoundingBox(point));
        }

        public Object Clone()
        {
            // MemberwiseClone would share the child list, so a new list is set; the copy starts
            // unsealed so it can be transformed.
            var b = (this.MemberwiseClone() as CompoundBoundingRegion<V>);
            b._children = _children.Clone();
            b._isSealed = false;
            return b;
        }

        public bool Equals(IGeometry other)
        {
            var b = other as CompoundBoundingRegion<V>;
            if (b == null)
                return false;

            // Equality is ordered: the same children in a different order compare unequal.
            if (_children.Count != b._children.Count)
                return false;

            for (int i = 0; i < _children.Count; i++)
            {
                var c1 = _children[i];
                var c2 = b._children[i];
                if (!c1.Equals(c2))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Transforms this geometry object by the given transformation.
        /// </summary>
        /// <param name="transformation">The transformation to transform the geometry with.</param>
        public void Transform(ITransformation<V, double> transformation)
        {
            for (int i = 0; i < _children.Count; i++)
                _children[i].Transform(transformation);
        }

        public IBoundingBox<V> GetBoundingBox(ITransformation<V, double> transformation)
        {
            // Null when there are no children, since BoundingBox is then null.
            return Helper.TransformClone<IBoundingBox<V>, V>(BoundingBox, transformation);
        }

        public void AddBoundingBoxCorners(List<V> corners, ITransformation<V, double> transformation)
        {
            var box = BoundingBox;
            if (box == null)
                return;

            V[] boxCorners = (V[])box.Corners.Clone();
            transformation?.TransformPoints(boxCorners);
            corners.AddRange(boxCorners);
        }

        /// <summary>
        /// Nothing is cached here; BoundingBox is recomputed from the children on every read.
        /// </summary>
        public void InvalidateCachedValues()
        {
        }

        public void Serialize(ISerializationData data)
        {
            // Children are stored as references, so shared child regions stay shared after a
            // restore.
            data.AddArray<IBoundingRegion<V>>(_children, "Children", true, SerializationType.ReferenceType);
            data.AddValueType<Boolean>(_isSealed, "IsSealed");
        }

        #endregion

        #region IBoundingRegion

        /// <summary>
        /// Appends all intersection points that are in between the given line to the given buffer list.
        /// </summary>
        /// <param name="buffer">The list to append the points to.</param>
        /// <param name="lineStart">The intersection line start.</param>
        /// <param name="lineDirection">The intersection line direction.</param>
        /// <param name="lineType">The intersection line type.</param>
        /// <param name="tolerance">The intersection tolerance.</param>
        public void IntersectionPoints(List<PointIntersection<V>> buffer, V lineStart, V lineDirection, LineTypes lineType, double tolerance)
        {
            for (int i = 0; i < _children.Count; i++)
                _children[i].IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
        }

        /// <summary>
        /// Returns whether the given line intersects with this geometry object.
        /// </summary>
        /// <param name="lineStart">The start position of the line.</param>
        /// <param name="lineDirection">The direction of the line.</param>
        /// <param name="lineType">The type of the line.</param>
        /// <param name="tolerance">The tolerance that may applies between this and the given line.</param>
        /// <returns>True, when there is an intersection point, false otherwise.</returns>
        public bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance)
        {
            for (int i = 0; i < _children.Count; i++)
                if (_children[i].Intersects(lineStart, lineDirection, lineType, tolerance))
                    return true;

            return false;
        }

        /// <summary>
        /// Returns whether the given line intersects with this geometry object.
        /// </summary>
        /// <param name="lineStart">The start position of the line.</param>
        /// <param name="lineDirection">The direction of the line.</param>
        /// <param name="lineType">The type of the line.</param>
        /// <returns>True, when there is an intersection point, false otherwise.</returns>
        public bool Intersects(V lineStart, V lineDirection, LineTypes lineType)
        {
            return Intersects(lineStart, lineDirection, lineType, 0.0);
        }

        /// <summary>
        /// Returns whether the given geometry object and this one intersect.
        /// </summary>
        /// <param name="boundingRegion">The geometry object to test.</param>
        /// <param name="tolerance">The tolerance that may applies between this and the given geometry object.</param>
        /// <returns>True, when an intersection occurs, false otherwise.</returns>
        public bool Intersects(IBoundingRegion<V> boundingRegion, double tolerance)
        {
            for (int i = 0; i < _children.Count; i++)
                if (_children[i].Intersects(boundingRegion, tolerance))
                    return true;

            return false;
        }

        #endregion
    }
}
