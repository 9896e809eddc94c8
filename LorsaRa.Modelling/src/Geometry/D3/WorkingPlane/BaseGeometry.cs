using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using static LorsaRa.Common.XML.Helper;
using LorsaRa.Common;
using LorsaRa.Common.Qualities;
using System;
using System.Linq;
using LorsaRa.Common.PropertyDefinitions;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Geometry.D3.WorkingPlane
{
    /// <summary>
    /// Provides a base implementation of <see cref="IWorkingPlaneGeometry"/>.
    /// </summary>
    /// <typeparam name="T">The type associated with this <see cref="BaseGeometry{T}"/>.</typeparam>
    public abstract class BaseGeometry<T> : Geometry<T, Vector3>, IWorkingPlaneGeometry
        where T : LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry
    {
        /// <summary>
        /// The <see cref="IProperty"/> that represents the snap points step of this <see cref="BaseGeometry{T}"/>.
        /// </summary>
        public static readonly IProperty SnapPointsStepProperty;

        #region Construction

        /// <summary>
        /// Default spacing of 0.5, in metres by the quality set on the property.
        /// </summary>
        private Double _snapPointsStep = 0.5; // half meter

        /// <summary>
        /// Initializes a new instance of <see cref="BaseGeometry{T}"/>.
        /// </summary>
        /// <param name="geometry">The geometry to initialize.</param>
        public BaseGeometry(T geometry) : base(geometry)
        {
        }

        static BaseGeometry()
        {
            // Runs once for each closed generic type T. Each BaseGeometry<T> therefore gets its
            // own SnapPointsStepProperty instance.
            SnapPointsStepProperty = PropertyHelper.PropertyOf<BaseGeometry<T>>("SnapPointsStep", true, false, null);
            // The display name is a resource key resolved at use, not a literal string.
            Metadata.Name.SetValue(SnapPointsStepProperty.Metadata, new ResourceValue<String>("WorkingPlaneSnapPointsStep"), null, null);
            Metadata.Quality[SnapPointsStepProperty.Metadata] = LorsaRa.Physics.Qualities.SI.Base.Meter;
        }

        #endregion

        #region IWorkingPlaneGeometry Interface Implementation

        /// <summary>
        /// Gets or sets the normal of this <see cref="IWorkingPlaneGeometry"/>.
        /// </summary>
        public abstract Vector3 Normal { get; set; }

        /// <summary>
        /// Gets or sets the step from one snap point to another with this <see cref="IWorkingPlaneGeometry"/>.
        /// </summary>
        public Double SnapPointsStep
        {
            get { return _snapPointsStep; }
            set
            {
                // Zero and negative values are rejected before any change is raised, so the stored
                // step always stays positive.
                ValidationHelper.ValidateArgument(value, 0d, ComparisonOperators.GreaterThan, "SnapPointsStep");

                // hasOldValue is true only when the value actually differs. Setting the same step
                // again is passed through this way instead of being filtered out here.
                SetValue(
                    "SnapPointsStep",
                    hasOldValue: value != _snapPointsStep,
                    oldValue: _snapPointsStep,
                    newValue: value,
                    setter: () =>
                       {
                           _snapPointsStep = value;
                           // Snap points depend on the step, so they are invalidated inside the
                           // setter action, after the field is updated and only when the setter
                           // runs.
                           InvalidateSnapPoints();
                       });
            }
        }

        #endregion

        /// <summary>
        /// Gets boundaries of all properties that can be animated.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            // Derived classes that override this must also yield the step property, or it stops
            // being animatable.
            get { yield return SnapPointsStepProperty; }
        }

        /// <summary>
        /// Obtains serialized values from this element.
        /// </summary>
        /// <param name="data">The values to serialize.</param>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The key written here must match the one FillProperties reads back.
            data.AddValueType(_snapPointsStep, "SnapPointsStep");
        }

        /// <summary>
        /// Performs the snap points creation of this <see cref="IWorkingPlaneGeometry"/>.
        /// </summary>
        /// <param name="snapPoints">The snap point collection to fill.</param>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
        }

        #region Activator

        /// <summary>
        /// Provides an abstract base implementation of <see cref="IActivator"/> to activate
        /// instance of <see cref="BaseGeometry{T}"/>.
        /// </summary>
        public abstract class Activator : Geometry<T, Vector3>.Activator
        {
            /// <summary>
            /// Fills object properties (not fields or constructor parameters, properties) with the data specified.
            /// </summary>
            /// <param name="item">The item to set properties of with the specified values.</param>
            /// <param name="data">The data for the specified item.</param>
            public override void FillProperties(IDeserializationData data, Object item)
            {
                // The step field is assigned directly after the base fill. This skips the
                // positive-value check, change notification and snap point invalidation. A missing
                // "SnapPointsStep" entry or a non-Double value makes the cast throw.
                base.FillProperties(data, item);
                (item as BaseGeometry<T>)._snapPointsStep = (Double)data.GetPropertyValue("SnapPointsStep");
            }
        }

        #endregion
    }
}
