using System;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Materials.Intervals;

namespace LorsaRa.Physics.Flows.Intervals
{
    /// <summary>
    /// FlowInterval
    /// Is a ContainmentGroup of Flow
    /// </summary>
    public class FlowInterval : ContainmentGroup<Flow>, IFlowInterval
    {
        /// <summary>
        /// _materialContainment
        /// </summary>
        private MaterialContainment _materialContainment;

        /// <summary>
        /// Initializes a new instance of the FlowInterval class.
        /// </summary>
        /// <param name="materialContainment">Material containment</param>
        /// <param name="addToChildren">Add material to childs</param>
        private FlowInterval(MaterialContainment materialContainment, bool addToChildren)
        {
            // A null material containment is rejected here, before any child is added or any
            // change is registered.
            ValidationHelper.ValidateNonNullArgument(materialContainment, "materialContainment");

            _materialContainment = materialContainment;

            // The deserialization path passes false here, since the serialized group is expected
            // to hold the containment among its children already.
            if (addToChildren) Children.Add(_materialContainment);

            // Change tracking on MaterialInterval is registered only after the field is set,
            // because the property getter reads through _materialContainment.
            RegisterSubChange(true, MaterialInterval, "MaterialInterval");
        }

        /// <summary>
        /// Initializes a new instance of the FlowInterval class.
        /// </summary>
        /// <param name="materialInterval">Material interval</param>
        public FlowInterval(IMaterialInterval materialInterval)
            : base()
        {
            // The wrapper is created here, so this instance always owns a new containment around
            // the given interval.
            _materialContainment = new MaterialContainment(materialInterval);

            Children.Add(_materialContainment);

            // Registers the argument itself, which is the same interval that the new containment
            // now holds.
            RegisterSubChange(true, materialInterval, "MaterialInterval");
        }

        /// <summary>
        /// Initializes a new instance of the FlowInterval class.
        /// </summary>
        /// <param name="materialContainment">Material containment</param>
        public FlowInterval(MaterialContainment materialContainment)
            : this(materialContainment, true)
        {
        }

        /// <summary>
        /// Gets or sets material interval
        /// </summary>
        public IMaterialInterval MaterialInterval { get { return _materialContainment.Containment; } set { if (value == MaterialInterval) return; _materialContainment.Containment = value; RegisterSubChange(true, value, "MaterialInterval"); } }

        /// <summary>
        /// Computes the intersection of flow interval with interval
        /// </summary>
        /// <param name="interval">Interval</param>
        /// <returns>Synthesized flow interval</returns>
        public IFlowInterval Intersects(IFlowInterval interval)
        {
            // Only FlowInterval exposes its children and its material containment, so any other
            // IFlowInterval is rejected with an exception.
            FlowInterval fInterval = interval as FlowInterval;

            if (fInterval == null) throw new ArgumentException("Only FlowInterval is supported.");

            // The material part is intersected separately, and the result starts with only that
            // material containment as its child.
            FlowInterval result = new FlowInterval(MaterialInterval.Intersects(interval.MaterialInterval));

            // The material containment is excluded, so only the property containments of the other
            // interval are merged in this pass.
            foreach (var child in fInterval.Children.Except(fInterval._materialContainment.ToEnumerable()))
            {
                var pvContainment = child as PropertyValueContainment<Flow, double>;

                // Any child of a different kind stops the whole intersection, so callers never get
                // a partial result.
                if (pvContainment == null) throw new NotSupportedException("Only PropertyValueContainment<Flow, double> children are supported");

                // Looks up a containment in this instance for the same property, so shared
                // properties are intersected instead of being added twice.
                var thisPvContainment = Children.FirstOrDefault(c => (c is PropertyValueContainment<Flow, double> cpd) && cpd.Property.Equals(pvContainment.Property)) as PropertyValueContainment<Flow, double>;

                if (thisPvContainment != null)
                {
                    if (thisPvContainment.Containment is IInterval<double> && pvContainment.Containment is IInterval<double>)
                    {
                        // Both sides must be double intervals. For example, intersecting 2..8 with
                        // 5..10 gives 5..8 for that property.
                        result.Children.Add(new PropertyValueContainment<Flow, double>(pvContainment.Property, Interval<double>.Intersect(thisPvContainment.Containment as IInterval<double>, pvContainment.Containment as IInterval<double>)));
                    }
                    else throw new NotSupportedException("Only IInterval<double> is supported.");
                }
                else result.Children.Add(pvContainment.Clone() as IContainment<Flow>);
            }

            // This query is lazy and is evaluated again on each Any call below, so it always sees
            // the children added by this loop.
            var thisContainments = result.Children.Where(pc => pc is PropertyValueContainment<Flow, double>).Cast<PropertyValueContainment<Flow, double>>();

            // The second pass adds the properties that only this instance constrains. Properties
            // already merged above are skipped, which keeps each property to a single entry.
            foreach (var child in Children.Except(_materialContainment.ToEnumerable()))
            {
                var pvContainment = child as PropertyValueContainment<Flow, double>;

                if (pvContainment == null) throw new NotSupportedException("Only PropertyValueContainment<Flow, double> children are supported");

                // For example, if this instance limits temperature and pressure while the other
                // limits only pressure, temperature is cloned here and pressure is not.
                if (!thisContainments.Any(pc => pc.Property.Equals(pvContainment.Property))) result.Children.Add(pvContainment.Clone() as IContainment<Flow>);
            }

            return result;
        }

