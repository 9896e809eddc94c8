/*
 * Declares an enumerable set of channels looked up by id, in typed or untyped form, with removal
 * by instance or predicate and clearing of all channels.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    public interface IChannelAccess<TId> : IEnumerable<IChannel<TId>>
    where TId : IEquatable<TId>
    {
        int ChannelCount { get; }

        void Add(IChannel<TId> channel);

        bool Remove(IChannel<TId> channel);

        bool Remove(Predicate<IChannel<TId>> predicate);

        void ClearChannels();

        Channel<TId, TData> Channel<TData>(TId id);

        IChannel<TId> Channel(TId id);
    }
}
