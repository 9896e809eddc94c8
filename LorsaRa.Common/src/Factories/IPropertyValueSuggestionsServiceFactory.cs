/*
 * Declares a factory that creates a suggestions service for one property of an owner, with a given
 * limit.
 */
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Services;

namespace LorsaRa.Common.Factories
{
    public interface IPropertyValueSuggestionsServiceFactory
    {
        IPropertyValueSuggestionsService Create(IProperty property, object owner, int limit);
    }
}
