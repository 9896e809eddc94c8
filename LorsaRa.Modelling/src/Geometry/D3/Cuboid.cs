/*
 * Wraps a math-library cuboid, reached through MathGeometry, as an editable modelling object.
 * Every property setter routes its change through SetValue under a property name, and
 * DidMeshChanged maps those names to whether the mesh must be rebuilt. The name strings in the
 * setters, the static property definitions and DidMeshChanged therefore have to agree. Surface,
 * solid, meshing, intersection and border queries are forwarded unchanged to the math cuboid, each
 * through the interface it was asked through. Snap points come from the transformed corners, and
 * deserialization rebuilds the wrapper around a stored math cuboid.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra;
using Cuboid3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.Cuboid;
using IGeometry3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry;

namespace LorsaRa.Modelling.Geometry.D3
{
    /// <summary>
    /// Represents the specification of a 3D cuboid.
    /// </summary>
	public class Cuboid : GeometryWithTransformation<Cuboid3D, Vector3>,
		ISurface<Vector3>,
		IGeometryWithBorder<ICurve<Vector3>, Vector3>,
		IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>,
		ISolid<Vector3>,
		IGeometryWithBorderMode<ISurface<Vector3>, Vector3>,
		IGeometryWithBorder<ISurface<Vector3>, Vector3>,
		IGeometry3D
    {
		#region Static stuff
		/// <summary>
		/// These property definitions are published through AvailableProperties. Their names "Size"
		/// and "OriginLocation" are the same strings the setters pass to SetValue and
		/// DidMeshChanged tests.
		/// </summary>
		public static readonly IProperty SizeProperty;
		public static readonly IProperty OriginLocationProperty;
		/// <summary>
		/// Runs once before the type is first used, so both definitions exist before any instance
		/// lists its properties.
		/// </summary>
		static Cuboid()
		{
			SizeProperty = Common.PropertyDefinitions.Helper.PropertyOf<Cuboid>("Size", true, false, new ResourceValue<string>("Size"));
			OriginLocationProperty = Common.PropertyDefinitions.Helper.PropertyOf<Cuboid>("OriginLocation", true, false, new ResourceValue<string>("Origin"));
		}
		#endregion

		/// <summary>
		/// Each public constructor builds a fresh math cuboid and hands it to the base, which
		/// exposes it as MathGeometry. All shape state lives there rather than in fields of this
		/// class.
		/// </summary>
		public Cuboid()
            : base(new Cuboid3D())
        {
        }

        public Cuboid(Size3 size)
            : base(new Cuboid3D(size))
        {
        }

        public Cuboid(double width, double height, double depth)
            : base(new Cuboid3D(width, height, depth))
        {
        }

        /// <summary>
        /// Wraps a math cuboid that already exists; the Activator uses it so a deserialized cuboid
        /// keeps its stored geometry.
        /// </summary>
        protected Cuboid(Cuboid3D geometry)
            : base(geometry)
        {
        }

        public Size3 Size
        {
            get { return this.MathGeometry.Size; }
            // The current Size is passed as the old value and the lambda performs the write, so
            // SetValue sees both sides of the change under the name "Size".
            set { this.SetValue("Size", value, this.Size, () => this.MathGeometry.Size = value, false); }
        }

        public Size3 HalfSize
        {
            get { return this.MathGeometry.HalfSize; }
            // HalfSize writes the same math cuboid as Size, but is reported under its own name,
            // which DidMeshChanged also lists, so the mesh is rebuilt.
            set { this.SetValue("HalfSize", value, this.HalfSize, () => this.MathGeometry.HalfSize = value, false); }
        }

        /// <summary>
        /// Middle of the cuboid in its own coordinates, before Transformation is applied;
        /// read-only.
        /// </summary>
        public Vector3 NonTransformMiddle
        {
            get { return this.MathGeometry.NonTransformMiddle; }
        }

        /// <summary>
        /// Hides the base property to return the 3D bounding-region interface. The as-cast gives
        /// null when the base value is not of that type.
        /// </summary>
        public new IBoundingRegion BoundingRegion
        {
            get { return base.BoundingRegion as IBoundingRegion; }
        }

        public OriginLocation3D OriginLocation
        {
            get { return this.MathGeometry.OriginLocation; }
            set
            {
                // Unlike Size, this setter computes the changed flag itself and passes it to the
                // SetValue overload that takes one.
                var changed = value != this.OriginLocation;
                this.SetValue("OriginLocation",
                              changed,
                              value,
                              this.OriginLocation,
                              () => this.MathGeometry.OriginLocation = value,
                              false);
            }
        }

        public GeometryWithBorderModes Mode
        {
            get { return this.MathGeometry.Mode; }
            // The old mode is read straight from the math cuboid. "Mode" is not in
            // DidMeshChanged's list, so the base decides whether it rebuilds the mesh.
            set { this.SetValue("Mode", value, this.MathGeometry.Mode, () => this.MathGeometry.Mode = value, false); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            // Only Size and OriginLocation are added to the inherited list. HalfSize and Mode can
            // be set but are not published as property definitions.
            get { return base.AvailableProperties.Concat(SizeProperty, OriginLocationProperty); }
        }

        #region Surface

        /// <summary>
        /// These explicit implementations are the surface view, each forwarding to the math cuboid
        /// cast to the same interface. They must stay explicit because ISolid declares the same
        /// IsValid, ClosestPointTo and Contains, so the caller's cast picks which view answers.
        /// </summary>
        bool ISurface<Vector3>.IsValid { get { return (this.MathGeometry as ISurface<Vector3>).IsValid; }}

        /// <summary>
        /// The surface view's border is a set of curves, whereas the solid view below reports
        /// surfaces.
        /// </summary>
        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return (this.MathGeometry as IGeometryWithBorder<ICurve<Vector3>, Vector3>).HasBorder; } }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get => (this.MathGeometry as IGeometryWithBorder<ICurve<Vector3>, Vector3>).Border; }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return (this.MathGeometry as ISurface<Vector3>).ClosestPointTo(point); }

        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance) { return (this.MathGeometry as ISurface<Vector3>).Contains(point, tolerance); }


        /// <summary>
        /// Calls the math cuboid directly rather than going through SetValue, so this method
        /// reports no named property change.
        /// </summary>
        public void Flip()
        {
            this.MathGeometry.Flip();
        }

        #endregion

        #region Solid

        bool ISolid<Vector3>.IsValid
        {
            get { return (this.MathGeometry as ISolid<Vector3>).IsValid; }
        }

        bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder
        {
            get { return (this.MathGeometry as IGeometryWithBorder<ISurface<Vector3>, Vector3>).HasBorder; }
        }

        IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border
        {
            get { return (this.MathGeometry as IGeometryWithBorder<ISurface<Vector3>, Vector3>).Border; }
        }

        Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point)
        {
            return (this.MathGeometry as ISolid<Vector3>).ClosestPointTo(point);
        }

        bool ISolid<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return (this.MathGeometry as ISolid<Vector3>).Contains(point, tolerance);
        }

        #endregion

        #region Meshable

        /// <summary>
        /// Meshing is done entirely by the math cuboid, which writes into the supplied mesh using
        /// the surface parameters.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            this.MathGeometry.Mesh(mesh, parameters);
        }

        #endregion

        #region Planar

        public PlaneIntersection Intersection(Plane plane, double tolerance)
        {
            return this.MathGeometry.Intersection(plane, tolerance);
        }

        #endregion

        #region SnapPoints

        /// <summary>
        /// Adds one Corner snap point for each entry of TransformedCorners, so snapping targets the
        /// corners where the cuboid sits after its transformation, not its local corners.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
            foreach (var corner in this.MathGeometry.TransformedCorners)
            {
                snapPoints.Add(Tuple.Create(corner, SnapPointType.Corner));
            }
        }

        #endregion

        #region Changed tracking

        protected override bool DidMeshChanged(string propertyName)
        {
            // These three names alter the math cuboid's extent or placement, so they count as mesh
            // changes. Any other name, including "Mode", is left to the base.
            return propertyName == "Size" || propertyName == "HalfSize" || propertyName == "OriginLocation" || base.DidMeshChanged(propertyName);
        }

        #endregion

        #region Activator
        /// <summary>
		/// Called when deserializing an object of this type.
		/// </summary>
		public new class Activator : Geometry<Cuboid3D, Vector3>.Activator
		{
			/// <summary>
			/// Rebuilds the wrapper from the deserialized "MathGeometry" value through the
			/// protected constructor. That value must be a math cuboid, or the explicit cast
			/// throws.
			/// </summary>
			public override object CreateObject(IDeserializationData data)
			{
				return new Cuboid((Cuboid3D)data.GetPropertyValue("MathGeometry"));
			}
		}
		#endregion
    }
}
