/*
 * An abstract flat 3D shape: a rectangle of Size with a RemovedSize piece cut from one corner.
 * Derived types supply its outline through DoCreatePoints, and the Polygon getter builds a cached
 * Polygon from those points in untransformed local coordinates. Area, circumference, meshing,
 * closest point and parametric queries all go to that polygon, and the shape's own Transformation
 * is then applied to the results. The cached polygon, plane normal and plane D are reset by
 * InvalidateCachedValues (Flip resets only the plane values) and rebuilt on the next read.
 * Serialize writes the geometric values, mode and flip state, and the nested Activator reads them
 * back directly into the fields.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.Properties;
using Helper = LorsaRa.Math.LinearAlgebra.Geometry.Helper;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public abstract class CornerShape : GeometryWithTransformation<Vector3>, IRegion, ICircumference, IArea, IPlanarGeometry, IPlaneIntersectable, ISurface<Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, ICurve<Vector3>, IMeshable<ICurveMeshParameters<Vector3>, Vector3>, IExtrudable, IParametricCurve<Vector3>, IModellingGeometry<Vector3>, I2DCollapsible, IGeometryWithBorderCorners<Vector3>
    {
        #region constructors

        public CornerShape()
        {
            // NaN marks the plane values as not yet computed, and PlaneNormal and PlaneD recompute
            // only while they still hold NaN.
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }

        public CornerShape(Size2 size, Size2 removedSize, Corner removedCorner, OriginLocation location)
        {
            // The fields are assigned directly here rather than through the property setters, so
            // SetValue is not called.
            _size = size;
            _removedSize = removedSize;
            _removedCorner = removedCorner;
            _originLocation = location;
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }


        #endregion
        #region properties

        public GeometryWithBorderModes Mode
        {
            get => _mode;
            set
            {
                // The flag passed to SetValue tells it whether the value actually changed. An
                // already built polygon gets the new mode directly, so the cache stays consistent
                // without a rebuild.
                SetValue(nameof(Mode), _mode != value, value, ref _mode);
                if (_polygon != null)
                {
                    _polygon.Mode = value;
                }
            }
        }

        public Polygon Polygon
        {
            get
            {
                // Lazy build: the outline comes from the derived DoCreatePoints each time the
                // cache has been cleared.
                if (_polygon == null)
                {
                    var list = new List<Vector3>(6);
                    DoCreatePoints(list);
                    _polygon = new Polygon(new NotifyChangeList<Vector3>(list));
                    _polygon.Mode = this.Mode;
                    // A freshly built polygon starts from DoCreatePoints again, so the stored flip
                    // state is reapplied here; this is why Flip need not rebuild a polygon that
                    // does not exist yet.
                    if (_flipped)
                    {
                        _polygon.Flip();
                    }
                }

                return _polygon;
            }
        }

        public static readonly IProperty SizeProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CornerShape>(nameof(Size), true, false, new ResourceValue<string>(nameof(Size)));

        public Size2 Size
        {
            get => _size;
            set => SetValue(nameof(Size), value != _size, value, ref _size);
        }

        public static readonly IProperty RemovedSizeProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CornerShape>(nameof(RemovedSize), true, false, new ResourceValue<string>(nameof(RemovedSize)));

        public Size2 RemovedSize
        {
            get => _removedSize;
            set => SetValue(nameof(RemovedSize), value != _removedSize, value, ref _removedSize);
        }

        public static readonly IProperty RemovedCornerProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CornerShape>(nameof(RemovedCorner), true, false, new ResourceValue<string>(nameof(RemovedCorner)));

        public Corner RemovedCorner
        {
            get => _removedCorner;
            set => SetValue(nameof(RemovedCorner), value != _removedCorner, value, ref _removedCorner);
        }

        public static readonly IProperty OriginLocationProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CornerShape>(nameof(OriginLocation), true, false, new ResourceValue<string>(nameof(OriginLocation)));

        public OriginLocation OriginLocation
        {
            get => _originLocation;
            set => SetValue(nameof(OriginLocation), value != _originLocation, value, ref _originLocation);
        }

        public override int Dimension => 3;

        public override string Name => Resources.LShape;

        /// <summary>
        /// The four shape properties are appended after the base class properties.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties =>
            LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, SizeProperty, RemovedSizeProperty, RemovedCornerProperty, OriginLocationProperty);

        #endregion
        #region methods

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType(_size, nameof(Size));
            data.AddValueType(_removedSize, nameof(RemovedSize));
            data.AddValueType(_removedCorner, nameof(RemovedCorner));
            data.AddValueType(_originLocation, nameof(OriginLocation));
            // Mode is written under its property name and the flip state under the field name
            // _flipped; Activator.FillProperties reads the same keys back.
            data.AddValueType(Mode, nameof(Mode));
            data.AddValueType(_flipped, nameof(_flipped));
        }

        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();

            // Clearing these three caches forces the polygon, normal and plane offset to be
            // rebuilt on their next access, for example after Size or RemovedCorner change.
            _polygon = null;
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }

        public bool HasCircumference => Polygon.HasCircumference;

        public double Circumference => Polygon.Circumference;

        public bool HasArea => Polygon.HasArea;

        public double Area => Polygon.Area;

        public Vector3 PlaneNormal
        {
            get
            {
                // X1 alone serves as the marker, because the whole vector is set to NaN together.
                if (double.IsNaN(_planeNormal.X1))
                {
                    // The polygon's normal is in local coordinates; it is rotated as a direction,
                    // so a translation in the transformation does not shift it.
                    _planeNormal = Polygon.PlaneNormal;
                    if (HasTransformation)
                    {
                        Transformation.TransformVector(ref _planeNormal);
                    }
                }
                return _planeNormal;
            }
        }

        public double PlaneD
        {
            get
            {
                if (double.IsNaN(_planeD))
                {
                    // The helper gets this shape and the polygon's untransformed normal, not the
                    // cached PlaneNormal.
                    _planeD = Helper.PlaneD12Transformed(this, Polygon.PlaneNormal);
                }
                return _planeD;
            }
        }

        /// <inheritdoc />
        public IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            return Polygon.CreateNonTransformed2DEquivalent();
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            // The plane is intersected with the shape's bounding box, not with the exact
            // cut-corner outline.
            return (BoundingBox as BoundingBox).Intersection(normal, d, tolerance);
        }

        /// <summary>
        /// Both outer sides must be positive and strictly larger than the removed part. For
        /// example, Size 4x3 with RemovedSize 4x1 fails, because the widths are equal.
        /// </summary>
        public bool IsValidSurface =>
            _size.Width > 0.0 && _size.Height > 0.0 &&
            _size.Width > _removedSize.Width &&
            _size.Height > _removedSize.Height;

        public bool IsValidCurve => IsValidSurface;

        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
        {
            // The point is moved into local space, matched against the local polygon, and the
            // result is moved back to world space.
            if (HasTransformation)
            {
                InverseTransformation.TransformPoint(ref point);
            }
            point = ((ICurve<Vector3>)Polygon).ClosestPointTo(point);
            if (HasTransformation)
            {
                Transformation.TransformPoint(ref point);
            }

            return point;
        }

        #region meshable

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (HasTransformation)
            {
                // A transformed clone is meshed so the cached polygon stays in local coordinates.
                var polygon = (Polygon)Polygon.Clone();
                polygon.Transform(Transformation);
                polygon.Mesh(mesh, parameters);
            }
            else
            {
                Polygon.Mesh(mesh, parameters);
            }
        }

        public void Flip()
        {
            // Flipping twice restores the original orientation. The plane caches are cleared
            // because the normal reverses.
            _flipped = !_flipped;
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
            // Only an existing polygon is flipped here; a later-built one picks up _flipped in the
            // Polygon getter.
            if (_polygon != null)
            {
                Polygon.Flip();
            }
        }
        #endregion

        public Vector3 Middle
        {
            get
            {
                if (HasTransformation)
                {
                    return Transformation.TransformPoint(Polygon.Middle);
                }
                return Polygon.Middle;
            }
        }

        #region curve meshable

        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            if (HasTransformation)
            {
                var polygon = (Polygon)Polygon.Clone();
                polygon.Transform(Transformation);
                polygon.Mesh(mesh, parameters);
            }
            else
            {
                Polygon.Mesh(mesh, parameters);
            }
        }
        #endregion

        #region I3DCurve

        public bool IsClosed => Polygon.IsClosed;

        public IInterval<double> TInterval => ((IParametricCurve<Vector3>)Polygon).TInterval;

        void IParametricCurve<Vector3>.Positions(bool transform, double[] t, IList<Vector3> positions)
        {
            // Remembering the starting count lets only the entries appended by the polygon be
            // transformed, leaving earlier items in the list untouched.
            var startCount = positions.Count;
            ((IParametricCurve<Vector3>)Polygon).Positions(transform, t, positions);
            if (transform && HasTransformation)
            {
                LinearAlgebra.Helper.TransformPoints(positions, Transformation, startCount, positions.Count - startCount);
            }
        }

        void IParametricCurve<Vector3>.Tangents(bool transform, double[] t, IList<Vector3> tangents)
        {
            // As in Positions, only the newly appended tangents are transformed, and they are
            // treated as vectors rather than points.
            var startCount = tangents.Count;
            ((IParametricCurve<Vector3>)Polygon).Tangents(transform, t, tangents);
            if (transform && HasTransformation)
            {
                LinearAlgebra.Helper.TransformVectors(tangents, Transformation, startCount, tangents.Count - startCount);
            }
        }

        public int TCount(double step, bool forceSplit)
        {
            return ((IParametricCurve<Vector3>)Polygon).TCount(step, forceSplit);
        }

        #endregion

        public Vector3[] BorderCorners
        {
            get
            {
                // The corners come in local coordinates and are transformed in place when a
                // transformation exists.
                Vector3[] array = Polygon.BorderCorners;
                Transformation?.TransformPoints(array);
                return array;
            }
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            Vector3[] corners = BorderCorners;
            // An empty corner array returns early; otherwise the closing edge would index
            // corners[-1].
            if (corners.Length == 0)
            {
                return;
            }
            // Consecutive corners become edges and a last edge closes the loop, so 6 corners yield
            // 6 edges.
            snapData.Corners.AddRange(corners);
            for (int i = 0; i < corners.Length - 1; i++)
            {
                snapData.Edges.Add(new PointTuple<Vector3>(corners[i], corners[i + 1]));
            }
            snapData.Edges.Add(new PointTuple<Vector3>(corners[corners.Length - 1], corners[0]));
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, LinearAlgebra.ITransformation<Vector3, double> transformation)
        {
            // The shape's own transformation and the caller's are combined before the local
            // polygon points grow the box.
            Helper.Grow(Polygon.Points, ref minCorner, ref maxCorner, LinearAlgebra.Helper.AppendIfNotNull(Transformation, transformation));
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            // Enum and bool values are added as bytes, so mode, flip state, corner and origin all
            // affect the hash along with both sizes.
            _size.AddBytes(hash.ValueHashCodes);
            _removedSize.AddBytes(hash.ValueHashCodes);
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_flipped));
            hash.ValueHashCodes.Add((byte)_mode);
            hash.ValueHashCodes.Add((byte)_removedCorner);
            hash.ValueHashCodes.Add((byte)_originLocation);
        }

        public override IIntersectable<Vector3> CreateIntersectable(LinearAlgebra.ITransformation<Vector3, double> transformation)
        {
            // The intersectable is built from the local polygon with both transformations
            // combined, just as GrowBoundingBox does.
            return Polygon.CreateIntersectable(LinearAlgebra.Helper.AppendIfNotNull(Transformation, transformation));
        }

        protected Vector3 NonTransformMiddle
        {
            get
            {
                // Gives the centre of the full Size rectangle relative to the origin corner,
                // ignoring the removed piece. For example, Size 4x2 with RightTop gives (-2, -1,
                // 0). Any other OriginLocation value falls to the default case and returns the
                // zero vector.
                Size2 halfSize = Size / 2.0;
                switch (OriginLocation)
                {
                    case OriginLocation.LeftBottom:
                        return new Vector3(halfSize.Width, halfSize.Height, 0);
                    case OriginLocation.RightBottom:
                        return new Vector3(-halfSize.Width, halfSize.Height, 0);
                    case OriginLocation.RightTop:
                        return new Vector3(-halfSize.Width, -halfSize.Height, 0);
                    case OriginLocation.LeftTop:
                        return new Vector3(halfSize.Width, -halfSize.Height, 0);
                    default:
                        return Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// Derived activators reuse this to restore the shared fields after the base properties.
        /// </summary>
        public abstract class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // The fields are written directly, bypassing the setters and their change
                // handling. Mode defaults to All and _flipped to false when the data lacks those
                // keys.
                base.FillProperties(data, item);
                (item as CornerShape)._size = (Size2)data.GetPropertyValue(nameof(Size));
                (item as CornerShape)._removedSize = (Size2)data.GetPropertyValue(nameof(RemovedSize));
                (item as CornerShape)._removedCorner = (Corner)data.GetPropertyValue(nameof(RemovedCorner));
                (item as CornerShape)._originLocation = (OriginLocation)data.GetPropertyValue(nameof(OriginLocation));
                (item as CornerShape)._mode = data.GetPropertyValue(nameof(Mode), GeometryWithBorderModes.All);
                (item as CornerShape)._flipped = data.GetPropertyValue(nameof(_flipped), false);
            }
        }

        #region fields

        private Size2 _size;
        private Size2 _removedSize;
        private Corner _removedCorner;
        private OriginLocation _originLocation;
        private bool _flipped;
        /// <summary>
        /// Cached outline in untransformed local coordinates; null means it must be rebuilt.
        /// </summary>
        private Polygon _polygon;
        private Vector3 _planeNormal;
        private double _planeD;
        private GeometryWithBorderModes _mode;
        #endregion
        #region abstract methods

        /// <summary>
        /// Derived types append the outline points in local coordinates; the Polygon getter wraps
        /// them and applies mode and flip.
        /// </summary>
        protected abstract void DoCreatePoints(IList<Vector3> points);
        #endregion

        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, Tolerances tolerances)
        {
            if (!(other is CornerShape shape))
            {
                return false;
            }

            // Size is compared within the distance tolerance, while RemovedSize is compared
            // exactly. Mode and flip state are not part of this comparison.
            return _size.Equals(shape._size, tolerances.DistanceTolerance) &&
                   _removedCorner == shape._removedCorner &&
                   _removedSize == shape._removedSize &&
                   _originLocation == shape._originLocation;
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // These four properties change the outline itself; any other name is left to the base
            // class to decide.
            return 
                propertyName == nameof(Size) || 
                propertyName == nameof(RemovedSize) || 
                propertyName == nameof(RemovedCorner) || 
                propertyName == nameof(OriginLocation) || 
                base.DidMeshChanged(propertyName);
        }
        #endregion

        /// <summary>
        /// Type of the corner
        /// </summary>
        public enum Corner : byte
        {
            /// <summary>
            /// Byte-backed values starting at 1; FillGeometryHashCode adds them to the hash as
            /// single bytes.
            /// </summary>
            LeftBottom = 1,
            RightBottom = 2,
            RightTop = 3,
            LeftTop = 4
        }
    }
}
