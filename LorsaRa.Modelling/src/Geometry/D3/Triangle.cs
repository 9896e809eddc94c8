using System;
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Common;
using MathHelper = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper;
using MathTriangle = LorsaRa.Math.LinearAlgebra.Geometry.D3.Triangle;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Containments;
using System.Linq;
using IMesh = LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3>;
using ICurveMeshParameters = LorsaRa.Math.LinearAlgebra.Geometry.ICurveMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3>;
using ISurfaceMeshParameters = LorsaRa.Math.LinearAlgebra.Geometry.ISurfaceMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3>;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.Properties;

namespace LorsaRa.Modelling.Geometry.D3
{
    /// <summary>
    /// Represents a triangle, that is a polygon with 3 vertices in the 3D model space.
    /// </summary>
    public class Triangle : Geometry<MathTriangle, Vector3>,
        IGeometryWithBorderMode<ICurve<Vector3>, Vector3>,
        IExtrudable,
        LorsaRa.Math.LinearAlgebra.Geometry.D3.IExtrudable,
        IPlanarGeometry,
        ISurface<Vector3>,
        IGeometryWithBorder<ICurve<Vector3>, Vector3>,
        IMeshable<ISurfaceMeshParameters, Vector3>,
        IParametricCurve<Vector3>,
        ICurve<Vector3>,
        IGeometryWithBorder<IPoint<Vector3>, Vector3>,
        IMeshable<ICurveMeshParameters, Vector3>,
        IRegion,
        ICircumference,
        IArea,
        IGeometry,
        LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry,
        I2DCollapsible
    {
        /// <summary>
        /// The <see cref="IProperty"/> that represents the <see cref="MathTriangle.Point"/> at index 0 of this <see cref="Triangle"/>.
        /// </summary>
        public static readonly IProperty Point1Property = CreatePointProperty("Point1", 1);

        /// <summary>
        /// The <see cref="IProperty"/> that represents the <see cref="MathTriangle.Point"/> at index 1 of this <see cref="Triangle"/>.
        /// </summary>
        public static readonly IProperty Point2Property = CreatePointProperty("Point2", 2);

        /// <summary>
        /// The <see cref="IProperty"/> that represents the <see cref="MathTriangle.Point"/> at index 2 of this <see cref="Triangle"/>.
        /// </summary>
        public static readonly IProperty Point3Property = CreatePointProperty("Point3", 3);

        /// <summary>
        /// Initializes a new instance of <see cref="Triangle"/> with the specified
        /// <paramref name="p1"/>, <paramref name="p2"/> and <paramref name="p3"/>.
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <param name="p3">The third point.</param>
        public Triangle(Vector3 p1, Vector3 p2, Vector3 p3) : base(new MathTriangle(p1, p2, p3)) { }

        /// <summary>
        /// Initializes a new instance of <see cref="Triangle"/>.
        /// </summary>
        public Triangle() : base(default(MathTriangle)) { }

        /// <summary>
        /// Initializes a new instance of <see cref="Triangle"/> wrapping the specified <paramref name="geometry"/>.
        /// </summary>
        /// <param name="geometry">The geometry to wrap.</param>
        protected Triangle(MathTriangle geometry) : base(geometry) { }

        /// <summary>
        /// Gets or sets the point at index 0 of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Point1 { get { return MathGeometry.Point1; } set { SetValue("Point1", value, MathGeometry.Point1, () => MathGeometry.Point1 = value); } }

        /// <summary>
        /// Gets or sets the point at index 1 of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Point2 { get { return MathGeometry.Point2; } set { SetValue("Point2", value, MathGeometry.Point2, () => MathGeometry.Point2 = value); } }

        /// <summary>
        /// Gets or sets the point at index 2 of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Point3 { get { return MathGeometry.Point3; } set { SetValue("Point3", value, MathGeometry.Point3, () => MathGeometry.Point3 = value); } }

        /// <summary>
        /// Gets the geometric center of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Center { get { return Points.GeometricCenter(); } }

        /// <summary>
        /// Gets the <see cref="Plane"/> in which this <see cref="Triangle"/> resides.
        /// </summary>
        public Plane Plane { get { return MathGeometry.Plane; } }

        /// <summary>
        /// Gets the 2D equivalent of this <see cref="Triangle"/>.
        /// </summary>
        public LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2> NonTransformed2DEquivalent { get { return MathGeometry.NonTransformed2DEquivalent; } }

        /// <summary>
        /// Gets the normal of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Normal { get { return MathGeometry.Normal; } }

        /// <summary>
        /// Gets the segments of this <see cref="Triangle"/>.
        /// </summary>
        public IEnumerable<Line> Segments { get { return MathGeometry.Segments; } }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Triangle"/> is a valid curve.
        /// </summary>
        public Boolean IsValidCurve { get { return MathGeometry.IsValidCurve; } }

        /// <summary>
        /// Gets a value indicated whether this <see cref="Triangle"/> is a valid surface
        /// in the euclidean space.
        /// </summary>
        public Boolean IsValidSurface { get { return MathGeometry.IsValidSurface; } }

        /// <summary>
        /// Gets or sets the geometry mode of this <see cref="Triangle"/>.
        /// </summary>
        public GeometryWithBorderModes Mode { get { return MathGeometry.Mode; } set { MathGeometry.Mode = value; } }

        /// <summary>
        /// Gets the bounding region of this <see cref="Triangle"/>.
        /// </summary>
        public IBoundingRegion BoundingRegion { get { return base.BoundingRegion as IBoundingRegion; } }

        /// <summary>
        /// Gets boundaries of all properties that can be animated.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            // Only the three corners are listed. Mode and derived values such as Center, Normal
            // and Area follow from the corners and are not exposed as animatable properties.
            get { yield return Point1Property; yield return Point2Property; yield return Point3Property; }
        }

