/*
 * Small reflection and conversion helpers, called as static or extension methods. ConvertTo tries
 * strategies in a fixed order: a direct instance, enums, a caller's converter, IConvertible, then
 * the target type's TypeDescriptor converter, with the value's own converter as the fallback.
 * CanConvertTo follows the same order to predict success without converting. The flag helpers work
 * on any enum by widening it to ulong.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace LorsaRa.Common
{
	/// <summary>
	/// Null tests, conversions between types, flag tests and type hierarchies.
	/// </summary>
	public static class TypeHelper
	{
		public static bool IsNull<T>(this T value)
		{
			// For a non-nullable value type T this is always false.
			return value == null;
		}

		public static bool IsNotNull<T>(this T value)
		{
			return value != null;
		}

		public static T As<T>(this object value) where T : class
		{
			return value as T;
		}

		public static bool IsDefault<T>(T value)
		{
			// Unlike IsNull, this also treats 0, false and other zero values of value types as
			// default.
			return EqualityComparer<T>.Default.Equals(value, default(T));
		}

		public static bool IsOfType(object item, Type type)
		{
			return type != null && type.IsInstanceOfType(item);
		}

		public static bool IsOfType(object item, IEnumerable<Type> types)
		{
			return types != null && types.Any(t => IsOfType(item, t));
		}

		/// <summary>
		/// The type, then optionally its base classes (without object unless asked) and its interfaces.
		/// </summary>
		public static IEnumerable<Type> Types(Type type, bool includeBaseTypes, bool includeInterfaces, bool includeObject)
		{
			// Without includeBaseTypes the step sets t to null, so only the type itself is
			// yielded.
			for (Type t = type; t != null; t = includeBaseTypes ? t.BaseType : null)
			{
				// The t != type test still yields object when the starting type is object itself.
				if (t == typeof(object) && !includeObject && t != type)
					break;
				yield return t;
			}
			// GetInterfaces also returns interfaces inherited through base classes, whatever
			// includeBaseTypes says.
			if (includeInterfaces)
				foreach (var i in type.GetInterfaces())
					yield return i;
		}

		public static T ConvertTo<T>(object value, CultureInfo culture = null)
		{
			return (T)ConvertTo(value, typeof(T), null, null, culture);
		}

		/// <summary>
		/// Converts by cast, IConvertible or a type converter (the given one or the target's or the value's).
		/// </summary>
		public static object ConvertTo(object value, Type targetType, TypeConverter converter = null, ITypeDescriptorContext context = null, CultureInfo culture = null)
		{
			if (culture == null)
				culture = CultureInfo.InvariantCulture;
			Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
			// Null and DBNull give the default of a non-nullable value type (for example 0 for
			// int), and null for reference and Nullable targets.
			if (value == null || value == DBNull.Value)
				return targetType.IsValueType && type == targetType ? Activator.CreateInstance(targetType) : null;
			if (targetType.IsInstanceOfType(value))
				return value;
			// Strings are parsed case-insensitively; other values, such as an int, are mapped
			// through Enum.ToObject.
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
			if (converter != null && converter.CanConvertFrom(context, value.GetType()))
				return converter.ConvertFrom(context, culture, value);
			// Example: "42" with target int? uses type int here, so ChangeType gives 42 under the
			// chosen culture, which is invariant by default.
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && type != typeof(object))
				return System.Convert.ChangeType(value, type, culture);
			TypeConverter target = TypeDescriptor.GetConverter(type);
			if (target.CanConvertFrom(context, value.GetType()))
				return target.ConvertFrom(context, culture, value);
			// This is the last resort; if the value's own converter cannot convert either,
			// TypeConverter.ConvertTo throws.
			return TypeDescriptor.GetConverter(value).ConvertTo(context, culture, value, type);
		}

		public static bool CanConvertTo<T>(object value)
		{
			// Null counts as convertible only to reference types and Nullable<T>, which matches
			// what ConvertTo returns for null.
			return value == null ? !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null : CanConvertTo(typeof(T), value.GetType());
		}

		public static bool CanConvertTo(Type targetType, Type sourceType, TypeConverter converter = null, ITypeDescriptorContext context = null)
		{
			Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
			return targetType.IsAssignableFrom(sourceType)
				|| type.IsEnum && (sourceType == typeof(string) || sourceType.IsPrimitive)
				|| converter != null && converter.CanConvertFrom(context, sourceType)
				|| typeof(IConvertible).IsAssignableFrom(sourceType) && typeof(IConvertible).IsAssignableFrom(type)
				|| TypeDescriptor.GetConverter(type).CanConvertFrom(context, sourceType)
				|| TypeDescriptor.GetConverter(sourceType).CanConvertTo(context, type);
		}

		public static bool IsFlags(Enum value)
		{
			return value != null && value.GetType().IsDefined(typeof(FlagsAttribute), false);
		}

		/// <summary>
		/// True when all bits of flags are set in value.
		/// </summary>
		public static bool IsSet(Enum value, Enum flags)
		{
			// Example: value 0110 and flags 0010 give 0110 & 0010 = 0010, which equals flags, so
			// the result is true. Flags of 0 always count as set.
			ulong f = System.Convert.ToUInt64(flags);
			return (System.Convert.ToUInt64(value) & f) == f;
		}

		public static bool IsSetAny(Enum value, params Enum[] flags)
		{
			return flags.Any(f => IsSet(value, f));
		}

		/// <summary>
		/// Value with the bits of flags set or cleared.
		/// </summary>
		public static Enum Set(Enum value, Enum flags, bool set)
		{
			ulong v = System.Convert.ToUInt64(value), f = System.Convert.ToUInt64(flags);
			// Clearing uses v & ~f; for example, v = 7 and f = 2 give 5.
			return (Enum)Enum.ToObject(value.GetType(), set ? v | f : v & ~f);
		}
	}
}
