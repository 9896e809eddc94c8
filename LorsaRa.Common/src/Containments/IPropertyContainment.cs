/*
 * A containment of T tied to an IProperty, exposed through Property.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Containments
{
    public interface IPropertyContainment<T> : IContainment<T>
    {
        IProperty Property { get; }
    }
}
