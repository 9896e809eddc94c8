/*
 * Models a solid made by sweeping a planar sketch (Base) along a vector, optionally centred on the
 * sketch so that it reaches half the vector each way. The top and bottom caps are clones of the
 * sketch, built lazily: each is translated, given the solid's own transformation and flipped as
 * needed. They are cached until InvalidateCachedValues, which the ExtrusionVector setter calls, so
 * a Height change rebuilds them. Side walls come from the bottom's border corners, one rectangle
 * or polygon per edge, or else from a single ExtrudedSurface swept from the bottom. Point and ray
 * queries go through an intersectable: a cuboid one when the sketch is a Rectangle, otherwise a
 * CompoundIntersectable over the border faces.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// The <see cref="ExtrudedGeometryVector"/> provides a sketch with thickness in a 3D space.
    /// </summary>
    [GeometryActivator(typeof(ExtrudedGeometryVector.Activator))]
    public class ExtrudedGeometryVector : ExtrudedGeometry
    {
        #region Constants

        /// <summary>
        /// Gets the <see cref="IProperty"/> used when observing the sketch height.
        /// </summary>
        public static readonly IProperty HeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ExtrudedGeometryVector>(nameof(Height), true, false, new ResourceValue<string>(nameof(Height)), null);

        #endregion

        #region Fields

        /// <summary>
        /// Cached result of CreateIntersectable(null), built on the first SolidContains call and
        /// cleared by InvalidateCachedValues.
        /// </summary>
        private IIntersectable<Vector3> _intersectable;
        /// <summary>
        /// Untransformed sweep vector in the sketch's space; its length is the Height and its
        /// direction the sweep direction.
        /// </summary>
        private Vector3 _extrusionVector;
        /// <summary>
        /// When true the solid spans from minus half to plus half the extrusion vector around the
        /// sketch, instead of from the sketch to the full vector.
        /// </summary>
        private bool _bidirectional;
        /// <summary>
        /// Lazily built top cap, reset to null whenever cached values are invalidated.
        /// </summary>
        private IExtrudable _top;
        /// <summary>
        /// Lazily built bottom cap, reset together with the top cap.
        /// </summary>
        private IExtrudable _bottom;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers the meter as the quality of the Height property's metadata, once for the type,
        /// so the height is read as a length.
        /// </summary>
        static ExtrudedGeometryVector()
        {
            Metadata.Quality[HeightProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtrudedGeometryVector"/> class.
        /// </summary>
        /// <param name="baseGeometry">
        /// A value containing the <see cref="ExtrudedGeometryVector.Bottom"/> property value.
        /// </param>
        /// <param name="height">
        /// A value indicating the height of the profile.
        /// </param>
        /// <param name="bidirectional">
        /// A value indicating if the extrusion is bidirectional.
        /// </param>
        public ExtrudedGeometryVector(IExtrudable baseGeometry, double height, bool bidirectional = false)
            : base(baseGeometry)
        {
            _bidirectional = bidirectional;
            // A negative height gives a vector opposite the plane normal; with normal (0,0,1) and
            // height -2 the vector is (0,0,-2), and Height later reads 2 because it returns the
            // norm.
            _extrusionVector = Base.PlaneNormal * height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtrudedGeometryVector"/> class.
        /// </summary>
        /// <param name="bottom">
        /// A value containing the <see cref="ExtrudedGeometryVector.Bottom"/> property value.
        /// </param>
        /// <param name="extrusionVector">
        /// A value containing the <see cref="ExtrudedGeometryVector.ExtrusionVector"/> property value.
        /// </param>
        /// <param name="bidirectional">
        /// A value indicating if the extrusion is bidirectional.
        /// </param>
        public ExtrudedGeometryVector(IExtrudable bottom, Vector3 extrusionVector, bool bidirectional = false)
            : base(bottom)
        {
            _bidirectional = bidirectional;
            // Taken as given, with no check against the sketch's normal, so a slanted vector gives
            // a slanted solid; the deserialization activator uses this constructor.
            _extrusionVector = extrusionVector;
        }

        #endregion

        #region ExtrudedGeometryVector Members

        /// <summary>
        /// Gets the <see cref="ExtrudedGeometryVector"/> is bidirectional.
        /// </summary>
        public bool Bidirectional
        {
            get { return _bidirectional; }
        }

        /// <summary>
        /// Gets the vector in witch direction the base geometry is extruded.
        /// </summary>
        public Vector3 ExtrusionVector
        {
            get { return _extrusionVector; }
            // Protected, so only derived types can change the vector, and every change clears the
            // cached caps and the intersectable.
            protected set
            {
                _extrusionVector = value;
                // Without this call Top, Bottom and SolidContains would keep using shapes built
                // from the old vector.
                InvalidateCachedValues();
            }
        }

        /// <summary>
        /// The extrusion vector with this solid's own transformation applied.
        /// </summary>
        private Vector3 TransformedExtrusionVector
        {
            get
            {
                // Bottom and Top already carry the solid's transformation, so callers that add the
                // sweep to cap geometry need the vector in that same space.
                var extrusion = this.ExtrusionVector;

                if (this.HasTransformation)
                {
                    // Applied with TransformVector, so only the linear part of the transformation
                    // acts on the vector, not a translation.
                    this.Transformation.TransformVector(ref extrusion);
                }

                return extrusion;
            }
        }

        /// <summary>
        /// Gets the <see cref="IExtrudable"/> on the bottom of the <see cref="ExtrudedGeometryVector"/>.
        /// </summary>
        public IExtrudable Bottom
        {
            get
            {
                if (_bottom == null)
                {
                    // The cap is a clone, so transforming and flipping it leaves Base untouched.
                    var newBottom = Base.Clone() as IExtrudable;

                    ITransformation<Vector3, Double> transformation = null;

                    if (Bidirectional)
                    {
                        // For a bidirectional solid the bottom sits half a vector below the
                        // sketch; with extrusion (0,0,4) it lies at z = -2 and the top at z = +2.
                        transformation = MatrixD3.Translation(ExtrusionVector / (-2));
                    }

                    if (HasTransformation)
                    {
                        // The shift is combined first and the solid's transformation appended
                        // after it, so the shift acts in the sketch's own space.
                        transformation = transformation.AppendIfNotNull(Transformation);
                    }

                    if (transformation != null)
                    {
                        newBottom.Transform(transformation);
                    }

                    // The bottom is flipped when Flipped is false and the top when it is true, so
                    // in either state exactly one cap has its orientation reversed relative to the
                    // sketch.
                    if (Flipped == false)
                    {
                        newBottom.Flip();
                    }

                    // The cap is sealed before it is published, so it is finished when other
                    // callers read it.
                    SealingHelper.Seal(newBottom);

                    // Two threads that both see null may each build a cap; the exchange stores one
                    // of them, and both are built from the same state.
                    Interlocked.Exchange(ref _bottom, newBottom);
                }

                return _bottom;
            }
        }

        /// <summary>
        /// Gets the <see cref="IExtrudable"/> on the top of the <see cref="ExtrudedGeometryVector"/>.
        /// </summary>
        public IExtrudable Top
        {
            get
            {
                if (_top == null)
                {
                    var newTop = Base.Clone() as IExtrudable;

                    ITransformation<Vector3, Double> transformation = null;

                    if (Bidirectional)
                    {
                        // Bidirectional: the top sits half the vector above the sketch. Otherwise
                        // it sits the full vector above; with (0,0,4) the bottom stays at z = 0
                        // and the top at z = 4.
                        transformation = MatrixD3.Translation(ExtrusionVector / 2);
                    }
                    else
                    {
                        transformation = MatrixD3.Translation(ExtrusionVector);
                    }

                    // Unlike the bottom, the solid's transformation is appended here without
                    // checking HasTransformation.
                    transformation = transformation.AppendIfNotNull(Transformation);

                    if (transformation != null)
                    {
                        newTop.Transform(transformation);
                    }

                    if (Flipped)
                    {
                        newTop.Flip();
                    }

                    SealingHelper.Seal(newTop);

                    Interlocked.Exchange(ref _top, newTop);
                }

                return _top;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Double"/> value containing the height of the profile extrusion.
        /// </summary>
        public Double Height
        {
            // The norm of the vector, so Height is never negative, even when a negative height was
            // passed to the constructor.
            get { return ExtrusionVector.Norm; }
            set
            {
                // Negative heights are clamped to zero. A zero height leaves a zero vector, so the
                // next non-zero set takes its direction from Base.PlaneNormal again.
                if (value < 0)
                {
                    value = 0;
                }

                // Passes whether the value differs from the current Height, and the old value; the
                // lambda does the actual update through the ExtrusionVector setter, which also
                // invalidates the caches.
                SetValue(nameof(Height), value != this.Height, value, this.Height, v =>
                {
                    // A zero vector has no direction to keep, so the sketch's plane normal
                    // supplies it.
                    if (ExtrusionVector.IsZero)
                    {
                        this.ExtrusionVector = this.Base.PlaneNormal * v;
                    }
                    else
                    {
                        // Keeps the direction and rescales the vector; for (0,0,3) a new height of
                        // 5 gives (0,0,5), and a slanted vector stays slanted.
                        this.ExtrusionVector = this.ExtrusionVector.Normalized * v;
                    }
                }, registerSubChangeNotifications: false);
            }
        }

        /// <summary>
        /// Gets the border corners of the bottom and of the top of the <see cref="ExtrudedGeometryVector"/>.
        /// </summary>
        public Vector3[] Corners
        {
            get
            {
                // Bottom corners come first, then top corners. A cap that does not expose border
                // corners adds nothing, so the array may be empty.
                var corners = new List<Vector3>();

                if (this.Bottom is IGeometryWithBorderCorners<Vector3> bottomCorners)
                {
                    corners.AddRange(bottomCorners.BorderCorners);
                }

                if (this.Top is IGeometryWithBorderCorners<Vector3> topCorners)
                {
                    corners.AddRange(topCorners.BorderCorners);
                }

                return corners.ToArray();
            }
        }

        #endregion

        #region IArea

        /// <inheritdoc/>
        public override bool HasArea
        {
            // True only when the computed Area is strictly positive.
            get { return this.Area > 0; }
        }

        /// <inheritdoc/>
        public override double Area
        {
            get
            {
                // Two caps plus the side walls, taken as perimeter times height; a unit square
                // (area 1, circumference 4) with height 2 gives 2 + 8 = 10.
                return Base.Area * 2 + Base.Circumference * Height;
            }
        }

        #endregion

        #region ExtrudedGeometry

        /// <inheritdoc/>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Adds Height to the inherited observable properties, so change notifications and
                // metadata lookups can find it.
                return base.AvailableProperties.Concat(HeightProperty);
            }
        }

        /// <inheritdoc/>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // Property names here must match the keys the nested Activator reads back; Base is
            // left to base.Serialize.
            data.AddValueType(this._extrusionVector, nameof(ExtrusionVector));
            data.AddValueType(this._bidirectional, nameof(Bidirectional));
        }

        /// <inheritdoc/>
        public override void InvalidateCachedValues()
        {
            // Clears all three lazy values, so the next access rebuilds them from the current
            // Base, vector and transformation.
            _bottom = null;
            _top = null;
            _intersectable = null;

            base.InvalidateCachedValues();
        }

        /// <inheritdoc/>
        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, Double> transformation)
        {
            // Own transformation first, then the caller's, so the base box and the vector end up
            // in the caller's space.
            transformation = this.Transformation.AppendIfNotNull(transformation);

            // NaN corners start an empty box that only the base geometry grows.
            var baseMin = Vector3.NaN;
            var baseMax = Vector3.NaN;

            this.Base.GrowBoundingBox(ref baseMin, ref baseMax, transformation);

            var extrusion = this.ExtrusionVector;
            if (transformation != null)
            {
                // The vector is transformed as a direction, so any translation has already been
                // applied through the base box.
                transformation.TransformVector(ref extrusion);
            }

            Vector3[] corners;
            if (this.Bidirectional)
            {
                // Bidirectional: the box is moved half the vector each way. Base box
                // (0,0,0)-(1,1,0) with vector (0,0,2) gives corners at z = -1 and z = +1.
                extrusion.DivideBy(2);
                corners = new Vector3[] {
                    baseMin + (-extrusion),
                    baseMax + (-extrusion),
                    baseMin + extrusion,
                    baseMax + extrusion
                };
            }
            else
            {
                // One-way: the base box and its copy moved by the full vector. The box of these
                // four corners holds the whole sweep, because translating a box moves its corners.
                corners = new Vector3[]
                {
                    baseMin,
                    baseMax,
                    baseMin + extrusion,
                    baseMax + extrusion
                };
            }

            // The corners are already in the caller's space, so no further transformation is
            // passed.
            Helper.Grow(corners, ref minCorner, ref maxCorner, null);
        }

        /// <inheritdoc/>
        public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
        {
            // The bottom cap already includes the solid's transformation, so its box is built
            // without one.
            var bottomBox = this.Bottom.CreateOrientedBoundingBox(null);

            if (bottomBox == null)
            {
                return null;
            }

            var extrusion = this.TransformedExtrusionVector;

            // Half the sweep is added to the box's half size, and the box is then moved by that
            // same half, so it spans from the bottom cap to the top cap.
            var height = extrusion / 2.0;

            if (bottomBox.Transformation != null)
            {
                // Half size is measured along the box's own axes, so the half sweep is mapped into
                // that frame first.
                bottomBox.Transformation.Inverse.TransformVector(ref height);
            }

            var vector = height;
            // Half sizes must be non-negative, whichever way the sweep points along an axis.
            vector.Abs();

            // Bottom half size (1,1,0) with extrusion (0,0,4) gives (1,1,2); after the move by
            // (0,0,2) the box spans the caps.
            bottomBox.HalfSize += vector;

            var displacement = extrusion / 2.0;

            bottomBox.Transform(MatrixD3.Translation(displacement));

            if (transformation != null)
            {
                // The caller's transformation is applied last, after the box has been fitted in
                // the solid's space.
                bottomBox.Transform(transformation);
            }

            return bottomBox;
        }

        /// <inheritdoc/>
        public override PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {

            // When the bottom cap crosses the plane, the solid does too, and the top is not
            // tested.
            var intersection = this.Bottom.Intersection(normal, d, tolerance);

            if (intersection == PlaneIntersection.Intersects)
            {
                return intersection;
            }

            var topIntersection = this.Top.Intersection(normal, d, tolerance);

            // Caps on different sides of the plane mean the side walls cross it.
            if (topIntersection != intersection)
            {
                return PlaneIntersection.Intersects;
            }

            // Both caps give the same non-crossing result, so the whole solid lies on that side.
            return intersection;
        }

        /// <inheritdoc/>
        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            // Counts taken before the bottom adds its data mark where the new corners and edges
            // begin.
            int cornerIndex = snapData.Corners.Count;
            int edgeIndex = snapData.Edges.Count;

            // The bottom already holds the solid's transformation, so adding the transformed
            // vector gives the matching top positions.
            this.Bottom.AddSnapData(snapData);

            var extrusion = this.TransformedExtrusionVector;

            var endCornerCount = snapData.Corners.Count;
            // The loop end is fixed before appending, so the copies it adds are not copied again.
            for (int i = cornerIndex; i < endCornerCount; i++)
            {
                snapData.Corners.Add(snapData.Corners[i] + extrusion);
            }

            var endEdgeCount = snapData.Edges.Count;
            // Each bottom edge yields a top edge and one vertical edge from its first point; a
            // square bottom with 4 corners and 4 edges ends up with 8 corners and 12 edges in
            // total.
            for (int i = edgeIndex; i < endEdgeCount; i++)
            {
                var edge = snapData.Edges[i];
                var edge2 = new PointTuple<Vector3>(edge.Point1 + extrusion, edge.Point2 + extrusion);

                snapData.Edges.Add(edge2);
                snapData.Edges.Add(new PointTuple<Vector3>(edge.Point1, edge2.Point1));
            }
        }

        /// <inheritdoc/>
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);

            // Vector and flag are hashed after the base data, so solids that differ in either get
            // different value hashes.
            this._extrusionVector.AddBytes(hash.ValueHashCodes);
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(this._bidirectional));
        }

        /// <inheritdoc/>
        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, Double> transformation)
        {
            // Starting from identity keeps the combined transformation non-null even when neither
            // the solid nor the caller has one.
            ITransformation<Vector3, Double> globalTransformation = MatrixD3.Identity;

            globalTransformation = globalTransformation.AppendIfNotNull(this.Transformation);
            globalTransformation = globalTransformation.AppendIfNotNull(transformation);

            // A rectangular sketch is handled by an oriented cuboid instead of per-face tests.
            if (this.Base is Rectangle rectangle)
            {
                var halfSize = new Size3(
                    rectangle.HalfSize.Width,
                    rectangle.HalfSize.Height,
                    System.Math.Abs(this.Height * 0.5));

                var localTransformation = rectangle.Transformation.ToMatrixD3();

                if (this.Bidirectional == false)
                {
                    // A one-way solid sits between the sketch and the full vector, so the cuboid
                    // centre moves half the vector; a bidirectional one is already centred on the
                    // sketch.
                    localTransformation.Append(MatrixD3.Translation(this.ExtrusionVector / 2));
                }

                if (rectangle.OriginLocation != OriginLocation.Center)
                {
                    // The cuboid is centred, so a rectangle whose origin is elsewhere first needs
                    // a translation to its middle.
                    localTransformation.Prepend(MatrixD3.Translation(rectangle.NonTransformMiddle));
                }

                globalTransformation = localTransformation.AppendIfNotNull(globalTransformation);

                // The cuboid's frame is local to global: rectangle frame, optional shifts, then
                // the solid's and caller's transformations.
                return new Cuboid.CuboidIntersectable(halfSize, globalTransformation.ToMatrixD3());
            }
            else
            {
                // Any other sketch is tested through every border face from CreateBorder, in that
                // order.
                var borderIntersectables = new IIntersectable<Vector3>[this.SolidBorder.Count];

                for (int i = 0; i < this.SolidBorder.Count; i++)
                {
                    var borderIntersectable = this.SolidBorder[i].CreateIntersectable(transformation);

                    if (borderIntersectable == null)
                    {
                        // If any face cannot give an intersectable, the whole solid returns null.
                        return null;
                    }

                    borderIntersectables[i] = borderIntersectable;
                }

                var extrusionVector = this.ExtrusionVector;

                if (globalTransformation != null)
                {
                    // The vector is carried into global space so CompoundIntersectable can build a
                    // segment from a point along it.
                    globalTransformation.TransformVector(ref extrusionVector);
                }

                return new CompoundIntersectable(borderIntersectables, extrusionVector);
            }
        }

        #endregion

        #region Geometry

        /// <inheritdoc/>
        protected override Boolean IsSolidValid
        {
            // A zero vector makes the solid invalid, so setting Height to 0 turns the solid
            // invalid.
            get { return this.Base.IsValidSurface && this.ExtrusionVector.NormSquared > 0.0; }
        }

        /// <inheritdoc/>
        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, Tolerances tolerances)
        {
            var testSketch = other as ExtrudedGeometryVector;

            // Only another ExtrudedGeometryVector can be equal, and only after the inherited
            // comparison has passed.
            if (testSketch == null || base.DoEquals(other, tolerances) == false)
            {
                return false;
            }

            // The flag and vector are compared with plain equality, without the tolerances; only
            // Base is compared with them.
            return _bidirectional == testSketch._bidirectional &&
                    _extrusionVector.Equals(testSketch._extrusionVector) &&
                    this.Base.Equals(testSketch.Base, tolerances);
        }

        /// <inheritdoc/>
        protected override List<ISurface<Vector3>> CreateBorder()
        {
            var borders = new List<ISurface<Vector3>>();

            // Faces are listed as top, then side walls, then bottom.
            borders.Add(this.Top);

            // The bottom corners are already transformed, so the walls use the transformed vector
            // to reach the top.
            var extrusion = this.TransformedExtrusionVector;

            var normalizedExtrusion = extrusion.Normalized;
            var extrusionHeight = this.Height;

            if (this.Bottom is IGeometryWithBorderCorners<Vector3> cornerBorder)
            {
                var corners = cornerBorder.BorderCorners;

                if (!corners.IsNullOrEmpty())
                {
                    var last = corners.Length - 1;
                    // One wall per pair of consecutive corners, then a closing wall from the last
                    // corner back to the first: 4 corners give walls 0-1, 1-2, 2-3, 3-0 and six
                    // faces in total. With no corners no wall is added.
                    for (int i = 0; i < last; i++)
                    {
                        borders.Add(CreateQuadBorder(corners[i], corners[i + 1], extrusion, normalizedExtrusion, extrusionHeight));
                    }
                    borders.Add(CreateQuadBorder(corners[last], corners[0], extrusion, normalizedExtrusion, extrusionHeight));
                }
            }
            else if (this.Bottom != null)
            {
                // Without corners, a single swept surface from the bottom cap forms the side.
                borders.Add(new ExtrudedSurface(this.Bottom, extrusion));
            }

            borders.Add(this.Bottom);

            return borders;
        }

        /// <inheritdoc/>
        protected override bool SolidContains(Vector3 point, Double tolerance)
        {
            // Built once and reused until InvalidateCachedValues clears it.
            if (this._intersectable == null)
            {
                this._intersectable = this.CreateIntersectable(null);
            }

            return this._intersectable.Intersects(point, tolerance);
        }

        /// <inheritdoc/>
        protected override Boolean DidMeshChanged(String propertyName)
        {
            // Height and Base changes alter the geometry, so they report a mesh change in addition
            // to what the base class reports.
            return propertyName == nameof(this.Height) || propertyName == nameof(this.Base) || base.DidMeshChanged(propertyName);
        }

        /// <summary>
        /// Creates a <see cref="ISurface{T}"/> representing a quad border.
        /// </summary>
        /// <param name="segmentStart">
        /// A value containing an extreme of the segment used to create the quad border.
        /// </param>
        /// <param name="segmentEnd">
        /// A value containing the other extreme of the segment used to create the quad border.
        /// </param>
        /// <param name="extrusionVector">
        /// A value containing the extrusion vector. This value may be equal to the <see cref="ExtrudedGeometryVector.ExtrusionVector"/>
        /// transformed by the <see cref="ExtrudedGeometryVector.Transformation"/> if defined.
        /// </param>
        /// <param name="normalizedExtrusionVector">
        /// A value containing the normalized form of the <paramref name="extrusionVector"/>.
        /// </param>
        /// <param name="height">
        /// A value containing the height of the extruded geometry.
        /// </param>
        /// <returns>
        /// A <see cref="ISurface{T}"/> corresponding to the quad.
        /// </returns>
        private static ISurface<Vector3> CreateQuadBorder(Vector3 segmentStart, Vector3 segmentEnd, Vector3 extrusionVector, Vector3 normalizedExtrusionVector, double height)
        {
            var diffVector = segmentEnd - segmentStart;
            // A dot product near zero means the segment is perpendicular to the sweep, so the wall
            // is a true rectangle; otherwise the wall is a parallelogram.
            var dot = diffVector.DotProduct(extrusionVector);
            const double delta = 1E-06;

            // The tolerance is absolute, so it is applied to the raw product of the two lengths.
            // Segment (0,0,0)-(2,0,0) with vector (0,0,3) gives 0 and a 2 by 3 rectangle; with
            // vector (1,0,3) it gives 2 and a polygon.
            if (dot > -delta && dot < delta)
            {
                // The frame's origin is at the segment end and its first axis points back toward
                // the start. The rectangle has its origin at the bottom left, is as wide as the
                // segment and as tall as the height, and so spans the wall.
                var origin = segmentEnd;

                var direction = diffVector.Negated.Normalized;
                // For direction (-1,0,0) and sweep (0,0,1) the third axis is (0,1,0), which
                // completes the frame.
                var side = direction.CrossProduct(normalizedExtrusionVector);

                // Rows hold the three axes and, in the last row, the origin.
                var localTransformation = new MatrixD3()
                {
                    R1 = new Vector4(direction, 0),
                    R2 = new Vector4(normalizedExtrusionVector, 0),
                    R3 = new Vector4(side, 0),
                    R4 = new Vector4(origin, 1)
                };

                // Width is the segment length, height the passed height.
                var quad = new Rectangle(diffVector.Norm, height, OriginLocation.LeftBottom, GeometryWithBorderModes.All, localTransformation);

                // Sealed before it is returned, like the caps.
                quad.Seal();

                return quad;
            }
            else
            {
                var a = segmentStart;
                var b = segmentEnd;
                var c = b + extrusionVector;
                var d = a + extrusionVector;

                // Corners run top start, top end, end, start, which fixes the polygon's winding.
                var polygon = new Polygon(new Vector3[] { d, c, b, a });

                polygon.Seal();

                return polygon;
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A deserialization type activator of the <see cref="ExtrudedGeometryVector"/> class.
        /// </summary>
        public class Activator : ExtrudedGeometry.Activator
        {
            /// <inheritdoc/>
            public override object CreateObject(IDeserializationData data)
            {
                // Keys must match those written by Serialize; the vector constructor is used, so
                // the stored vector is restored unchanged.
                var baseGeometry = (IExtrudable)data.GetPropertyValue("Base");
                var extrusionVector = (Vector3)data.GetPropertyValue(nameof(ExtrudedGeometryVector.ExtrusionVector));
                var bidirectional = (Boolean)data.GetPropertyValue(nameof(ExtrudedGeometryVector.Bidirectional));

                return new ExtrudedGeometryVector(baseGeometry, extrusionVector, bidirectional);
            }
        }

        /// <summary>
        /// Represents an surface created by translating the bottom of a geometry.
        /// </summary>
        [GeometryActivator(typeof(ExtrudedSurface.Activator))]
        public class ExtrudedSurface : Geometry<Vector3>, IParametricSurface<Vector3>, ISurface<Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, IArea, IPlaneIntersectable
        {
            #region Static Members

            /// <summary>
            /// Closed interval [0, 1] for V: 0 and 1 mark the two ends of the sweep.
            /// </summary>
            private static readonly IInterval<double> _vInterval = new Interval<double>(0, true, 1, true);

            #endregion

            #region Fields

            /// <summary>
            /// Curve that is swept; the surface does not copy it.
            /// </summary>
            private IParametricCurve<Vector3> _bottom;
            /// <summary>
            /// Sweep vector, used as is, in the curve's space.
            /// </summary>
            private Vector3 _extrusionVector;

            #endregion

            #region Activators

            /// <summary>
            /// Represents an activator of a <see cref="ExtrudedSurface"/> instance.
            /// </summary>
            [Serializable]
            public class Activator : Geometry<Vector3>.Activator
            {
                /// <inheritdoc/>
                public override object CreateObject(IDeserializationData data)
                {
                    // All state goes through the constructor, which is why FillProperties has
                    // nothing to do.
                    return new ExtrudedSurface(data.GetPropertyValue("Bottom") as IParametricCurve<Vector3>, (Vector3)data.GetPropertyValue(nameof(ExtrudedGeometryVector.ExtrusionVector)));
                }

                /// <inheritdoc/>
                public override void FillProperties(IDeserializationData data, Object item) { }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ExtrudedSurface"/> class.
            /// </summary>
            /// <param name="bottom">
            /// A value containing the curve that define the extruded surface.
            /// </param>
            /// <param name="extrusionVector">
            /// A value containing a vector direction where the <paramref name="bottom"/> will be extruded.
            /// </param>
            public ExtrudedSurface(IParametricCurve<Vector3> bottom, Vector3 extrusionVector)
            {
                // A null curve is rejected here, so every member below can use _bottom without
                // checking.
                ValidationHelper.ValidateNonNullArgument(bottom, nameof(bottom));

                _bottom = bottom;
                _extrusionVector = extrusionVector;
            }

            #endregion

            #region IParametricSurface

            bool IParametricSurface<Vector3>.UClosed
            {
                // The surface closes in U exactly when the curve is closed; the V ends are never
                // grouped.
                get { return this._bottom.IsClosed; }
            }

            bool IParametricSurface<Vector3>.VBeginGrouped
            {
                get { return false; }
            }

            bool IParametricSurface<Vector3>.VEndGrouped
            {
                get { return false; }
            }

            /// <summary>
            /// U is the curve's own parameter; V always spans [0, 1].
            /// </summary>
            IInterval<double> IParametricSurface<Vector3>.UInterval => this._bottom.TInterval;

            IInterval<double> IParametricSurface<Vector3>.VInterval => _vInterval;

            int IParametricSurface<Vector3>.UCount(double step, bool forceSplit) => this._bottom.TCount(step, forceSplit);

            int IParametricSurface<Vector3>.VCount(double step, bool forceSplit)
            {
                if (forceSplit)
                {
                    // Samples along the sweep: length 2.5 with step 1 gives ceil(2.5) + 1 = 4
                    // rows. At least 2 are kept, so both ends are present.
                    var count = Convert.ToInt32(System.Math.Ceiling(this._extrusionVector.Norm / step)) + 1;
                    if (count < 2) count = 2;
                    return count;
                }

                // Without a forced split, only the two ends are sampled along V.
                return 2;
            }

            void IParametricSurface<Vector3>.Positions(bool transform, Vector2[] uvs, IList<Vector3> positions)
            {
                var buffer = new List<Vector3>(1);
                var crv = this._bottom;

                var uv = new Double[1];
                // Length of the V interval, which is 1.
                var v = _vInterval.Length();

                foreach (var point in uvs)
                {
                    uv[0] = point.X1;

                    crv.Positions(transform: transform, t: uv, positions: buffer);

                    // The offset is the vector times (1 - V), so V = 0 lies a full vector from the
                    // curve and V = 1 on the curve; V = 0.25 gives 0.75 of the vector.
                    positions.Add(buffer[0] + this._extrusionVector * (v - point.X2));

                    // The one-element buffer is reused for every sample and must be cleared each
                    // time.
                    buffer.Clear();
                }
            }

            void IParametricSurface<Vector3>.Normals(bool transform, Vector2[] uvs, IList<Vector3> normals)
            {
                var buffer = new List<Vector3>(1);
                var crv = this._bottom;

                var uv = new Double[1];

                foreach (var point in uvs)
                {
                    uv[0] = point.X1;
                    crv.Tangents(transform: transform, t: uv, tangents: buffer);

                    // Normal from the unit curve tangent and the unit sweep direction, with the
                    // result negated.
                    var normal1 = buffer[0].Normalized;
                    var normal2 = this._extrusionVector.Normalized;

                    normals.Add(-Plane.NormalFromVectors(normal1, normal2));

                    buffer.Clear();
                }
            }

            void IParametricSurface<Vector3>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
            {
                // U is divided by the parameter length without subtracting the start; with
                // interval 0..4, U = 1 gives 0.25. V is passed through unchanged.
                var bottomLength = this._bottom.TInterval.Length();

                foreach (var uv in uvs)
                {
                    textureCoordinates.Add(new Vector2(uv.X1 / bottomLength, uv.X2));
                }
            }

            #endregion

            #region ISurface

            /// <inheritdoc/>
            public Boolean IsValidSurface
            {
                // Validity follows the curve.
                get { return this._bottom.IsValidCurve; }
            }

            /// <inheritdoc cref="ISurface{T}.Flip"/>
            public void Flip()
            {
                // The surface cannot be flipped and throws if asked.
                throw new NotSupportedException();
            }

            #endregion

            #region IMeshable

            /// <inheritdoc/>
            public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
            {
                // Invalid surfaces add nothing to the mesh; valid ones go to the mesher from the
                // parameters.
                if (IsValidSurface)
                {
                    parameters.SurfaceMesher.Mesh(this, mesh, parameters);
                }
            }

            #endregion

            #region Geometry

            /// <inheritdoc/>
            public override Int32 Dimension
            {
                get { return 3; }
            }

            /// <inheritdoc/>
            public override String Name
            {
                get { return ResourceValue<String>.GetValue(nameof(ExtrudedSurface)); }
            }

            /// <inheritdoc/>
            public override bool IsTransformable
            {
                // Not transformable: DoTransform throws, so callers must move the curve or the
                // vector instead.
                get { return false; }
            }

            #endregion

            #region IArea

            /// <inheritdoc/>
            public Boolean HasArea
            {
                // Reports an area even when Area below returns 0.
                get { return true; }
            }

            /// <inheritdoc/>
            public Double Area
            {
                get
                {
                    // Perimeter times sweep length, and only when the curve provides a
                    // circumference; otherwise 0.
                    if (_bottom is ICircumference circumference)
                    {
                        return circumference.Circumference * _extrusionVector.Norm;
                    }

                    return 0;
                }
            }

            #endregion

            #region IEquatable

            /// <inheritdoc/>
            public override bool Equals(Geometry.IGeometry other, Tolerances tolerances)
            {
                // Equality checks are not supported and throw.
                throw new NotSupportedException();
            }

            #endregion

            #region ISerializable

            /// <inheritdoc/>
            public override void Serialize(ISerializationData data)
            {
                // The key "Bottom" and the ExtrusionVector name must match what the nested
                // Activator reads.
                data.Add(this._bottom, "Bottom", SerializationType.Unknown);
                data.AddValueType(_extrusionVector, nameof(ExtrudedGeometryVector.ExtrusionVector));
            }

            #endregion

            #region IPlaneIntersectable

            /// <inheritdoc/>
            public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
            {
                // If the curve itself crosses the plane, the surface does too.
                var intersection = (this._bottom as IGeometry).Intersection(normal, d, tolerance);

                if (intersection == PlaneIntersection.Intersects)
                {
                    return PlaneIntersection.Intersects;
                }

                // A clone moved by the vector stands for the far edge of the sweep.
                var bottom2 = this._bottom.Clone() as IParametricCurve<Vector3>;

                bottom2.Transform(MatrixD3.Translation(this._extrusionVector));

                var intersection2 = (bottom2 as IGeometry).Intersection(normal, d, tolerance);

                // The far edge crossing the plane, or lying on the other side from the curve,
                // means the surface crosses it.
                if (intersection2 == PlaneIntersection.Intersects || intersection2 != intersection)
                {
                    return PlaneIntersection.Intersects;
                }

                return intersection2;
            }

            #endregion

            #region IGeometry

            /// <inheritdoc/>
            public override void AddSnapData(SnapData<Vector3> snapData)
            {

            }

            /// <inheritdoc/>
            public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, Double> transformation)
            {
                // The box of the curve and the box of the curve moved by the vector together cover
                // the straight sweep between them.
                this._bottom.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);

                var translationMatrix = MatrixD3.Translation(this._extrusionVector);

                // The move is applied before the caller's transformation, so it acts in the
                // curve's space.
                this._bottom.GrowBoundingBox(ref minCorner, ref maxCorner, translationMatrix.AppendIfNotNull(transformation));
            }

            /// <inheritdoc/>
            public override void FillGeometryHashCode(GeometryValueHash hash)
            {
                // Curve data first, then the vector bytes.
                this._bottom.FillGeometryHashCode(hash);
                this._extrusionVector.AddBytes(hash.ValueHashCodes);
            }

            /// <inheritdoc/>
            public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, Double> transformation)
            {
                // The caller's transformation is converted to a matrix once and kept by the
                // intersectable.
                return new ExtrudedSurfaceIntersectable(this._bottom, this._extrusionVector, transformation.ToMatrixD3());
            }

            /// <inheritdoc/>
            protected override void DoTransform(ITransformation<Vector3, Double> transformation)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region Nested types

            /// <summary>
            /// A <see cref="IIntersectable{T}"/> for <see cref="ExtrudedSurface"/> instance.
            /// </summary>
            public class ExtrudedSurfaceIntersectable : IIntersectable<Vector3>
            {
                #region Fields

                /// <summary>
                /// Transformation from the curve's space to the query space; queries apply its
                /// inverse first.
                /// </summary>
                private MatrixD3 _transformation;
                /// <summary>
                /// Maps curve space into a frame whose third axis is the sweep: X1 and X2 hold the
                /// 2D problem and X3 the height along the sweep.
                /// </summary>
                private MatrixD3 _2dTransformation;

                private IParametricCurve<Vector3> _bottom;
                /// <summary>
                /// Intersectable for the curve in 2D, used for ray hits.
                /// </summary>
                private IIntersectable<Vector2> _bottom2DIntersectable;
                /// <summary>
                /// Intersectable for the curve in 3D, used for SurfaceContains.
                /// </summary>
                private IIntersectable<Vector3> _bottomIntersectable;
                /// <summary>
                /// Length of the sweep; heights outside [0, length] are outside the surface, within
                /// tolerance.
                /// </summary>
                private double _extrusionVectorNorm;
                /// <summary>
                /// Set when the curve's plane normal points along the sweep; it reverses the
                /// normals of ray hits.
                /// </summary>
                private Boolean _flipped;

                #endregion

                #region Constructors

                /// <summary>
                /// Creates the <see cref="ExtrudedSurfaceIntersectable"/> instance with the specified <paramref name="bottom"/>
                /// and <paramref name="transformation"/> for its curve.
                /// </summary>
                /// <param name="bottom">
                /// The base curve of the <see cref="ExtrudedSurface"/> generating it.
                /// </param>
                /// <param name="extrusionVector">
                /// The vector along which the <paramref name="bottom"/> is extruded.
                /// </param>
                /// <param name="transformation">
                /// A 3D transformation <see cref="MatrixD3"/> applied to all data in space for intersection checking.
                /// </param>
                public ExtrudedSurfaceIntersectable(IParametricCurve<Vector3> bottom, Vector3 extrusionVector, MatrixD3 transformation)
                {
                    _extrusionVectorNorm = extrusionVector.Norm;

                    _bottom = bottom;
                    _transformation = transformation;

                    var bottomTransformation = (bottom as IGeometryWithTransformation<Vector3>)?.Transformation;

                    if (bottomTransformation == null)
                    {
                        // Without a curve transformation, a rotation about the origin built from
                        // the sweep direction and E3 defines the frame.
                        _2dTransformation = MatrixD3.Rotation(extrusionVector.Normalized, Vector3.E3, Vector3.Zero);
                    }
                    else
                    {
                        // With one, its inverse takes points into the curve's local frame.
                        _2dTransformation = bottomTransformation.Inverse.ToMatrixD3();
                    }

                    // Requires the curve to be an I2DCollapsible and an IPlanarGeometry, since it
                    // is cast to both here.
                    var bottom2D = (bottom as I2DCollapsible).CreateNonTransformed2DEquivalent();

                    _bottom2DIntersectable = bottom2D.CreateIntersectable(null);
                    _bottomIntersectable = _bottom.CreateIntersectable(null);
                    // A positive dot product sets the flag that reverses normals.
                    _flipped = (bottom as IPlanarGeometry).PlaneNormal.DotProduct(extrusionVector) > 0;
                }

                #endregion

                #region IIntersectable

                /// <inheritdoc/>
                public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
                {
                    // Query line into curve space, then into the frame.
                    _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                    _2dTransformation.TransformLine(ref lineStart, ref lineDirection);

                    var backTransformation = _2dTransformation.Inverse;

                    var dir2 = lineDirection.X12;

                    // A line with almost no X1,X2 part runs along the sweep and cannot be resolved
                    // in 2D, so no points are added.
                    if (dir2.AbsMaxComponent < 5E-15)
                    {
                        return;
                    }

                    var intersections = new List<PointIntersection<Vector2>>();

                    // 2D hits between the projected line and the curve; each is lifted back to 3D
                    // below.
                    _bottom2DIntersectable.IntersectionPoints(intersections, lineStart.X12, dir2, lineType, tolerance);

                    foreach (var intersection in intersections)
                    {
                        var with = Vector3.Zero;

                        var valid = false;

                        // The hit is lifted back to the 3D line through its larger 2D direction
                        // component, which avoids dividing by a near-zero value.
                        if (dir2.AbsMaxComponentIndex == 0)
                        {
                            valid = Line.XValueIntersection(intersection.Point.X1, lineStart, lineDirection, lineType, tolerance, ref with);
                        }
                        else
                        {
                            valid = Line.YValueIntersection(intersection.Point.X2, lineStart, lineDirection, lineType, tolerance, ref with);
                        }

                        if (valid)
                        {
                            // Nearest curve point, found in curve space and mapped into the frame,
                            // so the height above it can be read from X3.
                            var p = _2dTransformation.TransformPoint(_bottom.ClosestPointTo(backTransformation.TransformPoint(with)));

                            var dist = with.X3 - p.X3;

                            // The height must fall within the sweep. With length 3 and tolerance
                            // 0.01, 3.005 passes and 3.02 fails.
                            if (dist >= -tolerance && dist <= _extrusionVectorNorm + tolerance)
                            {
                                // The 2D normal gets a zero third component in the frame; it is
                                // negated when flipped, then mapped back through both
                                // transformations.
                                var normal = new Vector3(intersection.Normal.X1, intersection.Normal.X2, 0);

                                if (_flipped)
                                    normal.Negate();

                                backTransformation.TransformLine(ref with, ref normal);
                                _transformation.TransformLine(ref with, ref normal);

                                buffer.Add(new PointIntersection<Vector3>(with, normal));
                            }
                        }
                    }
                }

                /// <inheritdoc/>
                public Boolean Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
                {
                    // Same steps as IntersectionPoints, but stops at the first valid hit.
                    _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                    _2dTransformation.TransformLine(ref lineStart, ref lineDirection);

                    var backTransformation = _2dTransformation.Inverse;

                    var dir2 = lineDirection.X12;

                    if (dir2.AbsMaxComponent < 5E-15)
                    {
                        return false;
                    }

                    var intersections = new List<PointIntersection<Vector2>>();

                    _bottom2DIntersectable.IntersectionPoints(intersections, lineStart.X12, dir2, lineType, tolerance);

                    foreach (var intersection in intersections)
                    {
                        var with = Vector3.Zero;

                        var valid = false;

                        if (dir2.AbsMaxComponentIndex == 0)
                        {
                            valid = Line.XValueIntersection(intersection.Point.X1, lineStart, lineDirection, lineType, tolerance, ref with);
                        }
                        else
                        {
                            valid = Line.YValueIntersection(intersection.Point.X2, lineStart, lineDirection, lineType, tolerance, ref with);
                        }

                        if (valid)
                        {
                            var p = _2dTransformation.TransformPoint(_bottom.ClosestPointTo(backTransformation.TransformPoint(with)));

                            var dist = with.X3 - p.X3;

                            // Same range test as in IntersectionPoints, written with negations.
                            if (!(dist < -tolerance) && !(dist > _extrusionVectorNorm + tolerance))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                /// <inheritdoc/>
                public Boolean Intersects(Vector3 point, double tolerance)
                {
                    // Always false; the point tests other than SurfaceContains return false as
                    // well.
                    return false;
                }

                /// <inheritdoc/>
                public Boolean SolidContains(Vector3 point, double tolerance)
                {
                    return false;
                }

                /// <inheritdoc/>
                public Boolean SurfaceContains(Vector3 point, double tolerance)
                {
                    // Only the query transformation is undone; the curve's plane is read in curve
                    // space.
                    _transformation.Inverse.TransformPoint(ref point);

                    var normal = (_bottom as IPlanarGeometry).PlaneNormal;
                    var d = (_bottom as IPlanarGeometry).PlaneD;

                    // The plane distance is negated, then must lie between -tolerance and the
                    // sweep length plus tolerance.
                    var distance = Plane.PointDistance(normal, d, point);

                    distance *= -1;

                    if (distance < -tolerance || distance > _extrusionVectorNorm + tolerance)
                    {
                        return false;
                    }

                    // A point within the height range counts only if its projection lies on the
                    // curve.
                    var projPoint = Plane.ProjectPointOnPlane(normal, d, point);

                    return _bottomIntersectable.CurveContains(projPoint, tolerance);
                }

                /// <inheritdoc/>
                public Boolean CurveContains(Vector3 point, double tolerance)
                {
                    return false;
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Represents a compound <see cref="IIntersectable{T}"/> for parametric geometries.
        /// </summary>
        public class CompoundIntersectable : IIntersectable<Vector3>
        {
            /// <summary>
            /// Vector used to build a segment from a queried point.
            /// </summary>
            private Vector3 _extrusionVector;
            /// <summary>
            /// Faces from CreateBorder, in that order: top, walls, bottom.
            /// </summary>
            private IIntersectable<Vector3>[] _intersectables;

            /// <summary>
            /// Creates the <see cref="CompoundIntersectable"/> instance with the specified <paramref name="intersectables"/>
            /// and <paramref name="extrusionVector"/> for itself.
            /// </summary>
            /// <param name="intersectables">
            /// The components that make this <see cref="IIntersectable{T}"/> instance.
            /// </param>
            /// <param name="extrusionVector">
            /// A 3D vector used to determine if a point is contained for <see cref="IPointIntersectable{T}.Intersects(T, double)"/> or
            /// <see cref="IIntersectable{T}.SolidContains(T, double)"/>.
            /// </param>
            public CompoundIntersectable(IIntersectable<Vector3>[] intersectables, Vector3 extrusionVector)
            {
                _intersectables = intersectables;
                _extrusionVector = extrusionVector;
            }

            /// <inheritdoc/>
            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                // All faces add into the same buffer, so hits arrive grouped by face.
                foreach (var intersectable in this._intersectables)
                {
                    intersectable.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
                }
            }

            /// <inheritdoc/>
            public Boolean Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                foreach (var intersectable in this._intersectables)
                {
                    // Returns on the first face hit.
                    if (intersectable.Intersects(lineStart, lineDirection, lineType, tolerance))
                        return true;
                }

                return false;
            }

            /// <inheritdoc/>
            public Boolean Intersects(Vector3 point, double tolerance)
            {
                // Builds the segment from the point along the vector and tests it against the
                // first face only.
                return this._intersectables[0].Intersects(point, _extrusionVector, LineTypes.Segment, tolerance);
            }

            /// <inheritdoc/>
            public Boolean SolidContains(Vector3 point, double tolerance)
            {
                // Same test as the point overload of Intersects.
                return this._intersectables[0].Intersects(point, _extrusionVector, LineTypes.Segment, tolerance);
            }

            /// <inheritdoc/>
            public Boolean SurfaceContains(Vector3 point, double tolerance)
            {
                foreach (var curve in this._intersectables)
                {
                    // any instead of all because if it is on the surface of one curve it isn't in the others.
                    if (curve.SurfaceContains(point, tolerance))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <inheritdoc/>
            public Boolean CurveContains(Vector3 point, double tolerance)
            {
                // Always false.
                return false;
            }
        }

        #endregion
    }
}
