using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using MathRectangle = LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle;

namespace LorsaRa.Modelling.Geometry.D2
{
    /// <summary>
    /// Provides a rectangle geometry that can be transformed, meshed and snapped to.
    /// </summary>
    /// <include file='doc.xml' path='doc/Classes/Class[@name="Rectangle"]/class/*' />
    public class Rectangle :
        GeometryWithTransformation<MathRectangle,Vector2>,
        IParametricCurve<Vector2>,
        ICurve<Vector2>,
        IGeometryWithBorder<IPoint<Vector2>, Vector2>,
        IMeshable<ICurveMeshParameters<Vector2>, Vector2>,
        ISurface<Vector2>,
        IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>,
        IGeometryWithBorderMode<ICurve<Vector2>, Vector2>,
        IGeometryWithBorder<ICurve<Vector2>, Vector2>
    {
        /// <summary>
        /// Represents the <see cref="Size"/> property.
        /// </summary>
        public readonly static IProperty SizeProperty;
        /// <summary>
        /// Represents the <see cref="OriginLocation"/> property.
        /// </summary>
        public readonly static IProperty OriginLocationProperty;

        /// <summary>
        /// The property descriptors are built once per type here, so every instance returns the
        /// same objects from AvailableProperties.
        /// </summary>
        static Rectangle()
        {
            SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Rectangle>(
                "Size", hasEditor: true, 
                displayName: new ResourceValue<string>("Size"));
            OriginLocationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Rectangle>(
                "OriginLocation", hasEditor: true,
                displayName: new ResourceValue<string>("OriginLocation"));
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Rectangle"/>
        /// with a default math rectangle.
        /// </summary>
        public Rectangle() : base(new MathRectangle())
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class 
        /// with the specified size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <remarks>
        /// This constructor defaults the <see cref="OriginLocation"/>
        /// values to <see cref="OriginLocation.LowerLeft"/>.
        /// </remarks>
        public Rectangle(Size2 size)
            : base(new MathRectangle(size, OriginLocation.LowerLeft))
        {        
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class
        /// with the specified equal side length.
        /// </summary>
        /// <param name="size">Equal size.</param>
        public Rectangle(double size)
            : base(new MathRectangle(size, OriginLocation.LowerLeft))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class
        /// with the specified math rectangle.
        /// </summary>
        /// <param name="rectangle">The math rectangle.</param>
        protected Rectangle(MathRectangle rectangle) : base(rectangle)
        {
        }

        #region bb Properties bb

        /// <include file='doc.xml' path='doc/Members/Member[@name="P:LorsaRa.Modelling.Geometry.D2.IGeometryWithSize`1.Size"]/*' />
        public Size2 Size
        {
            get { return MathGeometry.Size; }
            set
            {
                // The name passed to SetValue must match "Size" in DidMeshChanged, or a size
                // change will not mark the mesh as changed.
                SetValue("Size", value, MathGeometry.Size,
                  () => { MathGeometry.Size = value; },
                  false);
            }
        }

        /// <include file='doc.xml' path='doc/Members/Member[@name="P:LorsaRa.Modelling.Geometry.D2.IRectangle.Mode"]/*' />
        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            set
            {
                // Mode is not listed in DidMeshChanged, so changing it alone does not count as a
                // mesh change in this class.
                SetValue("Mode", value, MathGeometry.Mode,
                () => { MathGeometry.Mode = value; },
                false);
            }
        }
        /// <include file='doc.xml' path='doc/Members/Member[@name="P:LorsaRa.Modelling.Geometry.D2.IRectangle.OriginLocation"]/*' />
        public OriginLocation OriginLocation
        {
            get { return MathGeometry.OriginLocation; }
            set
            {
                // The name "OriginLocation" must stay in step with DidMeshChanged and with
                // OriginLocationProperty.
                SetValue("OriginLocation", value, MathGeometry.OriginLocation,
                () => { MathGeometry.OriginLocation = value; },
                false);
            }
        }

        /// <include file='doc.xml' path='doc/Members/Member[@name="P:LorsaRa.Modelling.Geometry.D2.IRectangle.Corners"]/*' />
        public IEnumerable<Vector2> Corners
        {
            get { return MathGeometry.Corners; }
        }
        #endregion
        #region IObject Overrides
        /// <summary>
        /// Gets a collection of <see cref="IProperty"/> that
        /// could be used to describe this object.
        /// </summary>
        /// <value>An enumeration of <see cref="IProperty"/>.</value>
        public override IEnumerable<IProperty> AvailableProperties
        {
            // Only Size and OriginLocation are added to the base list; Mode is not exposed as a
            // described property.
            get { return base.AvailableProperties.Concat(SizeProperty, OriginLocationProperty); }
        }
        #endregion


        /// <summary>
        /// The explicit interface members forward to the math rectangle, because this class is both
        /// a curve and a surface and each interface needs its own IsValid, Border, ClosestPointTo
        /// and Contains.
        /// </summary>
        bool ICurve<Vector2>.IsValid
        {
            get { return ((ICurve<Vector2>)MathGeometry).IsValid; }
        }

        /// <summary>
        /// HasBorder and Border exist twice: as points when the rectangle is seen as a curve, and
        /// as curves when it is seen as a surface.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector2>, Vector2>.HasBorder
        {
            get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).HasBorder; }
        }

