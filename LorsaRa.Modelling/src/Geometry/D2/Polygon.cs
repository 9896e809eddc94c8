/*
 * Wraps the concrete 2D polygon and polyline math types as modelling geometry objects, built on
 * PolylineBase, which holds the wrapped instance as MathGeometry. Polygon adds surface behaviour
 * on top of the curve view: convexity, a border mode, validity, closest point, containment,
 * surface meshing and flipping, all forwarded to the wrapped polygon. Polyline adds only
 * constructors and a deserialization activator. Each Activator rebuilds its object by passing the
 * deserialized "MathGeometry" property value to the protected constructor.
 */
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
using ConcretePolygon = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polygon;
using ConcretePolyline = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline;

namespace LorsaRa.Modelling.Geometry.D2
{
    /// <summary>
    /// A closed 2D shape exposed both as a curve, through PolylineBase, and as a surface; the
    /// surface and border members are implemented explicitly, so they are reached only through
    /// interface references.
    /// </summary>
    public class Polygon : PolylineBase<ConcretePolygon>,
                           ISurface<Vector2>,
                           IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>,
                           IGeometryWithBorderMode<ICurve<Vector2>, Vector2>,
                           IGeometryWithBorder<ICurve<Vector2>, Vector2>
    {
        #region Constructor
        public Polygon(INotifyChangeList<Vector2> points) : base(new ConcretePolygon(points))
        {}

        public Polygon(params Vector2[] points)
            : base(new ConcretePolygon(points))
        {}

        protected Polygon(ConcretePolygon polygon)
            : base(polygon)
        {}
        #endregion
        #region Properties
        public bool IsConvex => MathGeometry.IsConvex;

        /// <summary>
        /// Reads come straight from the wrapped polygon. Writes go through SetValue with the
        /// current mode as the old value and a lambda that stores the new one, instead of assigning
        /// the wrapped mode directly.
        /// </summary>
        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            set
            {
                SetValue(
                    nameof(Mode),
                    value,
                    MathGeometry.Mode,
                    () => MathGeometry.Mode = value,
                    false);
            }
        }

        bool ISurface<Vector2>.IsValid => MathGeometry.IsValid;

        bool IGeometryWithBorder<ICurve<Vector2>, Vector2>.HasBorder => MathGeometry.HasBorder;
        /// <summary>
        /// This border is a sequence of curves, separate from the point border that PolylineBase
        /// implements for the curve view.
        /// </summary>
        IEnumerable<ICurve<Vector2>> IGeometryWithBorder<ICurve<Vector2>, Vector2>.Border => MathGeometry.Border;

        Vector2 ISurface<Vector2>.ClosestPointTo(Vector2 point) => MathGeometry.ClosestPointTo(point);

        bool ISurface<Vector2>.Contains(Vector2 point, double tolerance) => MathGeometry.Contains(point, tolerance);

        #region IMeshable
        /// <summary>
        /// Surface meshing; PolylineBase has a Mesh overload taking curve mesh parameters, and the
        /// parameter type decides which one is called.
        /// </summary>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters) => MathGeometry.Mesh(mesh, parameters);
        #endregion

        #region IGeometry
        public override bool IsValidCurve => base.IsValidCurve;
        #endregion
        #endregion

        #region Methods
        public void Flip() => MathGeometry.Flip();
        #endregion

        #region Activator Class
        public new class Activator : Geometry<ConcretePolygon, Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The cast requires the stored value to be a concrete polygon; a value of any
                // other type throws InvalidCastException.
                return new Polygon((ConcretePolygon) data.GetPropertyValue("MathGeometry"));
            }
        }
        #endregion
    }

    public class Polyline : PolylineBase<ConcretePolyline>
    {
        public Polyline(INotifyChangeList<Vector2> points) : base(new ConcretePolyline(points))
        {
        }

        public Polyline(params Vector2[] points)
            : base(new ConcretePolyline(points))
        {
        }

        protected Polyline(ConcretePolyline polyline)
            : base(polyline)
        {
        }

        #region Activator Class
        public new class Activator : Geometry<ConcretePolygon, Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Unwraps the stored value as a concrete polyline and wraps it in a new modelling
                // Polyline.
                return new Polyline((ConcretePolyline)data.GetPropertyValue("MathGeometry"));
            }
        }
        #endregion
    }
}
