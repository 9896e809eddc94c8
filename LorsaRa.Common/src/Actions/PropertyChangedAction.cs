/*
 * Records a change of a named property on any object and replays it through reflection: Undo sets
 * the stored old value back and Redo sets the new one. CanUndo lets a caller check beforehand
 * whether the property can be written at all. MergeFrom lets further changes of the same property
 * extend this action. Serialize writes five named values that the nested Activator passes to the
 * explicit-value constructor.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;
using System.Diagnostics;
namespace LorsaRa.Common.Actions
{
    [DebuggerDisplay("{_propertyName}")]
    public class PropertyChangedAction : IAction, ISerializable
    {
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => false;
            /// <summary>
            /// Old and new values are read back as the objects they were serialized from.
            /// </summary>
            public object CreateObject(IDeserializationData data)
            {
                return new PropertyChangedAction(
                    name: data.GetPropertyValue<string>(nameof(Name)),
                    sender: data.GetPropertyValue(nameof(_sender)),
                    propertyName: data.GetPropertyValue<string>(nameof(_propertyName)),
                    oldValue: data.GetPropertyValue(nameof(_oldValue)),
                    newValue: data.GetPropertyValue(nameof(_newValue))
                );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private string _propertyName;
        private object _oldValue;
        private object _newValue;
        private object _sender;
        private string _name;

        /// <summary>
        /// Copies the property name and both values out of the event args instead of holding the
        /// args object.
        /// </summary>
        public PropertyChangedAction(string name, object sender, Events.PropertyChangedEventArgs eventArgs)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            ValidationHelper.ValidateNonNullArgument(eventArgs, nameof(eventArgs));

            _sender = sender;
            _propertyName = eventArgs.PropertyName;
            _oldValue = eventArgs.OldValue;
            _newValue = eventArgs.NewValue;
            _name = name;
        }

        public PropertyChangedAction(string name, object sender, string propertyName, object oldValue, object newValue)
        {
            ValidationHelper.ValidateNonNullArgument(sender, nameof(sender));
            _sender = sender;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
            _name = name;
        }

        #region --IAction-- 

        public string Name => _name;
        public object Sender => _sender;

        public bool Undo()
        {
            return SetPropertyValue(_sender, _propertyName, _oldValue);
        }

        public bool Redo()
        {
            return SetPropertyValue(_sender, _propertyName, _newValue);
        }

        /// <summary>
        /// Sender and both values are compared with the object != operator, that is by reference,
        /// while property names are compared as strings.
        /// </summary>
        public bool Equals(IAction otherAction)
        {
            var action = otherAction as PropertyChangedAction;
            if (action == null) return false;

            if (_sender != action._sender) return false;

            if (!string.Equals(_propertyName, action._propertyName)) return false;

            if (_newValue != action._newValue) return false;
            if (_oldValue != action._oldValue) return false;

            return true;
        }

        #endregion --IAction-- 

        /// <summary>
        /// Keeps the first old value and takes the latest new value. Example: Title "a"→"b" then
        /// "b"→"c" becomes "a"→"c", so one Undo restores "a".
        /// </summary>
        public bool MergeFrom(object sender, PropertyChangedEventArgs args)
        {
            if (_sender != sender) return false;

            if (!string.Equals(args.PropertyName, _propertyName)) return false;

            _newValue = args.NewValue;
            return true;
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(Name, nameof(Name), SerializationType.Unknown);
            data.Add(_oldValue, nameof(_oldValue), SerializationType.Unknown);
            data.Add(_newValue, nameof(_newValue), SerializationType.Unknown);
            data.Add(_propertyName, nameof(_propertyName), SerializationType.Unknown);
            data.Add(_sender, nameof(_sender), SerializationType.Unknown);
        }

        /// <summary>
        /// GetProperty(string) finds public properties only. Such a property passes if it has any
        /// setter, since SetMethod also covers non-public ones. Lookup errors, such as a null name
        /// or an ambiguous match, are caught and reported as false.
        /// </summary>
        public static bool CanUndo(object sender, string propertyName)
        {
            var type = sender.GetType();
            try
            {
                var property = type.GetProperty(propertyName);
                if (property == null || property.GetSetMethod() == null && property.SetMethod == null) return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports false instead of throwing. A null sender, a name with no matching public
        /// property, and any exception from the lookup or the setter (for example a value of the
        /// wrong type) all give false.
        /// </summary>
        private static bool SetPropertyValue(object sender, string propertyName, object propertyValue)
        {
            if (sender == null) return false;
            try
            {
                var property = sender?.GetType().GetProperty(propertyName);
                if (property != null)
                {
                    property.SetValue(sender, propertyValue);
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }
}
