using System;
using LorsaRa.Common.Collections;

namespace LorsaRa.Math
{
    /// <summary>
    /// Arithmetic on dynamic properties: a state plus a difference, or the difference of two states.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Marks dynamic properties that hold a change between two states rather than a state.
        /// </summary>
        public static readonly DynamicProperty IsDifferenceProperty = DynamicProperty.Register<bool>("IsDifference", false);

        public static bool SetIsDifference(this IHaveDynamicProperties item, bool value)
        {
            return item.SetValue(IsDifferenceProperty, value);
        }

        public static void ValidateDifference(IHaveDynamicProperties item, bool isDifference, string argumentName)
        {
            if (item != null && item.Value<bool>(IsDifferenceProperty) != isDifference)
                throw new ArgumentException(isDifference ? "A difference is expected." : "A difference is not allowed.", argumentName);
        }

        /// <summary>
        /// Adds the numeric values of item2 to those of item1; the sum is a difference only when
        /// both are.
        /// </summary>
        public static T Plus<T>(T item1, T item2) where T : DynamicProperties
        {
            return Combine(item1, item2, 1.0, item1.Value<bool>(IsDifferenceProperty) && item2.Value<bool>(IsDifferenceProperty));
        }

        /// <summary>
        /// Subtracts the numeric values of item2 from those of item1; two states give a difference,
        /// a state less a difference gives a state.
        /// </summary>
        public static T Minus<T>(T item1, T item2) where T : DynamicProperties
        {
            return Combine(item1, item2, -1.0, item1.Value<bool>(IsDifferenceProperty) == item2.Value<bool>(IsDifferenceProperty));
        }

        private static T Combine<T>(T item1, T item2, double sign, bool isDifference) where T : DynamicProperties
        {
            var result = (T)item1.Clone();
            foreach (var property in item2.Properties)
            {
                if (item2.GetValue(property) is double value2 && result.GetValue(property) is double value1)
                    result.SetValue(property, value1 + sign * value2);
            }
            result.SetValue(IsDifferenceProperty, isDifference);
            return result;
        }
    }
}