        #region IGeometry<...> Interface Implementation

        /// <summary>
        /// The explicit implementations below keep the curve view and the surface view apart. Both
        /// declare IsValid, HasBorder, Border, ClosestPointTo and Contains, so each forwards
        /// through a cast to the matching interface on the wrapped triangle.
        /// </summary>
        Boolean ICurve<Vector3>.IsValid { get { return ((ICurve<Vector3>)MathGeometry).IsValid; } }

        Boolean IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<IPoint<Vector3>, Vector3>)MathGeometry).HasBorder; } }

        IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<IPoint<Vector3>, Vector3>)MathGeometry).Border; } }

        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point) { return ((ICurve<Vector3>)MathGeometry).ClosestPointTo(point); }

        Boolean ICurve<Vector3>.Contains(Vector3 point, Double tolerance) { return ((ICurve<Vector3>)MathGeometry).Contains(point, tolerance); }

        #endregion

        #region IParametricCurve<...> Interface Implementation

        /// <summary>
        /// Parametric queries go straight to the wrapped triangle, so the parameter range and
        /// closure come entirely from it.
        /// </summary>
        Boolean IParametricCurve<Vector3>.IsClosed { get { return ((IParametricCurve<Vector3>)MathGeometry).IsClosed; } }

        IInterval<Double> IParametricCurve<Vector3>.TInterval { get { return ((IParametricCurve<Vector3>)MathGeometry).TInterval; } }

        Vector3 IParametricCurve<Vector3>.Position(Boolean transform, Double t) { return ((IParametricCurve<Vector3>)MathGeometry).Position(transform, t); }

        Vector3 IParametricCurve<Vector3>.Tangent(Boolean transform, Double t) { return ((IParametricCurve<Vector3>)MathGeometry).Tangent(transform, t); }

        Int32 IParametricCurve<Vector3>.TCount(Double step, Boolean forceSplit) { return ((IParametricCurve<Vector3>)MathGeometry).TCount(step, forceSplit); }

        #endregion

        #region ISurface<...> Interface Implementation

        Boolean ISurface<Vector3>.IsValid { get { return ((ISurface<Vector3>)MathGeometry).IsValid; } }

        /// <summary>
        /// The surface border is made of curves, while the curve border above is made of points.
        /// Which one a caller gets depends only on the interface it uses.
        /// </summary>
        Boolean IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)MathGeometry).HasBorder; } }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)MathGeometry).Border; } }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return ((ISurface<Vector3>)MathGeometry).ClosestPointTo(point); }

        Boolean ISurface<Vector3>.Contains(Vector3 point, Double tolerance) { return ((ISurface<Vector3>)MathGeometry).Contains(point, tolerance); }

        #endregion

        #region ISurface2<...> Interface Implementation

        /// <summary>
        /// Determines whether this surface contains the specified point
        /// within the specified tolerance.
        /// </summary>
        /// <param name="point">The point to determine whether is contained.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>True, if the specified point is contained. False, otherwise.</returns>
        public Boolean SurfaceContains(Vector3 point, Double tolerance) { return MathGeometry.SurfaceContains(point, tolerance); }

        #endregion

        #region IMeshable<...> Interface Implementation

        /// <summary>
        /// Creates a tassellation mesh from this <see cref="Triangle"/>.
        /// </summary>
        /// <param name="mesh">The target mesh.</param>
        /// <param name="parameters">The parameters to use to guide the creation process.</param>
        public void Mesh(IMesh mesh, ICurveMeshParameters parameters) { MathGeometry.Mesh(mesh, parameters); }

        /// <summary>
        /// Meshes the geometry.
        /// </summary>
        /// <param name="mesh">The target mesh.</param>
        /// <param name="parameters">The parameters to use to guide the creation process.</param>
        public void Mesh(IMesh mesh, ISurfaceMeshParameters parameters) { MathGeometry.Mesh(mesh, parameters); }

        #endregion

        #region ISurface2<...> Interface Implementation

        /// <summary>
        /// Flips this <see cref="Triangle"/>.
        /// </summary>
        public void Flip() { MathGeometry.Flip(); }

        #endregion

        #region IRegion Interface Implementation

        /// <summary>
        /// Gets the geometric center of this <see cref="Triangle"/>.
        /// </summary>
        public Vector3 Middle { get { return MathGeometry.Middle; } }

        #endregion

        #region ICircumference Interface Implementation

        /// <summary>
        /// Gets a value indicating whether this <see cref="Triangle"/>
        /// has a circumference.
        /// </summary>
        public Boolean HasCircumference { get { return MathGeometry.HasCircumference; } }

        /// <summary>
        /// Gets the circumference of this <see cref="Triangle"/>
        /// </summary>
        public Double Circumference { get { return MathGeometry.Circumference; } }

        #endregion

        #region IArea Interface Implementation

        /// <summary>
        /// Gets a value indicating whether this <see cref="Triangle"/> has an area.
        /// </summary>
        public Boolean HasArea { get { return MathGeometry.HasArea; } }

        /// <summary>
        /// Gets the area of this <see cref="Triangle"/>.
        /// </summary>
        public Double Area { get { return MathGeometry.Area; } }

        #endregion

        #region Triangle Specific Affairs

        /// <summary>
        /// Gets the intersection between this and the specified <paramref name="plane"/>.
        /// </summary>
        /// <param name="plane">The plane.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>A new <see cref="PlaneIntersection"/>.</returns>
        public PlaneIntersection Intersection(Plane plane, Double tolerance) { return MathGeometry.Intersection(plane, tolerance); }

        #endregion

        #region Geometry<...> Implementation

        /// <summary>
        /// Performs the creation of the snap points of this <see cref="Triangle"/>.
        /// Provided are 3 corners and a center.
        /// </summary>
        /// <param name="snapPoints">The collection of snap points.</param>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
            // Order matters to consumers that index the list: three corners in point order come
            // first, then the center. Four entries are always added.
            snapPoints.Add(new Tuple<Vector3, SnapPointType>(Point1, SnapPointType.Corner));
            snapPoints.Add(new Tuple<Vector3, SnapPointType>(Point2, SnapPointType.Corner));
            snapPoints.Add(new Tuple<Vector3, SnapPointType>(Point3, SnapPointType.Corner));
            // Center is the mean of the three corners. For corners (0,0,0), (3,0,0) and (0,3,0) it
            // gives (1,1,0).
            snapPoints.Add(new Tuple<Vector3, SnapPointType>(Center, SnapPointType.Center));
        }

        /// <summary>
        /// Determines whether the geometry mesh has changed with the property that
        /// represents the mesh with the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the property that contains the value.</param>
        /// <returns>True, if the property mesh has changed. False, otherwise.</returns>
        protected override Boolean DidMeshChanged(String propertyName)
        {
            // Only the three corner names count as a mesh change. Mode and the other properties
            // pass through without it, so a new property that moves a corner must be added here or
            // the mesh goes stale.
            return propertyName == "Point1" || propertyName == "Point2" || propertyName == "Point3";
        }

        #endregion

        /// <summary>
        /// A new array is built on every call, so callers can change it without touching the
        /// triangle.
        /// </summary>
        private Vector3[] Points { get { return new[] { Point1, Point2, Point3 }; } }

        /// <summary>
        /// Appends the corners in point order and leaves any existing entries in place.
        /// </summary>
        private void AddPoints(IList<Vector3> points)
        {
            points.Add(Point1);
            points.Add(Point2);
            points.Add(Point3);
        }

        private static IProperty CreatePointProperty(String propertyName, Int32 pointNumber)
        {
            // The same creation is shared by all three corner properties. The name passed in must
            // match the C# property name exactly, because the setters raise changes under those
            // same strings and DidMeshChanged compares against them.
            IProperty property = PropertyHelper.PropertyOf<Triangle>(propertyName, true, false, null);
            // The display name joins the localized point word with a one-based number, so
            // Point1Property shows as the point word plus " 1". This holds even though the corner
            // sits at index 0 of the underlying triangle.
            Metadata.Name[property.Metadata] = Resources.Point + " " + pointNumber;
            Metadata.IsReadOnly[property.Metadata] = false;
            // The property itself stays writable while its value is marked read-only. Editing
            // therefore goes through the Point setters rather than changing the vector value in
            // place.
            Metadata.IsReadOnlyValue[property.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[property.Metadata] = false;
            return property;
        }

        #region Activator

        /// <summary>
        /// Provides a base implementation of <see cref="IActivator"/>
        /// to activate new instances of <see cref="Triangle"/>.
        /// </summary>
        public class Activator : Geometry<ExtrudedGeometryPoint, Vector3>.Activator
        {
            /// <summary>
            /// Creates a new object from the specified <paramref name="data"/>.
            /// </summary>
            /// <param name="data">The data to convert to an object.</param>
            /// <returns>A new object.</returns>
            public override Object CreateObject(IDeserializationData data)
            {
                // Rebuilds from the saved "MathGeometry" value through the protected wrapping
                // constructor. Corner values come from that stored geometry, not from the Point1
                // to Point3 property entries. The cast throws if the stored value is not a
                // MathTriangle.
                return new Triangle((MathTriangle)data.GetPropertyValue("MathGeometry"));
            }
        }

        #endregion
    }
}
