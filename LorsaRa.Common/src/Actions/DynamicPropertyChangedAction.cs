/*
 * Records a change of one DynamicProperty value on an IHaveDynamicProperties object. It keeps the
 * old and new values, so Undo writes the old one back and Redo writes the new one, both through
 * the object's DP store. Instances come from a property-changed event, from explicit values, or
 * from the nested Activator reading what Serialize wrote. MergeFrom lets later changes of the same
 * property on the same object extend this action instead of creating a new one.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Diagnostics;
namespace LorsaRa.Common.Actions
{
    [DebuggerDisplay("{_property.Name}")]
    public class DynamicPropertyChangedAction : IAction, ISerializable
    {
        /// <summary>
        /// Reads the same five keys that Serialize writes and builds the action through the
        /// explicit-value constructor.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            public object CreateObject(IDeserializationData data)
            {
                return new DynamicPropertyChangedAction(
                    name: data.GetPropertyValue<string>(nameof(Name)),
                    sender: data.GetPropertyValue<IHaveDynamicProperties>(nameof(_sender)),
                    property: data.GetPropertyValue<DynamicProperty>(nameof(_property)),
                    oldValue: data.GetPropertyValue(nameof(_oldValue)),
                    newValue: data.GetPropertyValue(nameof(_newValue))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private DynamicProperty _property;
        private object _oldValue;
        private object _newValue;
        private object _sender;
        private string _name;

        /// <summary>
        /// Copies the property and both values out of the event args, so the action does not hold
        /// the args object itself.
        /// </summary>
        public DynamicPropertyChangedAction(string name, IHaveDynamicProperties sender, Collections.DynamicProperties.PropertyChangedEventArgs eventArgs)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            ValidationHelper.ValidateNonNullArgument(eventArgs, nameof(eventArgs));

            _sender = sender;
            _property = eventArgs.Property;
            _oldValue = eventArgs.OldValue;
            _newValue = eventArgs.NewValue;
            _name = name;
        }

        public DynamicPropertyChangedAction(string name, IHaveDynamicProperties sender, DynamicProperty property, object oldValue, object newValue)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            _sender = sender;
            _property = property;
            _oldValue = oldValue;
            _newValue = newValue;
            _name = name;
        }

        #region --IAction-- 

        public string Name => _name;
        public object Sender => _sender;

        /// <summary>
        /// For constructed instances the cast succeeds, since both constructors take an
        /// IHaveDynamicProperties sender.
        /// </summary>
        public bool Undo()
        {
            return SetPropertyValue(_sender as IHaveDynamicProperties, _property, _oldValue);
        }

        public bool Redo()
        {
            return SetPropertyValue(_sender as IHaveDynamicProperties, _property, _newValue);
        }

        /// <summary>
        /// Sender, property and both values are compared with the object != operator, that is by
        /// reference, not with Equals.
        /// </summary>
        public bool Equals(IAction otherAction)
        {
            var action = otherAction as DynamicPropertyChangedAction;
            if (action == null) return false;

            if (_sender != action._sender) return false;

            if (_property != action._property) return false;

            if (_newValue != action._newValue) return false;
            if (_oldValue != action._oldValue) return false;

            return true;
        }

        #endregion --IAction-- 

        /// <summary>
        /// Keeps the original old value and takes the newest new value, so a run of edits collapses
        /// into one step. Example: 1→2 then 2→3 on the same property becomes 1→3, and Undo restores
        /// 1. Only sender and property are checked.
        /// </summary>
        public bool MergeFrom(object sender, Collections.DynamicProperties.PropertyChangedEventArgs args)
        {
            if (_sender != sender) return false;

            if (args.Property != _property) return false;

            _newValue = args.NewValue;
            return true;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
            data.Add(_oldValue, nameof(_oldValue), SerializationType.Unknown);
            data.Add(_newValue, nameof(_newValue), SerializationType.Unknown);
            data.Add(_property, nameof(_property), SerializationType.Unknown);
            data.Add(_sender, nameof(_sender), SerializationType.Unknown);
        }

        /// <summary>
        /// Returns false when IsNull reports the sender as null or when DP.SetValue throws;
        /// otherwise it passes through SetValue's own result.
        /// </summary>
        private static bool SetPropertyValue(IHaveDynamicProperties sender, DynamicProperty property, object propertyValue)
        {
            if (sender.IsNull()) return false;
            try
            {
                return sender.DP.SetValue(property, propertyValue);
            }
            catch
            {
                return false;
            }
        }
    }
}
