/*
 * Wraps a math-library cylinder as a modelling geometry. The base class holds it as MathGeometry,
 * and every property, query, mesh and intersection call here reads from or forwards to that
 * object. Setters pass each change to SetValue under its property name, and DidMeshChanged maps
 * those names to whether the mesh must be rebuilt. The nested Activator rebuilds an instance from
 * the serialized "MathGeometry" value. The surface and solid views share member names, so they are
 * implemented explicitly, and each one casts MathGeometry to the matching interface.
 */
using System;
using System.Linq;
using LorsaRa.Math;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using AlgebraGeometry = LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Geometry.D3
{
	public class Cylinder : GeometryWithTransformation<
		AlgebraGeometry.D3.Cylinder,
		Vector3>, AlgebraGeometry.ISurface<Vector3>,
		AlgebraGeometry.IGeometryWithBorder<AlgebraGeometry.ICurve<Vector3>, Vector3>,
		AlgebraGeometry.IMeshable<AlgebraGeometry.ISurfaceMeshParameters<Vector3>, Vector3>,
		AlgebraGeometry.ISolid<Vector3>,
		AlgebraGeometry.IGeometryWithBorderMode<AlgebraGeometry.ISurface<Vector3>, Vector3>,
		AlgebraGeometry.IGeometryWithBorder<AlgebraGeometry.ISurface<Vector3>, Vector3>,
		AlgebraGeometry.IMeshable,
		AlgebraGeometry.D3.IGeometry, IGeometry
	{
		#region Property Definitions

		/// <summary>
		/// The label resource comes from LorsaRa.Math, unlike HeightProperty, which resolves
		/// through the Common collections resource type.
		/// </summary>
		public static readonly LorsaRa.Common.PropertyDefinitions.IProperty BaseSizeProperty =
			LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cylinder>("BaseSize", true, false,
			new LorsaRa.Math.ResourceValue<string>("Cylinder_BaseSize"));

		public static readonly LorsaRa.Common.PropertyDefinitions.IProperty HeightProperty =
			LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cylinder>("Height", true, false,
			new LorsaRa.Common.Collections.ResourceValue<string>("Height"));

		#endregion

		#region Properties

		/// <summary>
		/// Reads straight from the math cylinder. The setter gives SetValue a changed flag, the new
		/// and old values, and a lambda that does the actual write into MathGeometry.
		/// </summary>
		public Size2 BaseSize
		{
			get { return MathGeometry.BaseSize; }
			set
			{
				SetValue("BaseSize", MathGeometry.BaseSize != value, value, MathGeometry.BaseSize, () =>
					 {
						 MathGeometry.BaseSize = value;
					 });
			}
		}

		public Size2 HalfBaseSize
		{
			get { return MathGeometry.HalfBaseSize; }
			set
			{
				// "HalfBaseSize" is listed in DidMeshChanged, so a change made through this
				// setter triggers a remesh.
				SetValue("HalfBaseSize", MathGeometry.HalfBaseSize != value, value, MathGeometry.HalfBaseSize, () =>
				{
					MathGeometry.HalfBaseSize = value;
				});
			}
		}

		public double Height
		{
			get { return MathGeometry.Height; }
			set
			{
				SetValue("Height", MathGeometry.Height != value, value, MathGeometry.Height, () =>
					 {
						 MathGeometry.Height = value;
					 });
			}
		}

		public AlgebraGeometry.D3.IBoundingRegion BoundingRegion
		{
			get { return base.BoundingRegion as AlgebraGeometry.D3.IBoundingRegion; }
		}

		/// <summary>
		/// Unlike the size setters, this uses the SetValue overload without a precomputed changed
		/// flag. "Mode" is not named in DidMeshChanged, so a change here causes a remesh only if
		/// the base class says so.
		/// </summary>
		public AlgebraGeometry.GeometryWithBorderModes Mode
		{
			get { return MathGeometry.Mode; }
			set
			{
				SetValue("Mode", value, MathGeometry.Mode, () =>
					 {
						 MathGeometry.Mode = value;
					 });
			}
		}

		/// <summary>
		/// On deserialization the stored "MathGeometry" value must be an
		/// AlgebraGeometry.D3.Cylinder, or the cast throws InvalidCastException. The value goes to
		/// the protected constructor, which wraps that object as it is.
		/// </summary>
		public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.Cylinder, Vector3>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new Cylinder((AlgebraGeometry.D3.Cylinder)data.GetPropertyValue("MathGeometry"));
			}
		}

		/// <summary>
		/// Only BaseSize and Height are added to the base list; HalfBaseSize and Mode have no
		/// property definition here.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				return base.AvailableProperties.Concat<IProperty>(new IProperty[] { BaseSizeProperty, HeightProperty });
			}
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Both literals are double, so this resolves to the (diameter, height) overload and gives
		/// a cylinder of zero diameter and zero height.
		/// </summary>
		public Cylinder() :
			base(new AlgebraGeometry.D3.Cylinder(0d, 0d))
		{
		}

		public Cylinder(Size2 size, double height) :
			base(new AlgebraGeometry.D3.Cylinder(size, height))
		{
		}

		public Cylinder(double diameter, double height) :
			base(new AlgebraGeometry.D3.Cylinder(diameter, height))
		{
		}

		protected Cylinder(AlgebraGeometry.D3.Cylinder geometry) :
			base(geometry)
		{
		}

		#endregion

		#region ISurface Members
		/// <summary>
		/// ISurface and ISolid both declare IsValid, ClosestPointTo and Contains, and the class
		/// implements IGeometryWithBorder for both curves and surfaces, so these members must be
		/// explicit. A caller gets the surface answer or the solid answer by which interface it
		/// casts the cylinder to.
		/// </summary>
		bool AlgebraGeometry.ISurface<Vector3>.IsValid
		{
			get { return ((AlgebraGeometry.ISurface<Vector3>)MathGeometry).IsValid; }
		}

		bool AlgebraGeometry.IGeometryWithBorder<AlgebraGeometry.ICurve<Vector3>, Vector3>.HasBorder
		{
			get { return ((AlgebraGeometry.IGeometryWithBorder<
				AlgebraGeometry.ICurve<Vector3>, Vector3>)MathGeometry).HasBorder; }
		}

		IEnumerable<AlgebraGeometry.ICurve<Vector3>> AlgebraGeometry.IGeometryWithBorder<
			AlgebraGeometry.ICurve<Vector3>, Vector3
		>.Border
		{
			get { return ((AlgebraGeometry.IGeometryWithBorder<
				AlgebraGeometry.ICurve<Vector3>, Vector3>)MathGeometry).Border; }
		}

		Vector3 AlgebraGeometry.ISurface<Vector3>.ClosestPointTo(Vector3 point)
		{
			return ((AlgebraGeometry.ISurface<Vector3>)MathGeometry).ClosestPointTo(point);
		}

		bool AlgebraGeometry.ISurface<Vector3>.Contains(Vector3 point, double tolerance)
		{
			return ((AlgebraGeometry.ISurface<Vector3>)MathGeometry).Contains(point, tolerance);
		}

		public void Flip()
		{
			MathGeometry.Flip();
		}
		#endregion

		#region ISolid Members
		/// <summary>
		/// This is the solid view. It follows the same forwarding pattern but casts to ISolid, so
		/// the math cylinder's solid implementation answers, and the border comes back as surfaces
		/// rather than curves.
		/// </summary>
		bool AlgebraGeometry.ISolid<Vector3>.IsValid
		{
			get { return ((AlgebraGeometry.ISolid<Vector3>)MathGeometry).IsValid; }
		}

		bool AlgebraGeometry.IGeometryWithBorder<
			AlgebraGeometry.ISurface<Vector3>, Vector3
		>.HasBorder
		{
			get { return ((AlgebraGeometry.IGeometryWithBorder<
				AlgebraGeometry.ISurface<Vector3>, Vector3>)MathGeometry).HasBorder; }
		}

		IEnumerable<AlgebraGeometry.ISurface<Vector3>>
			AlgebraGeometry.IGeometryWithBorder<
				AlgebraGeometry.ISurface<Vector3>, Vector3>.Border
		{
			get { return ((AlgebraGeometry.IGeometryWithBorder<
				AlgebraGeometry.ISurface<Vector3>, Vector3>)MathGeometry).Border; }
		}

		Vector3 AlgebraGeometry.ISolid<Vector3>.ClosestPointTo(Vector3 point)
		{
			return ((AlgebraGeometry.ISolid<Vector3>)MathGeometry).ClosestPointTo(point);
		}

		bool AlgebraGeometry.ISolid<Vector3>.Contains(Vector3 point, double tolerance)
		{
			return ((AlgebraGeometry.ISolid<Vector3>)MathGeometry).Contains(point, tolerance);
		}
		#endregion

		#region IMeshable Members

		public void Mesh(AlgebraGeometry.IMesh<Vector3> mesh,
			AlgebraGeometry.ISurfaceMeshParameters<Vector3> parameters)
		{
			MathGeometry.Mesh(mesh, parameters);
		}

		#endregion

		#region IIntersectPointable

		public AlgebraGeometry.D3.PlaneIntersection Intersection(AlgebraGeometry.D3.Plane plane, double tolerance)
		{
			return MathGeometry.Intersection(plane, tolerance);
		}

		#endregion

		#region Protected Member Functions

		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
		{
		}

		/// <summary>
		/// Example: setting Height passes "Height", which returns true here, while setting Mode
		/// falls through to base.DidMeshChanged.
		/// </summary>
		protected override bool DidMeshChanged(string propertyName)
		{
			return propertyName == "BaseSize" ||
				propertyName == "HalfBaseSize" ||
				propertyName == "Height" ||
				base.DidMeshChanged(propertyName);
		}

		#endregion
	}
}
