/*
 * Creates suggestion services whose id joins the property's name, with metadata, and the owner's
 * type name. A static registry lets one owner type use another type's id for a property, so
 * several owner types can share one id; Create consults the registry through GenerateId.
 * Registrations are static, so every factory instance sees the same ones.
 */
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Services;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Factories
{
    public class PropertyValueSuggestionsServiceFactory : IPropertyValueSuggestionsServiceFactory
    {
        #region Private fields

        /// <summary>
        /// Maps a (property name, owner type) pair to the type whose id is used instead. Add throws
        /// ArgumentException if the same pair is registered twice.
        /// </summary>
        private static Dictionary<(string, Type), Type> groups = new ();

        #endregion

        #region Ctor and Dtor

        public PropertyValueSuggestionsServiceFactory(params object[] forbiddenSuggestions)
        {
            this.ForbiddenSuggestions = forbiddenSuggestions;
        }
        #endregion

        public object[] ForbiddenSuggestions { get; set; }
        /// <summary>
        /// Uses the owner's runtime type, so a subclass gets its own id unless it is registered to
        /// a group.
        /// </summary>
        public IPropertyValueSuggestionsService Create(IProperty property, object owner, int limit)
        {
            var id = GenerateId(property, owner.GetType());

            return new PropertyValueSuggestionsService(id, property, owner, limit, ForbiddenSuggestions);
        }

        public static void RegisterGroup(IProperty forProperty, Type ownerType, Type sharedOwnerGroupType)
        {
            ValidationHelper.ValidateNonNullArgument(forProperty, nameof(forProperty));
            ValidationHelper.ValidateNonNullArgument(ownerType, nameof(ownerType));
            ValidationHelper.ValidateNonNullArgument(sharedOwnerGroupType, nameof(sharedOwnerGroupType));

            var name = PropertyName(forProperty, ownerType);
            groups.Add((name, ownerType), sharedOwnerGroupType);
        }
        /// <summary>
        /// Follows registrations recursively: if A maps to B and B maps to C, the id is built from
        /// C. The name is recomputed for each type because it depends on the owner type. Example:
        /// name "Title" on type N.A with no group gives "Title_N.A".
        /// </summary>
        private static string GenerateId(IProperty property, Type ownerType)
        {
            var name = PropertyName(property, ownerType);

            if (groups.TryGetValue((name, ownerType), out var sharedOwnerGroupType))
            {
                return  GenerateId(property, sharedOwnerGroupType);
            }

            return name + "_" + ownerType?.FullName;
        }
        private static string PropertyName(IProperty property, Type ownerType)
        {
            return PropertyDefinitions.Helper.NameWithMetadata(property, ownerType);
        }
    }
}
