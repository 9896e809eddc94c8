using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Class that holds oriented bounding box information.
    /// </summary>
    /// <typeparam name="V">Type of vector for the OBB.</typeparam>
    /// <seealso cref="IBoundingBox{V}" />
    /// <seealso cref="ITransformable{V}" />
    /// <seealso cref="ICloneable" />
    public abstract partial class OrientedBoundingBox<V> : IBoundingRegion<V>, ITransformable<V>, IHaveBoundingRegion<V>, ICloneable, ILineIntersectable<V>, IPointIntersectable<V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Half extents along each local axis; the box spans from -HalfSize to +HalfSize in local
        /// coordinates.
        /// </summary>
        private V _halfSize;
        private ITransformation<V, double> _transformation;
        private bool _isSealed;

        /// <summary>
        /// Creates an instance of a <see cref="OrientedBoundingBox{V}"/>.
        /// </summary>
        /// <param name="halfSize">Half size of the bounding box.</param>
        protected OrientedBoundingBox(V halfSize)
        {
            _halfSize = halfSize;
        }

        /// <summary>
        /// Creates an instance of a <see cref="OrientedBoundingBox{V}"/>.
        /// </summary>
        /// <param name="halfSize">Half size of the bounding box.</param>
        /// <param name="transformation">Transformation that transforms this bounding box from global to local coordinates.</param>
        protected OrientedBoundingBox(V halfSize, ITransformation<V, double> transformation)
        {
            _halfSize = halfSize;
            _transformation = transformation;
        }

        /// <summary>
        /// Gets the dimension of points inside this OBB.
        /// </summary>
        public abstract int Dimension { get; }

        /// <summary>
        /// Position of the oriented bounding box on global coordinates.
        /// </summary>
        public V Position
        {
            get
            {
                // The local origin is the box centre, so transforming the zero vector gives the
                // centre in global coordinates; with no transformation the centre is the origin.
                V pos = new V();
                if (_transformation != null)
                {
                    _transformation.TransformPoint(ref pos);
                }
                return pos;
            }
        }

        /// <summary>
        /// Half size of the OBB.
        /// </summary>
        public V HalfSize
        {
            get
            {
                return _halfSize;
            }
            set
            {
                _halfSize = value;
                InvalidateCachedValues();
            }
        }

        /// <summary>
        /// A bounding sphere that encloses completly this oriented bounding box.
        /// </summary>
        public abstract IBoundingSphere<V> BoundingSphere { get; }

        /// <summary>
        /// An array of all the <typeparamref name="V" /> corners of the bounding box.
        /// </summary>
        public abstract V[] Corners { get; }

        /// <summary>
        /// Determines whether this instance is transformable
        /// </summary>
        public bool IsTransformable
        {
            get
            {
                return !_isSealed;
            }
        }

        /// <summary>
        /// Localizable name of the objects.
        /// </summary>
        public string Name
        {
            get { return ResourceValue<string>.GetValue("BoundingBox"); }
        }

        /// <summary>
        /// The boundary region that can be used as a common interface to the
        /// bounding data in a mesh, curve, mesh geometry, face, or point cloud.
        /// </summary>
        public IBoundingRegion<V> BoundingRegion
        {
            get { return this; }
        }

        /// <summary>
        /// Returns the oriented bounding box used to enclose this object.
        /// </summary>
        /// <remarks>
        /// The bounding box should be set when the basic geometry is initialized.
        /// </remarks>
        /// <returns>An oriented bounding box used to enclose the objects.</returns>
        IBoundingBox<V> IHaveBoundingRegion<V>.BoundingBox
        {
            // A new bounding box is built on every access; callers that need it repeatedly should
            // keep the result.
            get { return (CreateBoundingBox()); }
        }

        /// <summary>
        /// Minimum corner of the bounding box.
        /// </summary>
        protected V MinCorner
        {
            get
            {
                // Negate works on the local copy, so HalfSize itself is not changed.
                V pos = HalfSize;
                pos.Negate();
                return pos;
            }
        }

        /// <summary>
        /// Maximum corner of the bounding box.
        /// </summary>
        protected V MaxCorner
        {
            get
            {
                return HalfSize;
            }
        }

        /// <summary>
        /// Indicates whether this instance is sealed.
        /// </summary>
        public bool IsSealed
        {
            get
            {
                return _isSealed;
            }
        }

        /// <summary>
        /// Determines whether instance is valid.
        /// </summary>
        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the transformation that transforms the oriented bounding box from global to local coordinates.
        /// </summary>
        public ITransformation<V, double> Transformation
        {
            get
            {
                return _transformation;
            }

            protected set
            {
                _transformation = value;
            }
        }

        /// <summary>
        /// Seals this instance from any change.
        /// </summary>
        public void Seal()
        {
            _isSealed = true;
        }

        /// <summary>
        /// Transforms this shape by the specified transformation.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        public void Transform(ITransformation<V, double> transformation)
        {
            // The first transformation is stored directly; later ones are chained with Append so
            // the earlier transforms are kept.
            if (Transformation == null)
            {
                Transformation = transformation;
            }
            else
            {
                // Transform does not check IsSealed, so a sealed box can still be transformed
                // through this method.
                Transformation = Transformation.Append(transformation);
            }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="OrientedBoundingBox{V}"/> that has the same properties as this.
        /// </summary>
        /// <returns>An object that has the same values as this instance.</returns>
        public virtual object Clone()
        {
            // MemberwiseClone shares the transformation reference with the original, and only the
            // sealed flag is reset so the copy can be edited.
            OrientedBoundingBox<V> obb = this.MemberwiseClone() as OrientedBoundingBox<V>;
            obb._isSealed = false;
            return obb;
        }

        /// <summary>
        /// Invalidates the cached values of the instance.
        /// </summary>
        public void InvalidateCachedValues()
        {

        }

        /// <summary>
        /// Converts this instance into an <see cref="OrientedBoundingBox{V}"/> if it is not one.
        /// </summary>
        /// <param name="transformation">Additional transformation to be applied.</param>
        /// <returns>An <see cref="OrientedBoundingBox{V}"/> that contained this instance.</returns>
        public OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation)
        {
            // The transformation argument is not applied; the same instance is returned.
            return this;
        }

        /// <summary>
        /// Called by the serialization mechanism to gets the data that needs ot be serialized.
        /// </summary>
        /// <param name="data">Collection to where the serialized data are to be stored.</param>
        public void Serialize(ISerializationData data)
        {
        }

        /// <summary>
        /// Used by derived types to compute hash codes based on geometry properties.
        /// </summary>
        /// <param name="hash">Object to where component's values are appended.</param>
        public void FillGeometryHashCode(GeometryValueHash hash)
        {
            // Half size bytes come first, then the transformation bytes, so two boxes hash equal
            // only when both parts match in this order.
            hash.ValueHashCodes.AddRange(HalfSize.GetBytes());
            if (_transformation != null)
            {
                _transformation.AddBytes(hash.ValueHashCodes);
            }
        }

        /// <summary>
        /// Return true if the tested point is inside of the bounding box.
        /// </summary>
        /// <param name="point">The tested point.</param>
        /// <param name="tolerance">Tolerance for checking. <see cref="PlatformTolerances.LinearTolerance"/> can be used for default value.</param>
        /// <returns>True if point is inside of shape.</returns>
        public abstract bool Intersects(V point, double tolerance);

        /// <summary>
        /// Compute the intersection points between a ray (or a line or a segment) and this bounding box.
        /// </summary>
        /// <param name="buffer">Where to add points found in intersection.</param>
        /// <param name="lineStart">Start point of the line.</param>
        /// <param name="lineEnd">End point of the line.</param>
        /// <param name="lineType">Type of the second entity.</param>
        /// <param name="tolerance">Tolerance constant to use in checking.</param>
        public abstract void IntersectionPoints(List<PointIntersection<V>> buffer, V lineStart, V lineEnd, LineTypes lineType, double tolerance);

        /// <summary>
        /// Checks for intersnection with a line.
        /// </summary>
        /// <param name="lineStart">First point in line.</param>
        /// <param name="lineDirection">Direction of the line.</param>
        /// <param name="lineType">Rules for the line</param>
        /// <param name="tolerance">Tolerance used on the computation.</param>
        /// <returns>True if intersects.</returns>
        public abstract bool Intersects(V lineStart, V lineDirection, LineTypes lineType, double tolerance);

        /// <summary>
        /// Checks for intersection with a line.
        /// </summary>
        /// <param name="lineStart">First point in line.</param>
        /// <param name="lineDirection">Direction of the line.</param>
        /// <param name="lineType">Rules for the line</param>
        /// <returns>True if intersects.</returns>
        public abstract bool Intersects(V lineStart, V lineDirection, LineTypes lineType);

        /// <summary>
        /// Checks for intersnection with bounding box do not use in non-flat shape.
        /// </summary>
        /// <param name="boundingRegion">Other bounding region.</param>
        /// <param name="tolerance">Tolerance for check.</param>
        /// <returns>True if intersect bounding box.</returns>
        public abstract bool Intersects(IBoundingRegion<V> boundingRegion, double tolerance);

        /// <summary>
        /// Inflate the bounding box by including the specified bounding region.
        /// </summary>
        /// <param name="bounding">The additional bounding region.</param>
        public abstract void Include(IBoundingRegion<V> bounding);

        /// <summary>
        /// Inflate the bounding box by including the specified point.
        /// </summary>
        /// <param name="point">The additional point.</param>
        public abstract void Include(V point);

        /// <summary>
        /// Creates a bounding box using information that is found on this instance.
        /// </summary>
        /// <returns>A bounding box that surrounds this shape.</returns>
        protected abstract IBoundingBox<V> CreateBoundingBox();
    }
}
