using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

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

        /// <summary>
        /// Registers the readers of this assembly's saved types under their type names: the nested Activator of each
        /// closed type and each nested parser marked AutoRegisteredXmlParser.
        /// </summary>
        public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
        {
            foreach (var type in typeof(Helper).Assembly.GetTypes())
            {
                var owner = type.DeclaringType;
                if (owner == null || type.ContainsGenericParameters || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                if (type.Name == "Activator" && typeof(IObjectActivator).IsAssignableFrom(type))
                    activators[owner.ToString()] = (IObjectActivator)System.Activator.CreateInstance(type);
                else if (type.IsDefined(typeof(AutoRegisteredXmlParserAttribute), false) && typeof(IXmlParser).IsAssignableFrom(type))
                    parsers[owner.ToString()] = (IXmlParser)System.Activator.CreateInstance(type);
            }
            // The ordered lists of spline points and spline-set items are written as arrays and read back as arrays
            // (Interpolation and SplineSetInterpolation read Vector2[] and SplineSetItem[]).
            activators[typeof(Functions.Interpolations.Points).ToString()] = LorsaRa.Common.XML.Helper.CreateArrayActivator<LinearAlgebra.Vector2>();
            activators[typeof(Functions.Interpolations.SplineSetItems).ToString()] = LorsaRa.Common.XML.Helper.CreateArrayActivator<Functions.Interpolations.SplineSetItem>();
            // A prepared spline stores its segments as a list and reads them back as Polynomial[] (SplineInterpolation).
            activators[typeof(List<Functions.Polynomial>).ToString()] = LorsaRa.Common.XML.Helper.CreateArrayActivator<Functions.Polynomial>();
            // The dictionaries a spline-set chart stores (SplineSetsWithAxes, SplineSetsWithAxesPage).
            LorsaRa.Common.XML.Helper.AddDictionaryActivator<object, Functions.Interpolations.SplineSetInterpolation>(activators);
            LorsaRa.Common.XML.Helper.AddDictionaryActivator<object, Axis>(activators);
            LorsaRa.Common.XML.Helper.AddDictionaryActivator<object, Functions.Interpolations.PlacedSplineSetsWithAxes>(activators);
        }

        /// <summary>
        /// Registers each nested writer marked AutoRegisteredXmlWriter for the type it is declared in.
        /// </summary>
        public static void AddXMLSerializators(IWriter writer)
        {
            foreach (var type in typeof(Helper).Assembly.GetTypes())
            {
                if (type.DeclaringType != null && !type.ContainsGenericParameters && !type.IsAbstract
                    && type.IsDefined(typeof(AutoRegisteredXmlWriterAttribute), false) && typeof(IXmlWriter).IsAssignableFrom(type))
                    writer.XmlWriters[type.DeclaringType] = (IXmlWriter)System.Activator.CreateInstance(type);
            }
        }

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
