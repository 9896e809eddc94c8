/*
 * Holds where an item came from, as a data source Guid plus the item's id in that source. The pair
 * is immutable and serialized as SourceId and ItemId. Its Activator rebuilds it in one step in
 * CreateObject, and property filling is not supported.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.XML;
    using System;

    public struct ItemOrigin<TItem, TItemId> : ISerializable
        where TItem : IId<TItemId>
        where TItemId : IEquatable<TItemId>
    {
        private Guid _sourceId;
        private TItemId _itemId;

        public ItemOrigin(Guid sourceId, TItemId itemId)
        {
            _sourceId = sourceId;
            _itemId = itemId;
        }

        /// <summary>
        /// Reads source.Id and item.Id, so both arguments must be non-null.
        /// </summary>
        public ItemOrigin(IDataSource source, TItem item)
            : this(source.Id, item.Id)
        {
        }

        public Guid SourceId
        {
            get
            {
                return _sourceId;
            }
        }

        public TItemId ItemId
        {
            get
            {
                return _itemId;
            }
        }

        public void Serialize(ISerializationData data)
        {
            data.AddValueType(_sourceId, "SourceId");
            // The item id type is generic, so it is written with an unknown serialization type
            // instead of a value-type call.
            data.Add(_itemId, "ItemId", SerializationType.Unknown);
        }

        public class Activator : IObjectActivator
        {
            /// <summary>
            /// False because CreateObject reads both values and builds the finished struct, leaving
            /// nothing to fill afterwards; FillProperties throws if it is called anyway.
            /// </summary>
            public bool CanFillProperties
            {
                get
                {
                    return false;
                }
            }

            public object CreateObject(IDeserializationData data)
            {
                var sourceId = (Guid)data.GetPropertyValue("SourceId");

                var itemId = (TItemId)data.GetPropertyValue("ItemId");

                return new ItemOrigin<TItem, TItemId>(sourceId, itemId);
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
    }
}