        IEnumerable<IPoint<Vector2>> IGeometryWithBorder<IPoint<Vector2>, Vector2>.Border
        {
            get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).Border; }
        }

        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
        {
            return ((ICurve<Vector2>)MathGeometry).ClosestPointTo(point);
        }

        bool ICurve<Vector2>.Contains(Vector2 point, double tolerance)
        {
            return ((ICurve<Vector2>)MathGeometry).Contains(point, tolerance);
        }

        bool IParametricCurve<Vector2>.IsClosed
        {
            get { return ((IParametricCurve<Vector2>)MathGeometry).IsClosed; }
        }

        IInterval<double> IParametricCurve<Vector2>.TInterval
        {
            get { return ((IParametricCurve<Vector2>)MathGeometry).TInterval; }
        }

        Vector2 IParametricCurve<Vector2>.Position(bool transform, double t)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).Position(transform, t);
        }

        Vector2 IParametricCurve<Vector2>.Tangent(bool transform, double t)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).Tangent(transform, t);
        }

        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).TCount(step, forceSplit);
        }

        bool ISurface<Vector2>.IsValid
        {
            get { return ((ISurface<Vector2>)MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ICurve<Vector2>, Vector2>.HasBorder
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>)MathGeometry).HasBorder; }
        }

        IEnumerable<ICurve<Vector2>> IGeometryWithBorder<ICurve<Vector2>, Vector2>.Border
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>)MathGeometry).Border; }
        }

        /// <summary>
        /// This is the surface form of ClosestPointTo; the curve form above is a separate member,
        /// and the two can give different results for a point inside the rectangle.
        /// </summary>
        Vector2 ISurface<Vector2>.ClosestPointTo(Vector2 point)
        {
            return ((ISurface<Vector2>)MathGeometry).ClosestPointTo(point);
        }

        bool ISurface<Vector2>.Contains(Vector2 point, double tolerance)
        {
            return ((ISurface<Vector2>)MathGeometry).Contains(point, tolerance);
        }

        /// <include file='doc.xml' path='doc/Members/Member[@name="M:LorsaRa.Modelling.Geometry.IRectangle.Flip"]/*' />
        public void Flip()
        {
            MathGeometry.Flip();
        }

        /// <include file='doc.xml' path='doc/Members/Member[@name="M:LorsaRa.Modelling.Geometry.D2.ICircle.Mesh(LorsaRa.Math.LinearAlgebra.Geometry.IMesh{LorsaRa.Math.LinearAlgebra.Vector2},LorsaRa.Math.LinearAlgebra.Geometry.ICurveMeshParameters{LorsaRa.Math.LinearAlgebra.Vector2})"]/*' />
        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }
        /// <include file='doc.xml' path='doc/Members/Member[@name="M:LorsaRa.Modelling.Geometry.D2.IRectangle.Mesh(LorsaRa.Math.LinearAlgebra.Geometry.IMesh{LorsaRa.Math.LinearAlgebra.Vector2},LorsaRa.Math.LinearAlgebra.Geometry.ISurfaceMeshParameters{LorsaRa.Math.LinearAlgebra.Vector2})"]/*' />
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }
        /// <summary>
        /// Creates the snap points.
        /// </summary>
        /// <param name="snapPoints">The snap points.</param>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
        {
            // Corners come from TransformedCorners, but the centre uses the untransformed middle,
            // so the transformation is applied to it by hand below.
            foreach (var p in MathGeometry.TransformedCorners)
                snapPoints.Add(Tuple.Create(p, SnapPointType.Corner));
            // With no transformation the untransformed middle is already the final position.
            if (Transformation != null)
                snapPoints
                    .Add(Tuple.Create(Transformation.TransformPoint(MathGeometry.NonTransformMiddle),
                                      SnapPointType.Center));
            else
                snapPoints
                    .Add(Tuple.Create(MathGeometry.NonTransformMiddle, SnapPointType.Center));
        }
        
        /// <summary>
        /// Determines whether the [mesh for a property has changed] [the specified property name].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        protected override bool DidMeshChanged(string propertyName)
        {
            // Only Size and OriginLocation are checked by name here; any other property is left to
            // the base class.
            return propertyName == "Size" ||
                   propertyName == "OriginLocation" || base.DidMeshChanged(propertyName);
        }

        /// <summary>
        /// When there is a transformation each of the four corners is transformed one by one;
        /// otherwise the corners are added in their raw form.
        /// </summary>
        private void AddPoints(IList<Vector2> points)
        {
            if (HasTransformation)
            {
                // Indexes 0 to 3 assume Corners always holds exactly four points.
                points.Add(Transformation.TransformPoint(MathGeometry.Corners[0]));
                points.Add(Transformation.TransformPoint(MathGeometry.Corners[1]));
                points.Add(Transformation.TransformPoint(MathGeometry.Corners[2]));
                points.Add(Transformation.TransformPoint(MathGeometry.Corners[3]));
            }
            else
                points.Add(MathGeometry.Corners);
        }

        #region bb Activator bb
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Provides an activator for <see cref="Rectangle"/> type.
        /// </summary>
        public new class Activator : Modelling.Geometry<MathRectangle,Vector2>.Activator
        { /// <summary>
		/// Returns an object of <see cref="T:LorsaRa.Modelling.Geometry.D2.Rectangle"/>.
		/// </summary>
		/// <param name="data">The instance of <see cref="T:LorsaRa.Common.XML.IDeserializationData"/>.</param>
		/// <returns>The <see cref="T:LorsaRa.Modelling.Geometry.D2.Rectangle"/> instance.</returns>
		public override object CreateObject(IDeserializationData data) {
		// Only the math geometry is read here; the rest of the state is expected to be filled in
		// by the base activator's FillProperties.
		return new Rectangle ((LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle)data.GetPropertyValue ("MathGeometry"));
		}
        }
        // ReSharper restore InconsistentNaming
        #endregion
    }
}
