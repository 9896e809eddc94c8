/*
 * Wraps a condition in an on/off switch. When disabled, every item passes and the condition counts
 * as always satisfied; when enabled, the wrapped condition decides. IsEnabled is serialized, and
 * the Activator restores it onto an empty instance it creates first.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Conditions
{
    public class EnableableCondition<T> : ConditionWithCondition<T>, IEnableableCondition<T>
    {
        /// <summary>
        /// Disabled by default, so a newly wrapped condition accepts every item until it is
        /// enabled.
        /// </summary>
        public EnableableCondition(ICondition<T> condition, bool isEnabled = false) :
            base(condition, condition.Name)
        {
            _isEnabled = isEnabled;
        }

        /// <summary>
        /// Parameterless constructor for the Activator, which fills the state afterwards.
        /// </summary>
        protected EnableableCondition()
        {
            //
        }

        public bool IsEnabled
        {
            set
            {
                this.SetValue(nameof(IsEnabled), value != _isEnabled, value, ref _isEnabled);               
            }
            get
            {
                return _isEnabled;
            }
        }

        public override bool IsSatisfied(T item)
        {
            return !IsEnabled || Condition.IsSatisfied(item);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_isEnabled, nameof(IsEnabled));
        }

        public override bool IsAlwaysSatisfied()
        {
            // While disabled the answer is true whatever the inner condition is. While enabled the
            // base class decides.
            if (!IsEnabled)
            {
                return true;
            }
            return base.IsAlwaysSatisfied();
        }

        public new class Activator : ConditionWithCondition<T, T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new EnableableCondition<T>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // The base properties are filled first. IsEnabled is then written straight to the
                // field, with no change notification, and defaults to false when it is missing.
                base.FillProperties(data, item);
                (item as EnableableCondition<T>)._isEnabled = data.GetPropertyValue(nameof(IsEnabled), false);
            }
        }

        private bool _isEnabled;
    }

}
