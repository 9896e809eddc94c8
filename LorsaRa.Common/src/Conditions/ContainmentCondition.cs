/*
 * A condition satisfied by items that the wrapped containment contains. The containment is
 * registered through RegisterSubChange under the Containment name, registered again on each clone,
 * and serialized under that name so the Activator can rebuild the condition from it.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Conditions
{

    public class ContainmentCondition<T> : Condition<T>
    {
        public ContainmentCondition(IContainment<T> containment)
        {
            // Null is rejected because IsSatisfied calls Contains without checking for it.
            ValidationHelper.ValidateNonNullArgument(containment, nameof(Containment));
            _containment = containment;

            RegisterSubChange(true, _containment, nameof(Containment));
        }

        public IContainment<T> Containment
        {
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Containment));
                // The change notification is raised only when a different instance is set.
                this.SetValue(nameof(Containment), value != _containment, value, ref _containment, true);
            }
            get
            {
                return _containment;
            }
        }

        public override bool IsSatisfied(T item)
        {
            return Containment.Contains(item);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Containment, nameof(Containment));
        }

        public override bool IsAlwaysSatisfied()
        {
            // Never reported as always satisfied, whatever the containment holds.
            // IntervalCondition refines this for intervals.
            return false;
        }

        protected override object DoClone(object context)
        {
            ContainmentCondition<T> instance = base.DoClone(context) as ContainmentCondition<T>;
            // The clone's containment is replaced with the result of CloneOrDefault and registered
            // again, so the clone is bound to that object and not to the original's registration.
            instance._containment = LorsaRa.Common.Helper.CloneOrDefault(_containment, null);
            instance.RegisterSubChange(true, instance._containment, nameof(Containment));
            return instance;
        }

        public new class Activator : Condition<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ContainmentCondition<T>((IContainment<T>)data.GetPropertyValue(nameof(Containment)));
            }
        }

        private IContainment<T> _containment;
    }

}