        /// <summary>
        /// Serialize the FlowInterval
        /// </summary>
        /// <param name="data">Serialization data</param>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // The containment is also written as its own reference, so the Activator can hand it
            // to the constructor before the children are restored.
            data.AddReferenceType<MaterialContainment>(_materialContainment, "MaterialContainment");
        }

        /// <summary>
        /// Do clone
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>Clone</returns>
        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as FlowInterval;

            // The clone's children are new objects, so the field must point to the cloned
            // containment and not the original. First throws an exception if no
            // MaterialContainment child exists.
            result._materialContainment = result.Children.First(child => child is MaterialContainment) as MaterialContainment;

            // Change tracking is registered again on the clone, because it was created without
            // running a constructor that would do so.
            result.RegisterSubChange(true, result.MaterialInterval, "MaterialInterval");

            return result;
        }

        /// <summary>
        /// Activator to create instances of FlowInterval
        /// </summary>
        public class Activator : ContainmentGroup<Flow>.Activator
        {
            /// <summary>
            /// Create the instance
            /// </summary>
            /// <param name="data">Deserialization data</param>
            /// <returns>New instance of FlowInterval</returns>
            public override object CreateObject(IDeserializationData data)
            {
                // addToChildren is false, which avoids a second copy of the containment being
                // added when the serialized children are restored.
                return new FlowInterval(data.GetPropertyValue("MaterialContainment") as MaterialContainment, false);
            }
        }

        /// <summary>
        /// Material containment
        /// </summary>
        public class MaterialContainment : PropertyValueContainmentBase<Flow, DynamicProperties>
        {
            /// <summary>
            /// Every material containment reports the Owner property, which is how it is kept apart
            /// from the per-property containments.
            /// </summary>
            private Common.PropertyDefinitions.IProperty _property = new Common.PropertyDefinitions.Owner();

            /// <summary>
            /// Initializes a new instance of the MaterialContainment class.
            /// </summary>
            /// <param name="containment">Containment</param>
            public MaterialContainment(IMaterialInterval containment): base(containment) { }

            /// <summary>
            /// Protected empty constructor for serialization
            /// </summary>
            protected MaterialContainment() { }

            /// <summary>
            /// Containment
            /// </summary>
            public new IMaterialInterval Containment { get { return base.Containment as IMaterialInterval; } set { base.Containment = value; } }

            /// <summary>
            /// Property
            /// </summary>
            protected override Common.PropertyDefinitions.IProperty PropertyInternal { get { return _property; } }

            /// <summary>
            /// Validation Containment
            /// </summary>
            /// <param name="containment">Containment</param>
            protected override void ValidateContainment(IContainment<DynamicProperties> containment)
            {
                // Only material intervals can be set as the containment here; the third argument
                // is passed as false.
                ValidationHelper.ValidateArgument<IMaterialInterval>(containment, "Containment", false);
            }

            /// <summary>
            /// Get value for flow
            /// </summary>
            /// <param name="item">Flow</param>
            /// <param name="value">Value</param>
            /// <returns>true</returns>
            protected override bool GetValue(Flow item, out DynamicProperties value)
            {
                // Flows are always tested against their DP, and the return value always reports
                // that a value was found.
                value = item.DP;
                return true;
            }

            /// <summary>
            /// Material containment activator
            /// </summary>
            public class Activator : ContainmentWithContainment<Flow, DynamicProperties>.Activator
            {
                /// <summary>
                /// Create object
                /// </summary>
                /// <param name="data">Deserialization data</param>
                /// <returns>New instance of MaterialContainment</returns>
                public override object CreateObject(IDeserializationData data)
                {
                    return new MaterialContainment();
                }
            }

        }
    }
}
