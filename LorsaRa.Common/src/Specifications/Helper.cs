/*
 * Extension methods that decide whether something is specified. The object overloads either test
 * one area with a predicate or, for a null area, require the predicate to hold for every listed
 * area. The DynamicProperty overloads read property values from a DynamicProperties source and
 * pass them to a predicate, returning false for any other source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Specifications
{
	public static class Helper
	{
		public static bool IsSpecified(this object area, Func<object, bool> state, IEnumerable<object> stateAreas)
		{
			// A null area means every state area is tested and the results are combined with And.
			// Example: areas X and Y where state gives true and false yields false.
			if (area == null)
				return stateAreas.Select(a => (bool)state(a)).Operator(LogicalMultaryOperators.And);
			else
				return state(area);
		}

		public static bool IsSpecified(this object area, Func<object, bool> state, params object[] stateAreas)
		{
			// Casting the params array selects the IEnumerable overload instead of calling this
			// one again.
			return area.IsSpecified(state, stateAreas as IEnumerable<object>);
		}

		public static bool IsSpecified<T>(this object source, DynamicProperty property, Func<T, bool> state)
		{
			if (!(source is DynamicProperties))
				return false;
			else
			{
				DynamicProperties dynamicProperties = source as DynamicProperties;
				// The cast throws if the stored value is not a T, including a null value when T is
				// a non-nullable value type.
				T value = (T)dynamicProperties.GetValue(property, true);
				return state(value);
			}
		}

		public static bool IsSpecified<T1, T2>(this object source, DynamicProperty property1, DynamicProperty property2, Func<T1, T2, bool> state)
		{
			if (!(source is DynamicProperties))
				return false;
			else
			{
				DynamicProperties dynamicProperties = source as DynamicProperties;
				T1 value1 = (T1)dynamicProperties.GetValue(property1, true);
				T2 value2 = (T2)dynamicProperties.GetValue(property2, true);
				return state(value1, value2);
			}
		}

		public static bool IsSpecified(this object source, Func<object[], bool> state, params DynamicProperty[] properties)
		{
			if (!(source is DynamicProperties))
				return false;
			else
			{
				DynamicProperties dynamicProperties = source as DynamicProperties;
				// Reads the properties in order, so values[i] belongs to properties[i].
				int length = properties.Length;
				object[] values = new object[length];
				for (int i = 0; i < length; i++)
					values[i] = dynamicProperties.GetValue(properties[i], true);
				return state(values);
			}
		}

    /// <summary>
    /// Applies the specification to each area and combines the results with And.
    /// </summary>
    public static bool IsSpecified(this ISpecification specification, IEnumerable<object> areas)
    {
      return areas.Select(area => specification.IsSpecified(area)).Operator(LogicalMultaryOperators.And);
    }

		/// <summary>
		/// These context keys are plain strings typed as object.
		/// </summary>
		public static readonly object EditorContext = "Editor";
		public static readonly object DataEditorContext = "DataEditor";
	}
}
