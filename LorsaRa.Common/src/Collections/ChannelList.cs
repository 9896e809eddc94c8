using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Extends the <see cref="List{T}"/> class, that supports access to the <see cref="IChannel{TId}"/>, 
    /// using <see cref="IChannelAccess{TId}"/>.
    /// </summary>
    /// <typeparam name="T">Type of chanel list elements.</typeparam>
    /// <typeparam name="TId">Type of channel indetifier.</typeparam>
    public class ChannelList<T, TId> : Collection<T>, IChannelAccess<TId>, IEnumerable<IChannel<TId>>, ICloneable, IListWithCapacity
        where TId : IEquatable<TId>
    {
        /// <summary>
        /// Shared by all instances of this closed generic type. Id lookup uses the default equality
        /// of TId, so it also matches two null ids.
        /// </summary>
        private static EqualityComparer<TId> _comparer = EqualityComparer<TId>.Default;
        private List<IChannel<TId>> _channels = new List<IChannel<TId>>();

        /// <summary>
        /// The given list is wrapped, not copied, so changes to it show through this collection.
        /// </summary>
        public ChannelList(IList<T> list) : base(list)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelList{T, TId}"/> class.
        /// </summary>
        public ChannelList() : base()
        { }

        /// <summary>
        /// Returns number of channels.
        /// </summary>
        public int ChannelCount
        {
            // Counts channels only. The number of items comes from Count.
            get { return _channels.Count; }
        }

        /// <summary>
        /// Adds a new channel.
        /// </summary>
        /// <param name="channel">Channel to add.</param>
        public void Add(IChannel<TId> channel)
        {
            ValidationHelper.ValidateNonNullArgument(channel, nameof(channel));
            // Channel ids must be unique in one list, because lookup by id returns only the first
            // match and a duplicate could never be reached. The scan is linear, so adding n
            // channels costs about n*n/2 comparisons.
            foreach (var c in _channels)
            {
                if (c.Id.Equals(channel.Id))
                    throw new ArgumentException(string.Format("Channel with the same id ({0}) is already in this list.", channel.Id), nameof(channel));
            }
            _channels.Add(channel);
        }

        /// <summary>
        /// Removes specified channel.
        /// </summary>
        /// <param name="channel">Channel to remove.</param>
        /// <returns></returns>
        public bool Remove(IChannel<TId> channel)
        {
                return _channels.Remove(channel);
        }

        /// <summary>
        /// Removes the first channel that matches the specified predicate.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public bool Remove(Predicate<IChannel<TId>> predicate)
        {
            return _channels.Remove((ch) => predicate.Invoke(ch));
        }

        /// <summary>
        /// Removes all channels.
        /// </summary>
        public void ClearChannels()
        {
            _channels.Clear();
        }

        /// <summary>
        /// Returns channel by it's id, same as <see cref="IChannelAccess.Channel"/> but convert result to specified channel type.
        /// </summary>
        /// <typeparam name="TData"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public Channel<TId, TData> Channel<TData>(TId id)
        {
            // Returns null both when no channel has this id and when the channel exists but holds
            // a different data type.
            return ((IChannelAccess<TId>)this).Channel(id) as Channel<TId, TData>;
        }

        IEnumerator<IChannel<TId>> IEnumerable<IChannel<TId>>.GetEnumerator()
        {
            return _channels.GetEnumerator();
        }

        /// <summary>
        /// Returns the first channel whose id matches under the default comparer, or null when none
        /// does.
        /// </summary>
        IChannel<TId> IChannelAccess<TId>.Channel(TId id)
        {
            foreach (var ch in _channels)
            {
                if (_comparer.Equals(ch.Id, id))
                    return ch;
            }
            return null;
        }

        public ChannelList<T, TId> Clone()
        {
            return CreateClone();
        }

        /// <summary>
        /// Returns the live backing list, not a copy. Writing to it skips the Collection&lt;T&gt;
        /// insert and remove overrides.
        /// </summary>
        public IList<T> GetItems()
        {
            return Items;
        }

        object ICloneable.Clone()
        {
            return CreateClone();
        }

        private ChannelList<T, TId> CreateClone()
        {
            // The clone starts with a copy of the items and an empty channel list. Each channel
            // then adds its own copy through AddClone, so how a channel is cloned is decided by
            // the channel type, not here.
            var clone = new ChannelList<T, TId>(Items.Clone());
            clone._channels = new List<IChannel<TId>>();
            foreach (var ch in _channels)
                ch.AddClone(clone);
            return clone;
        }

        public void EnsureCapacity(int newItemsCount)
        {
            _channels.EnsureCapacity(newItemsCount);
        }

        /// <summary>
        /// <see cref="IObjectActivator"/> class that support deserialization of <see cref="ChannelList{T,TId}"/>  using class <see cref="ChannelList{T,TId}"/>.
        /// </summary>
        public class Activator : IListActivator<T>
        {
            /// <summary>
            /// The list is pre-filled with count default items so the base activator can then fill
            /// them by index. For example, a count of 3 starts as three default(T) entries.
            /// </summary>
            public Activator() : base((int count, IDeserializationData data) =>
            {
                var list = new ChannelList<T, TId>();
                T nullItem = default;
                for (int i = 0; i < count; ++i)
                    list.Add(nullItem);
                return list;
            }) { }

            public override void FillProperties(IDeserializationData data, object item)
            {
                var chl = item as ChannelList<T, TId>;
                // Channels go straight into _channels and skip the duplicate-id check in Add, so
                // ids come back exactly as they were saved. If there is no "Channels" value, the
                // list is left without channels.
                var chs = data.GetPropertyValue("Channels") as IList<IChannel<TId>>;
                if (chs != null)
                {
                    foreach (var ch in chs)
                        chl._channels.Add(ch);
                }
                // Items are filled after the channels are attached, so FillProperties in the base
                // runs on a list that already has its channels.
                base.FillProperties(data, item);
            }
        }

        /// <summary>
        /// <see cref="IObjectActivator"/> class that support deserialization of <see cref="ChannelList{T, TId}"/> using class <see cref="ChannelList{T, TId}"/>.
        /// </summary>
        public class BinnaryActivator : BinaryArrayActivator<T>
        {
            /// <summary>
            /// Same pre-fill as the XML activator, so the binary base can write each item into its
            /// slot using the given stride.
            /// </summary>
            public BinnaryActivator(Func<byte[], int, T> createItem, int stride) : base(createItem, stride, (int count, IDeserializationData data) =>
            {
                var list = new ChannelList<T, TId>();
                T nullItem = default;
                for (int i = 0; i < count; ++i)
                    list.Add(nullItem);
                return list;
            }) { }

            public override void FillProperties(IDeserializationData data, object item)
            {
                var list = item as ChannelList<T, TId>;
                var chls = data.GetPropertyValue("Channels") as IList<IChannel<TId>>;
                // Unlike the other activators, this one goes through Add, so a duplicate id
                // throws. Each entry is added as IChannel<TId>, so channels of any data type are
                // accepted.
                if (chls != null)
                {
                    foreach (var chl in chls)
                        list.Add(chl);
                }
                base.FillProperties(data, item);
            }
        }

        /// <summary>
        /// <see cref="ISerializator"/> class that support serialization of <see cref="ChannelList{T, TId}"/> using class <see cref="ChannelList{T, TId}"/>.
        /// </summary>
        public class Serializator : ArraySerializator
        {
            public override void Serialize(object item, ISerializationData data)
            {
                base.Serialize(item, data);
                // Items are written by the base first. Channels are then written under "Channels",
                // the name every activator in this class reads back.
                data.AddArray((item as ChannelList<T, TId>)._channels, "Channels", true, SerializationType.ReferenceType);
            }
        }

        /// <summary>
        /// <see cref="ISerializator"/> class that support serialization of <see cref="ChannelList{T, TId}"/> using class <see cref="ChannelList{T, TId}"/>.
        /// </summary>
        public class BinnarySerializator : BinaryArraySerializator<T>
        {
            public BinnarySerializator(Action<T, byte[], int> getBytes, int stride) : base(getBytes, stride)
            { }

            public override void Serialize(object item, ISerializationData data)
            {
                base.Serialize(item, data);
                // Uses the same "Channels" name as the XML serializator, so both binary activators
                // can restore the channels.
                data.AddArray((item as ChannelList<T, TId>)._channels, "Channels", true, SerializationType.ReferenceType);
            }
        }

        /// <summary>
        /// <see cref="IObjectActivator"/> class that support deserialization of <see cref="ChannelList{T, TId}"/> using class <see cref="ChannelList{T, TId}"/>.
        /// </summary>
        public class BinaryUnalignedActivator : BinaryUnalignedArrayActivator<T>
        {
            public BinaryUnalignedActivator(Func<byte[], int, int, T> createItem) : base(createItem, (int count, IDeserializationData data) =>
            {
                var list = new ChannelList<T, TId>();
                T nullItem = default;
                for (int i = 0; i < count; ++i)
                    list.Add(nullItem);
                return list;
            }) { }

            public override void FillProperties(IDeserializationData data, object item)
            {
                var chl = item as ChannelList<T, TId>;
                var chs = data.GetPropertyValue("Channels") as IList<IChannel<TId>>;
                if (chs != null)
                {
                    foreach (var ch in chs)
                        chl._channels.Add(ch);
                }
                base.FillProperties(data, item);
            }
        }

        /// <summary>
        /// <see cref="ISerializator"/> class that support serialization of <see cref="ChannelList{T, TId}"/> using class <see cref="ChannelList{T, TId}"/>.
        /// </summary>
        public class BinaryUnalignedSerializator : BinaryUnalignedArraySerializator<T>
        {
            public BinaryUnalignedSerializator(Func<T, int> getBytesCount, Action<T, byte[], int> addBytes) : base(getBytesCount, addBytes)
            { }

            public override void Serialize(object item, ISerializationData data)
            {
                base.Serialize(item, data);
                // Uses the same "Channels" name, which BinaryUnalignedActivator reads back.
                data.AddArray((item as ChannelList<T, TId>)._channels, "Channels", true, SerializationType.ReferenceType);
            }
        }
    }
}
