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
using MathGeometry = LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Modelling.Geometry.D2.WorkingPlane
{
    #region bb BaseGeometry bb
    /// <summary>
    /// Defines the basic implementation of a 2D geometry on the working plane.
    /// </summary>
    /// <typeparam name="T">Underlying math geometry type.</typeparam>
    public abstract class BaseGeometry<T> : Geometry<T, Vector2>,
        IWorkingPlaneGeometry<Vector2>
        where T : LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2>
    {
        /// <summary>
        /// The default step of 2 holds until the setter or deserialization replaces it.
        /// </summary>
        private double _snapPointsStep = 2;
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseGeometry{T}"/> class
        /// with the specified math geometry object.
        /// </summary>
        /// <param name="geometry">The math geometry.</param>
        public BaseGeometry(T geometry) : base(geometry)
        {}
        #region bb Properties bb

        /// <include file='doc.xml' path='doc/Members/Member[@name="P:LorsaRa.Modelling.Geometry.D2.WorkingPlane.IGeometry.SnapPointsStep"]/*' />
        public double SnapPointsStep
        {
            get { return _snapPointsStep; }
            set
            {
                // Zero or a negative step is rejected. For example, 0.5 is accepted and -1 throws.
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan,"SnapPointsStep");
                _snapPointsStep = value;
            }
        }
        #endregion

        #region bb Serialization bb
        /// <summary>
        /// Serializes this instance into the specified data container.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The key "SnapPointsStep" must match the key read back in Activator.FillProperties.
            data.AddValueType(_snapPointsStep, "SnapPointsStep");
        }
        #endregion

        #region bb Activator bb
        /// <summary>
        /// Provides a base activator for <see cref="BaseGeometry{T}"/>.
        /// </summary>
        public abstract new class Activator : Geometry<T, Vector2>.Activator
        {
            #region Overrides of Activator
            /// <summary>
            /// Populates properties of the underlying object by getting
            /// values from <paramref name="data"/>.
            /// </summary>
            /// <param name="data"></param>
            /// <param name="item"></param>
            public override void FillProperties(IDeserializationData data, object item)
            {
                // The base properties are filled first, then the step is written straight into the
                // field. This skips the greater-than-zero check the setter would apply.
                base.FillProperties(data, item);
                (item as BaseGeometry<T>)._snapPointsStep = (double)data.GetPropertyValue("SnapPointsStep");
            }
            #endregion
        }
        #endregion
    }
    #endregion

    #region bb Plane bb
    /// <summary>
    /// Represents an unbounded plane on the working plane.
    /// </summary>
    public class Plane : BaseGeometry<MathGeometry.Plane>, ISurface<Vector2>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Plane"/> class.
        /// </summary>
        public Plane() : base(default(MathGeometry.Plane))
        {
        }

        /// <summary>
        /// Gets a value indicating whether this geometry has a border.
        /// </summary>
        /// <value></value>
        public bool HasBorder
        {
            // An unbounded plane has no edge, so Border returns null rather than an empty
            // sequence.
            get { return false; }
        }

        /// <summary>
        /// Gets the border of this geometry.
        /// </summary>
        /// <value></value>
        public IEnumerable<ICurve<Vector2>> Border
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the closest point on the surface to the specified point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public Vector2 ClosestPointTo(Vector2 point)
        {
            // Every point lies on the unbounded plane, so it is its own closest point.
            return point;
        }

        /// <summary>
        /// Determines whether the specified point is within a given tolerance on the surface; 
        /// returns true, if so; false, otherwise.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns></returns>
        public bool Contains(Vector2 point, double tolerance)
        {
            // The tolerance is ignored, because every point lies on the plane.
            return true;
        }
        /// <summary>
        /// Meshes this surface using the specified parameters and 
        /// sets the resultant mesh in the specified mesh container.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="parameters">The parameters.</param>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            
        }

        /// <summary>
        /// Flips the surface normal.
        /// </summary>
        public void Flip()
        {
            // This flips the math geometry that was passed to the constructor as
            // default(MathGeometry.Plane).
            MathGeometry.Flip();
        }
        /// <summary>
        /// Determines whether the [mesh for a property has changed] 
        /// [the specified property name].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        protected override bool DidMeshChanged(string propertyName)
        {
            // The plane has no mesh-dependent properties, so no property change is treated as a
            // mesh change.
            return false;
        }

        #region bb Activator bb
        /// <summary>
        /// A plane is always recreated from the parameterless constructor; the snapping step is
        /// then restored by the base activator's FillProperties.
        /// </summary>
        public new class Activator : BaseGeometry<MathGeometry.Plane>.Activator
        {
            /// <summary>
            /// Creates the instance of the underlying type.
            /// </summary>
            /// <param name="data">Data.</param>
            /// <returns></returns>
            public override object CreateObject(IDeserializationData data)
            {
                return new Plane();
            }
        }
        #endregion
    }
    #endregion
}
