/*
 * Wraps a math-library slant-corner shape in three dimensions, described by a size, a removed
 * size, which corner is removed and an origin location. It presents that shape at once as surface,
 * curve, region and extrudable geometry. Almost every member forwards to MathGeometry. The four
 * shape parameters have property descriptors, are listed in AvailableProperties and are changed
 * only through SetValue. DidMeshChanged names them, so editing any one reports a mesh change. Snap
 * points come from the transformed corners, and the Activator restores the wrapper from a
 * deserialized math shape.
 */
#region

using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Helper = LorsaRa.Common.Collections.Helper;
using MathSlantCornerShape = LorsaRa.Math.LinearAlgebra.Geometry.D3.SlantCornerShape;

#endregion

namespace LorsaRa.Modelling.Geometry.D3
{
    public class SlantCornerShape
        : GeometryWithTransformation<MathSlantCornerShape, Vector3>,
            IGeometryWithBorderMode<ICurve<Vector3>, Vector3>,
            IExtrudable,
            LorsaRa.Math.LinearAlgebra.Geometry.D3.IExtrudable,
            IPlanarGeometry,
            ISurface<Vector3>,
            IGeometryWithBorder<ICurve<Vector3>, Vector3>,
            IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>,
            IParametricCurve<Vector3>,
            ICurve<Vector3>,
            IGeometryWithBorder<IPoint<Vector3>, Vector3>,
            IMeshable<ICurveMeshParameters<Vector3>, Vector3>,
            IRegion,
            ICircumference,
            IArea,
            I2DCollapsible
    {
        #region Properties

        /// <summary>
        /// Descriptors for the four shape parameters; their name strings match the ones passed to
        /// SetValue and tested in DidMeshChanged, so renaming one means changing all three places.
        /// </summary>
        public static readonly IProperty SizeProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SlantCornerShape>(
                "Size", true, false, new ResourceValue<string>("Size"), null);

        public static readonly IProperty RemovedSizeProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SlantCornerShape>(
                "RemovedSize", true, false, new ResourceValue<string>("RemovedSize"), null);

        public static readonly IProperty RemovedCornerProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SlantCornerShape>(
                "RemovedCorner", true, false, new ResourceValue<string>("RemovedCorner"), null);

        public static readonly IProperty OriginLocationProperty =
            LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SlantCornerShape>(
                "OriginLocation", true, false, new ResourceValue<string>("OriginLocation"), null);

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every parameter at whatever defaults the math shape's parameterless constructor
        /// gives.
        /// </summary>
        public SlantCornerShape()
            : base(new MathSlantCornerShape())
        {
        }

        /// <summary>
        /// All four values go unchanged to the math shape; nothing is checked here.
        /// </summary>
        public SlantCornerShape(Size2 size, Size2 removedSize, CornerShape.Corner removedCorner, OriginLocation location)
            : base(new MathSlantCornerShape(size, removedSize, removedCorner, location))
        {
        }

        /// <summary>
        /// Used by the Activator to wrap an already deserialized math shape without rebuilding it.
        /// </summary>
        protected SlantCornerShape(MathSlantCornerShape geometry)
            : base(geometry)
        {
        }

        #endregion

        #region Public Properties

        public Size2 Size
        {
            get { return MathGeometry.Size; }
            // SetValue gets the name, the new value, the current value and an action that writes
            // the new value into the math shape.
            set { SetValue("Size", value, MathGeometry.Size, () => MathGeometry.Size = value, false); }
        }

        public Size2 RemovedSize
        {
            get { return MathGeometry.RemovedSize; }
            set
            {
                SetValue("RemovedSize", value, MathGeometry.RemovedSize, () => MathGeometry.RemovedSize = value, false);
            }
        }

        public CornerShape.Corner RemovedCorner
        {
            get { return MathGeometry.RemovedCorner; }
            set
            {
                SetValue("RemovedCorner", value, MathGeometry.RemovedCorner,
                    () => MathGeometry.RemovedCorner = value, false);
            }
        }

        public OriginLocation OriginLocation
        {
            get { return MathGeometry.OriginLocation; }
            set
            {
                SetValue("OriginLocation", value, MathGeometry.OriginLocation,
                    () => MathGeometry.OriginLocation = value, false);
            }
        }

        #endregion

        #region Overrides and Implementations
        /// <summary>
        /// Appends the four descriptors after the base class's list, in the order Size,
        /// RemovedSize, RemovedCorner, OriginLocation.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return
                    Helper.Concat(base.AvailableProperties,
                        SizeProperty, RemovedSizeProperty, RemovedCornerProperty, OriginLocationProperty);
            }
        }

        public Plane Plane
        {
            get { return MathGeometry.Plane; }
        }

        public LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2> NonTransformed2DEquivalent
        {
            get { return MathGeometry.NonTransformed2DEquivalent; }
        }

        public IBoundingRegion BoundingRegion
        {
            get { return MathGeometry.BoundingRegion; }
        }
        public PlaneIntersection Intersection(Plane plane, double tolerance)
        {
            return MathGeometry.Intersection(plane,tolerance);
        }

        public bool IsClosed
        {
            get { return MathGeometry.IsClosed; }
        }
        public LorsaRa.Common.Containments.IInterval<double> TInterval
        {
            get { return MathGeometry.TInterval; }
        }

        /// <summary>
        /// Both the transform flag and t are passed on unchanged; the math shape alone computes the
        /// position.
        /// </summary>
        public Vector3 Position(bool transform, double t)
        {
            return MathGeometry.Position(transform,t);
        }

        public Vector3 Tangent(bool transform, double t)
        {
            return MathGeometry.Tangent(transform,t);
        }
        public int TCount(double step, bool forceSplit)
        {
            return MathGeometry.TCount(step, forceSplit);
        }

        public Vector3 ClosestPointTo(Vector3 point)
        {
            return MathGeometry.ClosestPointTo(point);
        }

        public bool Contains(Vector3 point, double tolerance)
        {
            return MathGeometry.Contains(point, tolerance);
        }

        /// <summary>
        /// The point-border and curve-border interfaces both declare HasBorder and Border, so both
        /// pairs are implemented explicitly; this pair casts MathGeometry to the point-border
        /// interface to reach its matching implementation.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder
        {
            get { return ((IGeometryWithBorder<IPoint<Vector3>, Vector3>) MathGeometry).HasBorder; }
        }

        IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border
        {
            get { return ((IGeometryWithBorder<IPoint<Vector3>, Vector3>) MathGeometry).Border; }
        }

        /// <summary>
        /// One of two Mesh overloads; the compiler picks this one for curve mesh parameters and the
        /// later one for surface mesh parameters, each forwarding to the math overload with the
        /// same parameter type.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        /// <summary>
        /// The curve pair uses MathGeometry's own HasBorder and Border members directly, with no
        /// cast.
        /// </summary>
        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder
        {
            get { return MathGeometry.HasBorder; }
        }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border
        {
            get { return MathGeometry.Border; }
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            // Mode is not named in this class's DidMeshChanged, so whether a Mode change counts as
            // a mesh change is left to the base class.
            set { SetValue("Mode", value, MathGeometry.Mode, () => MathGeometry.Mode = value, false); }
        }

        /// <summary>
        /// Changes the math shape directly instead of going through SetValue, so no property name
        /// is reported for a flip.
        /// </summary>
        public void Flip()
        {
            MathGeometry.Flip();
        }

        public Vector3 Middle
        {
            get { return MathGeometry.Middle; }
        }

        public bool HasCircumference
        {
            get { return MathGeometry.HasCircumference; }
        }

        public double Circumference
        {
            get { return MathGeometry.Circumference; }
        }

        public bool HasArea
        {
            get { return MathGeometry.HasArea; }
        }

        public double Area
        {
            get { return MathGeometry.Area; }
        }

        /// <summary>
        /// Appends one Corner snap point per entry of TransformedCorners to the caller's list
        /// without clearing it; a shape with five transformed corners adds five entries after any
        /// already present.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
            foreach (Vector3 corner in MathGeometry.TransformedCorners)
                snapPoints.Add(Tuple.Create(corner, SnapPointType.Corner));
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns true for any of the four shape parameters; every other name, Mode included, is
        /// decided by the base class.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return
                propertyName == "Size" ||
                propertyName == "RemovedSize" ||
                propertyName == "RemovedCorner" ||
                propertyName == "OriginLocation" ||
                base.DidMeshChanged(propertyName);
        }
        #endregion

        #region Activator

        /// <summary>
        /// Declared with new to hide the base Activator; a non-null stored "MathGeometry" value
        /// that is not a MathSlantCornerShape makes the cast throw InvalidCastException.
        /// </summary>
        public new class Activator : Geometry<MathSlantCornerShape, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new SlantCornerShape((MathSlantCornerShape)data.GetPropertyValue("MathGeometry"));
            }
        }

        #endregion
    }
}
