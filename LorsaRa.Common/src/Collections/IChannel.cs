/*
 * Declares a list of untyped items identified by an equatable id, with bulk appends from another
 * channel and access to its raw data.
 */
using System;
using System.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    public interface IChannel<TId> : IList, ISerializable
    where TId : IEquatable<TId>
    {
        TId Id { get; }

        void AddDefault(int count);

        void AddClone(IChannelAccess<TId> channelAccess);

        void AddRange(IChannel<TId> source, int startIndex, int count);

        IList GetData();
    }
}
