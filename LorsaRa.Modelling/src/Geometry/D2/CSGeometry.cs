/*
 * Exposes a two-dimensional constructive-solid-geometry shape to the modelling layer by wrapping a
 * math-library CSGeometry built from two meshable surfaces and a CSGOperation. Queries, meshing
 * and Flip are forwarded to the wrapped MathGeometry. The border Mode is changed through SetValue
 * so the change carries its property name. The Activator rebuilds the wrapper from a deserialized
 * math geometry.
 */
#region

using System;
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Helper = LorsaRa.Common.Collections.Helper;
using MathCSGeometry = LorsaRa.Math.LinearAlgebra.Geometry.D2.CSGeometry;

#endregion

namespace LorsaRa.Modelling.Geometry.D2
{
    public class CSGeometry
        : GeometryWithTransformation<MathCSGeometry, Vector2>,
            ISurface<Vector2>,
            IGeometryWithBorder<ICurve<Vector2>, Vector2>,
            IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>
    {
        #region Constructors

        /// <summary>
        /// The two operands are not kept here; they go straight into the new math geometry together
        /// with the operation, and that object does the combining.
        /// </summary>
        public CSGeometry(IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> o1,
            IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> o2, CSGOperation operation)
            : base(new MathCSGeometry(o1, o2, operation))
        {
        }

        /// <summary>
        /// Used by the Activator to wrap an already deserialized math geometry instead of building
        /// a new one.
        /// </summary>
        protected CSGeometry(MathCSGeometry csGeometry)
            : base(csGeometry)
        {
        }

        #endregion

        #region Public Properties

        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            // SetValue receives the property name, the new and old values and an action that
            // assigns the value; the name string is what DidMeshChanged overrides compare against.
            set { SetValue("Mode", value, MathGeometry.Mode, () => MathGeometry.Mode = value, false); }
        }

        #endregion
        #region Implementation of ISurface<Vector2>

        /// <summary>
        /// Implemented explicitly and forwarded through a cast to the interface, so the call
        /// reaches the math type's ISurface implementation even when that type implements it
        /// explicitly.
        /// </summary>
        bool ISurface<Vector2>.IsValid
        {
            get { return ((ISurface<Vector2>) MathGeometry).IsValid; }
        }

        #endregion
        #region Implementation of IGeometryWithBorder<ICurve<Vector2>,Vector2>

        bool IGeometryWithBorder<ICurve<Vector2>, Vector2>.HasBorder
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>) MathGeometry).HasBorder; }
        }

        /// <summary>
        /// Returns the math geometry's border curves as they are; Mode is held on the same math
        /// object.
        /// </summary>
        IEnumerable<ICurve<Vector2>> IGeometryWithBorder<ICurve<Vector2>, Vector2>.Border
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>) MathGeometry).Border; }
        }

        #endregion

        #region Implementation of ISurface<Vector2>

        Vector2 ISurface<Vector2>.ClosestPointTo(Vector2 point)
        {
            return ((ISurface<Vector2>) MathGeometry).ClosestPointTo(point);
        }

        bool ISurface<Vector2>.Contains(Vector2 point, double tolerance)
        {
            return ((ISurface<Vector2>) MathGeometry).Contains(point, tolerance);
        }

        #endregion

        #region Public Methods

        public void Flip()
        {
            MathGeometry.Flip();
        }

        #endregion

        #region Implementation of IMeshable<ISurfaceMeshParameters<Vector2>,Vector2>

        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Left empty, so a CS geometry contributes no snap points of its own.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
        {
        }
        #endregion
        #region Overrides of DidMeshChanged
        /// <summary>
        /// A change of "Operation" counts as affecting the mesh; any other name is decided by the
        /// base class.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return
                propertyName == "Operation" ||
                base.DidMeshChanged(propertyName);
        }
        #endregion
        #region Activator

        /// <summary>
        /// Declared with new to hide the base Activator, so deserialization yields this wrapper
        /// type; a non-null stored "MathGeometry" value that is not a MathCSGeometry makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public new class Activator : Geometry<MathCSGeometry, Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CSGeometry((MathCSGeometry) data.GetPropertyValue("MathGeometry"));
            }
        }

        #endregion
    }
}
