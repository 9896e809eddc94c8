/*
 * Declares a property definition identified by a string id, read and written through indexers on
 * an owner object, with the value type, read-only state and default value all resolved per owner.
 */
using System;

namespace LorsaRa.Common.PropertyDefinitions
{
    public interface IProperty : IId<string>, ICloneable
    {
        string Name { get; }
        string Path { get; }
        Type OwnerType { get; }
        MetadataCollection Metadata { get; }
        object this[object owner, object defaultValue] { get; }
        object this[object owner] { get; set; }
        bool IsValidOwner(object owner);
        Type ValueType(object owner);
        bool IsReadOnly(object owner);
        object DefaultValue(object owner);
        bool ShouldUpdateItemPropertyValue(EventArgs e);
    }
}
