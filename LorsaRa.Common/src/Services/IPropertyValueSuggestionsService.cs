/*
 * Declares a suggestions service tied to one property of one owner object.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Services
{
    public interface IPropertyValueSuggestionsService : ISuggestionsService
    {
        object Owner { get; }
        IProperty Property { get; }
    }
}
