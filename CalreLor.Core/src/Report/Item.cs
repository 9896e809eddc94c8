/*
 * A named report section that can be switched on or off. It is identified by a resource key Id,
 * raises change notification for IsEnabled, and serializes both values. The nested Activator
 * rebuilds an Item in one step through the constructor, so FillProperties has nothing to do.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;

namespace CalreLor.Core.Report
{
    public class Item : NotifyPropertyChangeSimple, LorsaRa.Common.XML.ISerializable
    {
        public Item(string id, bool isEnabled)
        {
            // Id must be non-empty because Name and the serializer both use it as a key.
            ValidationHelper.ValidateNonNullOrEmptyArgument(id, nameof(id));
            this.Id = id;
            _isEnabled = isEnabled;
        }

        public string Id { get; }

        private bool _isEnabled = false;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // The changed flag passed in lets SetValue skip notification when the value is the
                // same.
                SetValue(nameof(IsEnabled), _isEnabled != value, value, ref _isEnabled);
            }
        }

        public string Name
        {
            get
            {
                // Name is looked up on every read, using Id as the resource key.
                return ResourceValue<string>.GetValue(Id);
            }
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(Id, nameof(Id), SerializationType.ValueType);
            data.AddValueType(IsEnabled, nameof(IsEnabled));
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public object CreateObject(IDeserializationData data)
            {
                // If Id is missing from the data, null reaches the constructor and fails its
                // validation. If IsEnabled is missing, it defaults to false.
                return new Item(data.GetPropertyValue<string>(nameof(Id), null), data.GetPropertyValue<bool>(nameof(IsEnabled), false));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }
}
