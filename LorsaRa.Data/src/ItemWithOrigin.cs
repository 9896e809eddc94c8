/*
 * Declares items that expose their source id and original id, with a writable variant that
 * redeclares both with setters.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using System;

    public interface IItemWithOriginWritable<TItemId> : IItemWithOrigin<TItemId>
        where TItemId : IEquatable<TItemId>
    {
        new System.Guid SourceId { get; set; }
        new TItemId OriginalId { get; set; }
    }

    public interface IItemWithOrigin<TItemId> : IId<TItemId>
        where TItemId : IEquatable<TItemId>
    {
        Guid SourceId { get; }
        TItemId OriginalId { get; }
    }
}
