using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;

namespace LorsaRa.Products.Conditions
{
    /// <summary>
    /// Extension helpers that build PropertyCondition objects from a property and a condition on
    /// its value.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Create a property condition for defined property and another condition for value 
        ///  of the property
        /// </summary>
        /// <typeparam name="OT">Type of objects of property</typeparam>
        /// <typeparam name="T">Type of value of property</typeparam>
        /// <param name="property">Property</param>
        /// <param name="condition">Condition testing value of the property</param>
        /// <returns>New Property condition</returns>
        public static PropertyCondition<OT, T> Condition<OT, T>(this IProperty property, ICondition<T> condition)
        {
            return new PropertyCondition<OT, T>(property, condition);
        }

        /// <summary>
        /// Uses the underlying Property of the dynamic property.
        /// </summary>
        public static PropertyCondition<OT, T> Condition<OT, T>(this DynamicProperty property, ICondition<T> condition)
        {
            return Condition<OT, T>(property.Property, condition);
        }

        /// <summary>
        /// Create a text condition for value of multiculture string
        /// </summary>
        /// <typeparam name="OT">Type of objects</typeparam>
        /// <param name="culture">Culture to compare or null for all cultures</param>
        /// <returns>New Property condition</returns>
        public static PropertyCondition<OT, IMultiCulture<string>> MultiCultureValueCondition<OT>(this IProperty property, CultureInfo culture =null)
        {
            // Wraps a new TextCondition in a MultiCultureValueCondition. A null culture is passed
            // through unchanged.
            return Condition<OT, IMultiCulture<string>>(property, new MultiCultureValueCondition<string>(new TextCondition(), culture));
        }

        /// <summary>
        /// Create a property condition for defined property and another condition for value 
        ///  of the property as a containment condition
        /// </summary>
        /// <typeparam name="OT">Type of objects of property</typeparam>
        /// <typeparam name="T">Type of value of property and items in containment</typeparam>
        /// <param name="property">Property</param>
        /// <param name="containment">Containment of items testing value of the property</param>
        /// <returns>New Property condition</returns>
        public static PropertyCondition<OT, T> ContainmentCondition<OT, T>(this IProperty property, IContainment<T> containment)
        {
            // The value passes when the ContainmentCondition built on the given containment
            // accepts it.
            return Condition<OT, T>(property, new ContainmentCondition<T>(containment));
        }
    }
}
