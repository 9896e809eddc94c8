/*
 * Argument checks written as extension methods. They throw ArgumentNullException,
 * ArgumentException or ArgumentOutOfRangeException carrying the parameter name. Comparison checks
 * use Comparer<T>.Default, and Format builds a message that names the value, the operator symbol
 * and the bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.Containments;

namespace LorsaRa.Common
{
	/// <summary>
	/// Argument checks that throw the matching argument exception.
	/// </summary>
	public static class ValidationHelper
	{
		public static void ValidateNonNullArgument<T>(this T value, string name = null)
		{
			// For a non-nullable value type this never throws.
			if (value == null)
				throw new ArgumentNullException(name);
		}

		/// <summary>
		/// An empty string is refused as null is (ArgumentNullException), as the FactoryMode tests expect.
		/// </summary>
		public static void ValidateNonNullOrEmptyArgument(this string value, string name = null)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentNullException(name);
		}

		public static void ValidateNonNullOrEmptyArgument(this IEnumerable value, string name = null)
		{
			if (value == null)
				throw new ArgumentNullException(name);
			// A single MoveNext call decides emptiness, so a lazy sequence is started but not run
			// to the end.
			if (!value.GetEnumerator().MoveNext())
				throw new ArgumentException("Value must not be empty.", name);
		}

		/// <summary>
		/// Throws when value compared with baseValue does not satisfy the operation.
		/// </summary>
		public static void ValidateArgument<T>(this T value, T baseValue, ComparisonOperators operation, string name)
		{
			// Example: value 3, baseValue 5 and GreaterThanOrEqual make Compare see c < 0, so this
			// throws with the message "Value 3 must be >= 5.".
			if (!Compare(value, baseValue, operation))
				throw new ArgumentOutOfRangeException(name, value, Format(value, baseValue, operation));
		}

		public static void ValidateArgumentIsGreaterThanOrEqual<T>(this T value, T baseValue, string name)
		{
			ValidateArgument(value, baseValue, ComparisonOperators.GreaterThanOrEqual, name);
		}

		public static void ValidateArgument<T>(this T value, IContainment<T> validValues, string name)
		{
			// A null containment accepts any value.
			if (validValues != null && !validValues.Contains(value))
				throw new ArgumentOutOfRangeException(name, value, string.Format("Value must be in {0}.", validValues));
		}

		/// <summary>
		/// Throws when value is not a T; null passes unless nonNull.
		/// </summary>
		public static void ValidateArgument<T>(this object value, string name, bool nonNull)
		{
			// Null fails only when nonNull is set; a non-null value fails when it is not a T.
			if (value == null ? nonNull : !(value is T))
				throw new ArgumentException(string.Format("Value must be {0}.", typeof(T)), name);
		}

		/// <summary>
		/// Throws when type is not baseType or derived from it.
		/// </summary>
		public static void ValidateArgument(this Type type, Type baseType, string name)
		{
			ValidateNonNullArgument(type, name);
			// baseType itself passes, as does any type derived from it or implementing it.
			if (!baseType.IsAssignableFrom(type))
				throw new ArgumentException(string.Format("Type must be {0}.", baseType), name);
		}

		public static string Format<T>(T value, T baseValue, ComparisonOperators operation)
		{
			string op;
			switch (operation)
			{
				case ComparisonOperators.Equal: op = "="; break;
				case ComparisonOperators.NotEqual: op = "!="; break;
				case ComparisonOperators.LessThen: op = "<"; break;
				case ComparisonOperators.LessThenOrEqual: op = "<="; break;
				case ComparisonOperators.GreaterThan: op = ">"; break;
				// The default branch covers GreaterThanOrEqual and any undefined operation value,
				// so Format never throws, unlike Compare.
				default: op = ">="; break;
			}
			return string.Format("Value {0} must be {1} {2}.", value, op, baseValue);
		}

		private static bool Compare<T>(T value, T baseValue, ComparisonOperators operation)
		{
			// Comparer<T>.Default throws ArgumentException when T implements neither
			// IComparable<T> nor IComparable.
			int c = Comparer<T>.Default.Compare(value, baseValue);
			switch (operation)
			{
				case ComparisonOperators.Equal: return c == 0;
				case ComparisonOperators.NotEqual: return c != 0;
				case ComparisonOperators.LessThen: return c < 0;
				case ComparisonOperators.LessThenOrEqual: return c <= 0;
				case ComparisonOperators.GreaterThan: return c > 0;
				case ComparisonOperators.GreaterThanOrEqual: return c >= 0;
				default: throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
			}
		}
	}
}
