/*
 * Wraps a math-layer constructive-solid-geometry object so it can take part in the modelling
 * layer's property, change and mesh machinery. MathGeometry holds the two operands and the
 * operation, and nearly every query, meshing and intersection call is forwarded to it. This class
 * adds property definitions, change notification through SetValue, and re-meshing when an operand
 * changes. Both constructors register sub-change handlers on the operands, and OnSubChanged turns
 * an operand change into OnMeshChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3
{
    public class CSGeometry : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry, Vector3>, ISurface<Vector3>, IGeometryWithBorder<ICurve<Vector3>, Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, ISolid<Vector3>, IGeometryWithBorderMode<ISurface<Vector3>, Vector3>, IGeometryWithBorder<ISurface<Vector3>, Vector3>,
        IGeometry, IGeometry<Vector3>
    {
        /// <summary>
        /// Property descriptors for the two operands and the operation. They are appended to
        /// AvailableProperties, and their metadata flags are set in the static constructor.
        /// </summary>
        public static readonly IProperty Object1Property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>(@"Object1", true, false, default(MetadataCollection));

        public static readonly IProperty Object2Property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>(@"Object2", true, false, default(MetadataCollection));

        public static readonly IProperty OperationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<CSGeometry>(@"Operation", true, false, default(MetadataCollection));

        static CSGeometry()
        {
            // The operands and the operation get different flags. For Object1 and Object2,
            // IsReadOnlyValue is false and IsReadOnlyValueAccess is true; for Operation the two
            // are swapped. IsReadOnly is false for all three.
            LorsaRa.Common.Metadata.IsReadOnly[Object1Property.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValue[Object1Property.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess[Object1Property.Metadata] = true;

            LorsaRa.Common.Metadata.IsReadOnly[Object2Property.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValue[Object2Property.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess[Object2Property.Metadata] = true;

            LorsaRa.Common.Metadata.IsReadOnly[OperationProperty.Metadata] = false;
            LorsaRa.Common.Metadata.IsReadOnlyValue[OperationProperty.Metadata] = true;
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess[OperationProperty.Metadata] = false;
        }

        /// <summary>
        /// The math geometry is built first and handed to the base. RegisterSubChange then reads
        /// Object1 and Object2 back from it, so these calls must stay after base construction.
        /// </summary>
        public CSGeometry(IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> o1, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> o2, CSGOperation operation)
            : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry(o1, o2, operation))
        {
            RegisterSubChange(true, Object1, "Object1");
            RegisterSubChange(true, Object2, "Object2");
        }

        /// <summary>
        /// Restore path used by the activator. It registers the same sub-change handlers, so a
        /// restored instance reacts to operand edits through OnSubChanged.
        /// </summary>
        protected CSGeometry(LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry geometry)
            : base(geometry)
        {
            RegisterSubChange(true, Object1, "Object1");
            RegisterSubChange(true, Object2, "Object2");
        }

        public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry, Vector3>.Activator
        {
            /// <summary>
            /// Reads the "MathGeometry" value from the stored data and casts it directly, so a
            /// value of another type throws InvalidCastException rather than yielding null.
            /// </summary>
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                return new CSGeometry((LorsaRa.Math.LinearAlgebra.Geometry.D3.CSGeometry) data.GetPropertyValue("MathGeometry"));
            }
        }
        
        /// <summary>
        /// The 'as' cast returns null for an operand that is not an IGeometry. The value is read
        /// afresh from MathGeometry on each call.
        /// </summary>
        public IGeometry Object1
        {
            get { return MathGeometry.Object1 as IGeometry; }
        }

        public IGeometry Object2
        {
            get { return MathGeometry.Object2 as IGeometry; }
        }

        public CSGOperation Operation
        {
            get
            {
                return MathGeometry.Operation;
            }
            set
            {
                // The second argument tells SetValue whether the value really differs; for
                // example, assigning the current operation passes false.
                SetValue("Operation", value != MathGeometry.Operation, value, MathGeometry.Operation, () => MathGeometry.Operation = value, false);
            }
        }



        /// <summary>
        /// Hides the base member with a narrower type. The 'as' cast gives null when the base
        /// region is not an IBoundingRegion.
        /// </summary>
        public IBoundingRegion BoundingRegion
        {
            get { return base.BoundingRegion as IBoundingRegion; }
        }


        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            set { SetValue("Mode", value, MathGeometry.Mode, () => MathGeometry.Mode = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            // Base properties come first, followed by Object1, Object2 and Operation in that
            // order.
            get { return base.AvailableProperties.Concat(Object1Property, Object2Property, OperationProperty); }
        }

        /// <summary>
        /// ISurface and ISolid both declare IsValid, ClosestPointTo and Contains, so each member is
        /// implemented explicitly per interface. Each one forwards to MathGeometry cast to that
        /// same interface.
        /// </summary>
        bool ISurface<Vector3>.IsValid
        {
            get { return ((ISurface<Vector3>) MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder
        {
            get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).HasBorder; }
        }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border
        {
            get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).Border; }
        }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ISurface<Vector3>) MathGeometry).ClosestPointTo(point);
        }

        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ISurface<Vector3>) MathGeometry).Contains(point, tolerance);
        }

        /// <summary>
        /// Flip, Mesh and Intersection call MathGeometry directly, without SetValue, so no property
        /// change is raised here.
        /// </summary>
        public void Flip()
        {
            MathGeometry.Flip();
        }

        bool ISolid<Vector3>.IsValid
        {
            get { return ((ISolid<Vector3>) MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder
        {
            get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).HasBorder; }
        }

        IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border
        {
            get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).Border; }
        }

        Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ISolid<Vector3>) MathGeometry).ClosestPointTo(point);
        }

        bool ISolid<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ISolid<Vector3>) MathGeometry).Contains(point, tolerance);
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        public PlaneIntersection Intersection(Plane plane, double tolerance)
        {
            return MathGeometry.Intersection(plane, tolerance);
        }

        /// <summary>
        /// Adds nothing, leaving the snap point list as it was passed in.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
        }

        /// <summary>
        /// Base handling runs first. The reference comparison uses the operands as MathGeometry
        /// currently holds them, so events from any other sub-object only reach the base.
        /// </summary>
        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);
            if (sender == Object1 || sender == Object2)
            {
                OnMeshChanged();
            }
        }

        /// <summary>
        /// Every property name counts as a mesh change, including Operation and Mode.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return true;
        }
    }
}
