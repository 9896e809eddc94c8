/*
 * Reads and writes one string-keyed value in a MetadataCollection. A per-key default covers a null
 * collection, a key with no stored items, or a stored value of the wrong type. A lookup climbs
 * from the owner's type toward its base classes until some item's OwnerType matches, so a value
 * set on a base type serves its derived types.
 */
using System;
using System.Linq;

namespace LorsaRa.Common
{
    /// <summary>
    /// Metadata key named by a string. A value set for a type also applies to its derived types;
    /// a stored <see cref="IValue{T}"/> is read through its Value.
    /// </summary>
    public class StringMetadataKey<TValue> : IMetadataKey<string, TValue>
    {
        public StringMetadataKey(string key, TValue defaultValue = default(TValue))
        {
            // The key refuses null and empty strings alike, both with ArgumentNullException.
            ValidationHelper.ValidateNonNullOrEmptyArgument(key, nameof(key));
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; }

        public TValue DefaultValue { get; }

        public TValue this[MetadataCollection metadata]
        {
            get { return GetValue(metadata); }
            set { SetValue(metadata, value); }
        }

        public TValue GetValue(MetadataCollection metadata, object owner = null, string context = null)
        {
            return GetValueForType(metadata, owner?.GetType(), context);
        }

        public TValue GetValueForType(MetadataCollection metadata, Type ownerType, string context = null)
        {
            if (metadata == null)
                return DefaultValue;
            var items = metadata.GetItemsForKey(Key);
            if (items.Length == 0)
                return DefaultValue;
            Type type = ownerType;
            // Example: owner type Email with items stored only for StringContact. Email has no
            // item, so type becomes its base class StringContact and the search stops there. If no
            // ancestor matches, type ends as null and the lookup below runs with a null owner
            // type.
            while (type != null && !items.Any(i => i.OwnerType == type))
                type = type.BaseType;
            object value = metadata.GetValue(type, context, Key);
            // A stored IValue<TValue>, such as a ResourceValue<string>, is unwrapped only when the
            // raw value is not already a TValue.
            if (!(value is TValue) && value is IValue<TValue>)
                value = (value as IValue<TValue>).Value;
            // Any other mismatch, null included, gives DefaultValue rather than throwing.
            return value is TValue ? (TValue)value : DefaultValue;
        }

        public void SetValue(MetadataCollection metadata, TValue value, Type ownerType = null, string context = null)
        {
            ValidationHelper.ValidateNonNullArgument(metadata, nameof(metadata));
            metadata.SetValue(ownerType, context, Key, value);
        }

        public void SetValue(MetadataCollection metadata, IValue<TValue> value, Type ownerType = null, string context = null)
        {
            ValidationHelper.ValidateNonNullArgument(metadata, nameof(metadata));
            metadata.SetValue(ownerType, context, Key, value);
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
