/*
 * A modelling-layer 3D rectangle that wraps a math-library Rectangle held in MathGeometry and
 * forwards nearly every geometric query to it, covering curve, surface, border, meshing, area,
 * circumference and plane intersection. The Size, OriginLocation and Mode setters do not write the
 * wrapped geometry directly; they hand the inherited SetValue a delegate that performs the write.
 * The nested Activator rebuilds an instance from the stored "MathGeometry" property value.
 * DidMeshChanged flags Size and OriginLocation as mesh-affecting, and DoCreateSnapPoints supplies
 * corner and centre snap points.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3
{
    /// <summary>
    /// Some interfaces here share member names, such as IsValid, Contains, ClosestPointTo,
    /// HasBorder and Border. Those members are implemented explicitly, and each casts MathGeometry
    /// to the matching interface, so a caller gets curve or surface behaviour depending on the
    /// interface it uses.
    /// </summary>
    public class Rectangle : GeometryWithTransformation<Math.LinearAlgebra.Geometry.D3.Rectangle, Vector3>,
        IGeometryWithBorderMode<ICurve<Vector3>, Vector3>,
        IExtrudable,
        Math.LinearAlgebra.Geometry.D3.IExtrudable,
        Math.LinearAlgebra.Geometry.D3.IPlanarGeometry,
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
        Math.LinearAlgebra.Geometry.D3.I2DCollapsible
    {
        public new class Activator : Geometry<Math.LinearAlgebra.Geometry.D3.Rectangle, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The cast expects the stored value to be a math Rectangle; any other non-null
                // type throws InvalidCastException here.
                return new Rectangle((Math.LinearAlgebra.Geometry.D3.Rectangle)data.GetPropertyValue("MathGeometry"));
            }
        }

        public static readonly IProperty SizeProperty;

        public static readonly IProperty OriginLocationProperty;

        /// <summary>
        /// Runs once per type, so both descriptors exist before any instance can list them through
        /// AvailableProperties.
        /// </summary>
        static Rectangle()
        {
            SizeProperty = Common.PropertyDefinitions.Helper.PropertyOf<Rectangle>("Size", true, false, new ResourceValue<string>("Size"), null);
            OriginLocationProperty = Common.PropertyDefinitions.Helper.PropertyOf<Rectangle>("OriginLocation", true, false, new ResourceValue<string>("OriginLocation"), null);
        }

        public Rectangle()
            : base(new Math.LinearAlgebra.Geometry.D3.Rectangle())
        {
        }

        /// <summary>
        /// When no origin is given, the rectangle is placed with its lower-left corner at the
        /// origin.
        /// </summary>
        public Rectangle(Size2 size, OriginLocation location = OriginLocation.LowerLeftCorner)
            : base(new Math.LinearAlgebra.Geometry.D3.Rectangle(size, location))
        {
        }

        protected Rectangle(Math.LinearAlgebra.Geometry.D3.Rectangle geometry)
            : base(geometry)
        {
        }

        public Size2 Size
        {
            get
            {
                return MathGeometry.Size;
            }
            set
            {
                // Passes a change flag, the new value, the old value and a delegate; the wrapped
                // Size is changed only inside that delegate.
                SetValue("Size", value != Size, value, Size, delegate
                {
                    MathGeometry.Size = value;
                }, false);
            }
        }

        public OriginLocation OriginLocation
        {
            get
            {
                return MathGeometry.OriginLocation;
            }
            set
            {
                // The old value is read straight from MathGeometry, which is the same source the
                // getter uses.
                SetValue("OriginLocation", value != OriginLocation, value, MathGeometry.OriginLocation, delegate
                {
                    MathGeometry.OriginLocation = value;
                }, false);
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // The base properties come first, followed by Size and then OriginLocation.
                return Common.Collections.Helper.Concat(base.AvailableProperties, new IProperty[2] { SizeProperty, OriginLocationProperty });
            }
        }

        /// <summary>
        /// The as-cast yields null when the base bounding region is not a 3D IBoundingRegion.
        /// </summary>
        public Math.LinearAlgebra.Geometry.D3.IBoundingRegion BoundingRegion => base.BoundingRegion as Math.LinearAlgebra.Geometry.D3.IBoundingRegion;

        /// <summary>
        /// This is the curve view of validity; ISurface&lt;Vector3&gt;.IsValid further down may
        /// answer differently for the same rectangle.
        /// </summary>
        bool ICurve<Vector3>.IsValid => ((ICurve<Vector3>)MathGeometry).IsValid;

        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder => ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)MathGeometry).HasBorder;

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border => ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)MathGeometry).Border;

        public Math.LinearAlgebra.Geometry.D3.Plane Plane => MathGeometry.Plane;

        bool IParametricCurve<Vector3>.IsClosed => ((IParametricCurve<Vector3>)MathGeometry).IsClosed;

        IInterval<double> IParametricCurve<Vector3>.TInterval => ((IParametricCurve<Vector3>)MathGeometry).TInterval;

        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ICurve<Vector3>)MathGeometry).ClosestPointTo(point);
        }

        bool ICurve<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ICurve<Vector3>)MathGeometry).Contains(point, tolerance);
        }

        /// <summary>
        /// The transform flag is passed through unchanged, so the wrapped geometry alone decides
        /// whether t maps to transformed or local coordinates.
        /// </summary>
        Vector3 IParametricCurve<Vector3>.Position(bool transform, double t)
        {
            return ((IParametricCurve<Vector3>)MathGeometry).Position(transform, t);
        }

        Vector3 IParametricCurve<Vector3>.Tangent(bool transform, double t)
        {
            return ((IParametricCurve<Vector3>)MathGeometry).Tangent(transform, t);
        }

        int IParametricCurve<Vector3>.TCount(double step, bool forceSplit)
        {
            return ((IParametricCurve<Vector3>)MathGeometry).TCount(step, forceSplit);
        }

        public Math.LinearAlgebra.Geometry.IGeometry<Vector2> NonTransformed2DEquivalent
        {
            get
            {
                return MathGeometry.NonTransformed2DEquivalent;
            }
        }

        bool ISurface<Vector3>.IsValid => ((ISurface<Vector3>)MathGeometry).IsValid;

        bool IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder => ((IGeometryWithBorder<IPoint<Vector3>, Vector3>)MathGeometry).HasBorder;

        IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border => ((IGeometryWithBorder<IPoint<Vector3>, Vector3>)MathGeometry).Border;

        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ISurface<Vector3>)MathGeometry).Contains(point, tolerance);
        }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ISurface<Vector3>)MathGeometry).ClosestPointTo(point);
        }

        /// <summary>
        /// The compiler picks this overload or the surface one from the static type of parameters;
        /// both forward to the same-named overload on MathGeometry.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        public GeometryWithBorderModes Mode
        {
            get
            {
                return MathGeometry.Mode;
            }
            set
            {
                // Unlike the other two setters, this call has no change flag. Mode is also absent
                // from DidMeshChanged, so it counts as mesh-affecting only if the base
                // implementation says so.
                SetValue("Mode", value, MathGeometry.Mode, delegate
                {
                    MathGeometry.Mode = value;
                }, false);
            }
        }

        public IEnumerable<Vector3> Corners => MathGeometry.Corners;

        public void Flip()
        {
            MathGeometry.Flip();
        }

        public Vector3 Middle => MathGeometry.Middle;

        public Vector3 NonTransformMiddle => MathGeometry.NonTransformMiddle;

        public bool HasCircumference => MathGeometry.HasCircumference;

        public double Circumference => MathGeometry.Circumference;

        public bool HasArea => MathGeometry.HasArea;

        public double Area => MathGeometry.Area;

        public PlaneIntersection Intersection(Math.LinearAlgebra.Geometry.D3.Plane plane, double tolerance)
        {
            return MathGeometry.Intersection(plane, tolerance);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // For example, "Size" returns true without consulting the base, while any other name
            // such as "Mode" is decided by base.DidMeshChanged.
            return propertyName == "Size" || propertyName == "OriginLocation" || base.DidMeshChanged(propertyName);
        }

        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
            // The corners are already transformed by the wrapped geometry, but the middle below is
            // not and needs the transformation applied here.
            foreach (Vector3 transformedCorner in MathGeometry.TransformedCorners)
            {
                snapPoints.Add(Tuple.Create(transformedCorner, SnapPointType.Corner));
            }
            // The cast to object forces a plain reference null check that ignores any overloaded
            // == on the transformation type.
            if ((object)Transformation != null)
            {
                snapPoints.Add(Tuple.Create(Transformation.TransformPoint(MathGeometry.NonTransformMiddle), SnapPointType.Center));
            }
            else
            {
                // With no transformation, the local middle is the final position; the list ends
                // with the corners followed by a single centre point.
                snapPoints.Add(Tuple.Create(MathGeometry.NonTransformMiddle, SnapPointType.Center));
            }
        }
    }

}
