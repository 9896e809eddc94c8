namespace LorsaRa.Common
{
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.Colors;
	using LorsaRa.Common.Qualities;
	using LorsaRa.Common.XML;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Provider for misc static helper methods.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// Types representing numbers.
		/// </summary>
		public static Type[] NumberTypes = new Type[] { typeof(double), typeof(float), typeof(decimal), typeof(int), typeof(long), typeof(short), typeof(uint), typeof(ulong), typeof(ushort), typeof(byte) };

		/// <summary>
		/// Factor to convert meters to WPF points.
		/// </summary>
		public static readonly double MeterToWPFPoint = 3779.527559055118;

		/// <summary>
		/// Factor to convert WPF points to meters.
		/// </summary>
		public static readonly double WPFPointToMeter = 1d / MeterToWPFPoint;

		/// <summary>
		/// Indication if a type represents a number.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>True if it is a number, else false.</returns>
		public static bool IsNumber(this Type type) =>
			type != null &&
			Array.IndexOf(NumberTypes, type) >= 0;

		/// <summary>
		/// Swap two values
		/// </summary>
		public static void Swap<T>(ref T value1, ref T value2)
		{
			T t = value1;
			value1 = value2;
			value2 = t;
		}

		/// <summary>
		/// A ICloneable problem is that it does not provide a cloning condition. I.e. the information on shallow or deep clone.
		/// Thus, We recommend to use this method to clone values without knowing the type of the value.
		/// </summary>
		/// <typeparam name="T">The type to clone when it supports ICloneable.</typeparam>
		/// <param name="value">The value to clone when supporting ICloneable or this.</param>
		/// <returns>The clone of T or this.</returns>
		public static T CloneOrThis<T>(this T value)
		{
			// A value that does not implement ICloneable, including null, is returned as it is, so
			// for reference types the caller shares the instance.
			if (value is ICloneable)
				value = (T)(value as ICloneable).Clone();
			return value;
		}

		/// <summary>
		/// A ICloneable problem is that it does not provide a cloning condition. I.e. the information on shallow or deep clone.
		/// Thus, We recommend to use this method to clone values without knowing the type of the value.
		/// </summary>
		/// <typeparam name="T">The type to clone when it supports ICloneable.</typeparam>
		/// <param name="value">The value to clone when supporting ICloneable or this.</param>
		/// <param name="defaultValue">Default value to return when the value is not clonable.</param>
		/// <returns>The clone of T or this.</returns>
		public static T CloneOrDefault<T>(this T value, T defaultValue = default(T))
		{
			// Unlike CloneOrThis, a non-cloneable value, including null, yields defaultValue and
			// never the value itself.
			if (value is ICloneable)
				return (T)(value as ICloneable).Clone();
			return defaultValue;
		}

		/// <summary>
		/// Classes that want to support cloning context based (supporting shallow clone), should implement ICloneableWithContext.
		/// </summary>
		/// <typeparam name="T">Type to clone.</typeparam>
		/// <param name="value">Value to clone</param>
		/// <param name="context">Cloning context</param>
		/// <returns>Cloned Value</returns>
		public static T CloneWithContext<T>(this T value, object context) where T : class
		{
			// The context-aware interface wins over ICloneable when a value implements both.
			if (value is ICloneableWithContext)
				return (T)(value as ICloneableWithContext).Clone(context);
			if (value is ICloneable)
				return (T)(value as ICloneable).Clone();
			// Any non-null value is a T, so a value that supports neither interface always throws
			// here. Only null reaches the final return.
			if (value is T)
				throw new InvalidOperationException("Can´t clone given item: " + value.GetType().Name + ".");
			return null;
		}

		/// <summary>
		/// Provides the item as the given type or the fallback value if it is not of that type.
		/// </summary>
		public static T AsOrValue<T>(this object item, T fallbackValue)
		{
			// A null item never passes the is test, so it gives fallbackValue even when T is a
			// reference or nullable type.
			if (item is T)
				return (T)item;
			return fallbackValue;
		}

		/// <summary>
		/// Creates an item-quantity object with the given values.
		/// </summary>
		public static IItemQuantity<I, Q> Quantity<I, Q>(this I item, Q quantity, bool writable = false) where Q : struct =>
			writable ?
				(IItemQuantity<I, Q>)new ItemQuantityWritable<I, Q>(item, quantity) :
				(IItemQuantity<I, Q>)new ItemQuantity<I, Q>(item, quantity);

		/// <summary>
		/// Creates an item-quantity object with one quantity of the given item.
		/// </summary>
		public static IItemQuantity<T, double> One<T>(this T item, bool writable = false) =>
			writable ? (IItemQuantity<T, double>)new ItemQuantityWritable<T, double>(item, 1) : (IItemQuantity<T, double>)new ItemQuantity<T, double>(item, 1);

		/// <summary>
		/// Creates an item-quantity object with one quantity of the given item.
		/// To guarantee the unit of one also in the case of a rational number, we have to add the type Q. (Therefore, you cann´t use a shortcut construction.)
		/// </summary>
		public static IItemQuantity<I, Q> One<I, Q>(this I item, bool writable = false) where Q : struct =>
			writable ? (IItemQuantity<I, Q>)new ItemQuantityWritable<I, Q>(item) : (IItemQuantity<I, Q>)new ItemQuantity<I, Q>(item);

		/// <summary>
		/// Sums the quantities of equal items with the given addition.
		/// </summary>
		public static IEnumerable<IItemQuantity<I, Q>> Sum<I, Q>(this IEnumerable<IItemQuantity<I, Q>> items, Func<Q, Q, Q> add, bool writable = false, IEqualityComparer<I> comparer = null) where Q : struct
		{
			// This check runs when Sum is called, not when the result is enumerated, because the
			// method itself is not an iterator.
			ValidationHelper.ValidateNonNullArgument(items, "items");
			if (comparer == null)
				comparer = EqualityComparer<I>.Default;

			// add quantities of equal items
			return items.GroupBy(item => item.Item, comparer).Select(group => Helper.Quantity(
					group.First().Item,
					group.Aggregate(default(Q), (count, itemInGroup) => add(count, itemInGroup.Quantity)),
					writable));
		}

		/// <summary>
		/// Sums the given quantities.
		/// </summary>
		/// <param name="items">The items to sum.</param>
		/// <param name="writable">Indication if the result shall be mutable (i.e. item changeable).</param>
		/// <param name="comparer">Custom comparer. If none given, the default comparer of the item type will be used.</param>
		/// <returns>Sum in a collection of item quantities.</returns>
		public static IEnumerable<IItemQuantity<T, double>> Sum<T>(this IEnumerable<IItemQuantity<T, double>> items, bool writable = false, IEqualityComparer<T> comparer = null) =>
			Helper.Sum(items, (v1, v2) => v1 + v2, writable, comparer);

		/// <summary>
		/// Adds the numbers in the Guids. (Every byte is added singly.)
		/// </summary>
		/// <param name="id1">First id to add.</param>
		/// <param name="id2">Second id to add.</param>
		/// <returns>Id representing the sum.</returns>
		public static Guid Add(this Guid id1, Guid id2)
		{
			byte[] bytes1 = id1.ToByteArray();
			byte[] bytes2 = id2.ToByteArray();
			// Each byte is added on its own modulo 256 with no carry into its neighbour, e.g. 0xFE
			// + 0x03 gives 0x01. The byte order of ToByteArray therefore does not change the
			// result, and Subtract with the same id undoes it exactly.
			for (var index = bytes1.Length - 1; index >= 0; index--)
				bytes1[index] += bytes2[index];
			return new Guid(bytes1);
		}

		/// <summary>
		/// Adds the numbers in the Guids. (Every byte is added singly.)
		/// </summary>
		/// <param name="ids">Ids to add to each other.</param>
		/// <returns>Id representing the sum.</returns>
		public static Guid Add(this IEnumerable<Guid> ids) =>
			ids.Aggregate((a, i) => a.Add(i));

		/// <summary>
		/// Subtracts the numbers in the Guids. (Every byte is subtracted singly.)
		/// </summary>
		/// <param name="id1">First id to subtract.</param>
		/// <param name="id2">Second id to subtract.</param>
		/// <returns>Id representing the difference.</returns>
		public static Guid Subtract(this Guid id1, Guid id2)
		{
			byte[] bytes1 = id1.ToByteArray();
			byte[] bytes2 = id2.ToByteArray();
			// Byte-wise subtraction wraps modulo 256, e.g. 0x01 - 0x03 gives 0xFE, which makes it
			// the exact inverse of Add.
			for (var index = bytes1.Length - 1; index >= 0; index--)
				bytes1[index] -= bytes2[index];
			return new Guid(bytes1);
		}

		/// <summary>
		/// Creates a Guid representing the given value.
		/// </summary>
		/// <param name="value">The value to represent.</param>
		/// <returns>The Guid.</returns>
		public static Guid ToGuid(this double value)
		{
			byte[] bytes1 = BitConverter.GetBytes(value);
			byte[] bytes2 = new byte[16];
			// The eight bytes of the double fill both halves of the Guid, so equal doubles give
			// equal Guids. 0.0 and -0.0 have different bit patterns and therefore give different
			// Guids.
			bytes1.CopyTo(bytes2, 0);
			bytes1.CopyTo(bytes2, 8);
			return new Guid(bytes2);
		}

		/// <summary>
		/// Enumerates the item and all its parents.
		/// </summary>
		/// <typeparam name="T">The type of the item and its parents.</typeparam>
		/// <param name="item">The item to enumerate.</param>
		/// <returns>Collection of items.</returns>
		public static IEnumerable<T> WithParents<T>(this T item) where T : class, IParent<T>
		{
			// The item itself is yielded first. Enumeration ends only when the parent chain
			// reaches null, so the chain must not loop back on itself.
			while (!TypeHelper.IsNull(item))
			{
				yield return item;
				item = item.Parent;
			}
		}

		/// <summary>
		/// Checks if an item corresponds to the given (and this) item.
		/// </summary>
		/// <typeparam name="T">The type of the items.</typeparam>
		/// <param name="source">First item to compare to.</param>
		/// <param name="item">Second item.</param>
		/// <param name="equalityComparison">Equality condition. If none is given a default condition is used, the default equality comparison of T.</param>
		/// <param name="includeHierarchy">Indication if to also try to find in parents.</param>
		/// <returns>True if they are equal according to the conditions, else false.</returns>
		public static bool Equals<T>(this T source, T item, EqualityComparison<T> equalityComparison, bool includeHierarchy) where T : class, IParent<T>
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			if (includeHierarchy)
			{
				// In hierarchy mode, source and every ancestor are compared with item, and item is
				// passed first. The other branch passes source first, which only matters for an
				// asymmetric comparison.
				for (T it = source; it != null; it = it.Parent)
				{
					if (equalityComparison(item, it))
						return true;
				}
			}
			else
			{
				if (equalityComparison(source, item))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Provides the root parent of an item.
		/// </summary>
		/// <typeparam name="T">Type to operate on.</typeparam>
		/// <param name="source">Item to check its parents.</param>
		/// <returns>Root parent or null if none.</returns>
		public static IParent<T> Root<T>(this IParent<T> source) where T : class, IParent<T>
		{
			IParent<T> parent = null;
			IParent<T> child = source;
			// The loop body runs at least once, so a source without a parent is returned as its
			// own root. A null source fails on the first Parent access.
			do
			{
				parent = child;
				child = parent.Parent;
			}
			while (child != null);
			return parent;
		}

		/// <summary>
		/// Finds the parent of a given type.
		/// </summary>
		/// <typeparam name="T">Type of items.</typeparam>
		/// <typeparam name="P">Type to find.</typeparam>
		/// <param name="source">Item to check its parents.</param>
		/// <returns>Parent of the given type or null.</returns>
		public static P FindParent<T, P>(this IParent<T> source) where T : class, IParent<T> where P : class, IParent<T>
		{
			IParent<T> parent = source;
			// The source itself is never tested. The search starts with its parent and yields null
			// when no ancestor is a P.
			do
				parent = parent.Parent;
			while (!(parent is P) && parent != null);
			return parent as P;
		}

		/// <summary>
		/// Finds the parent a given predicate applies to.
		/// </summary>
		/// <typeparam name="T">Type of items.</typeparam>
		/// <param name="source">Item to check its parents.</param>
		/// <param name="predicate">Predicate to check the parents for.</param>
		/// <returns>Parent for which the given predicate succeeds or null.</returns>
		public static IParent<T> FindParent<T>(this IParent<T> source, Predicate<IParent<T>> predicate) where T : class, IParent<T>
		{
			IParent<T> parent = source;
			do
			{
				// Unlike the typed overload, the predicate is tried on source itself first. Null
				// comes back when nothing in the chain matches.
				if (predicate(parent))
					break;
				parent = parent.Parent;
			}
			while (parent != null);
			return parent;
		}

		/// <summary>
		/// Converts an exception to an text showing all messages.
		/// </summary>
		/// <param name="exception">The exception to handle. (Can be null.)</param>
		/// <param name="format">Custom format definition with format item {0} representing the text.</param>
		/// <returns>Exception as text.</returns>
		public static string ToText(this Exception exception, string format)
		{
			// A null exception gives null, not an empty string.
			if (exception == null)
				return null;
			StringBuilder builder = new StringBuilder();
			do
			{
				// The test is a substring search over the text built so far, so an inner message
				// equal to or contained in an earlier one is left out. An outer "Load failed: x"
				// with an inner "x" gives a single line.
				if (!builder.ToString().Contains(exception.Message))
				{
					if (builder.Length > 0)
						builder.AppendLine();
					if (string.IsNullOrEmpty(format))
						builder.Append(exception.Message);
					else
						builder.AppendFormat(format, exception.Message);
				}
				exception = exception.InnerException;
			}
			while (exception != null);
			return builder.ToString();
		}

		/// <summary>
		/// Converts an exception to an text showing all messages.
		/// </summary>
		public static string ToText(this Exception exception) => exception.ToText(null);

		/// <summary>
		/// Converts the given delegate to a collection in the case that it is a multicast delegate.
		/// </summary>
		/// <param name="method">The delegate to convert.</param>
		/// <returns>The single delegates.</returns>
		public static IEnumerable<Delegate> ToEnumerable(this Delegate method)
		{
			// Delegates created in C# all derive from MulticastDelegate, so a single-target
			// delegate goes through the first branch and yields one element. A null delegate
			// yields nothing.
			if (method == null)
				yield break;
			else if (method is MulticastDelegate)
			{
				MulticastDelegate multicast = method as MulticastDelegate;
				foreach (Delegate del in multicast.GetInvocationList())
					yield return del;
			}
			else
				yield return method;
		}

		/// <summary>
		/// Creates a mutable value for an existing entity.
		/// </summary>
		public static ValueWritable<T> ToValueWritable<T>(this T value) => (ValueWritable<T>)value;

		/// <summary>
		/// Converts a DateTime object to its week number in year representation.
		/// </summary>
		/// <param name="dateTime">Date-time to convert.</param>
		/// <returns>Week number within the year of the given date-time.</returns>
		public static int WeekOfYear(this DateTime dateTime)
		{
			// CurrentInfo follows the current culture, whereas WeeksInYear(int) uses the UI
			// culture, so the two can apply different week rules.
			DateTimeFormatInfo info = System.Globalization.DateTimeFormatInfo.CurrentInfo;
			return dateTime.WeekOfYear(info.Calendar, info.CalendarWeekRule, info.FirstDayOfWeek);
		}

		/// <summary>
		/// Converts a DateTime object to its week number in year representation.
		/// </summary>
		/// <param name="dateTime">Date-time to convert.</param>
		/// <returns>Week number within the year of the given date-time.</returns>
		public static int WeekOfYear(this DateTime dateTime, Calendar calendar, CalendarWeekRule weekRule, DayOfWeek firstDayOfWeek)
		{
			ValidationHelper.ValidateNonNullArgument(calendar, "calendar");
			return calendar.GetWeekOfYear(dateTime, weekRule, firstDayOfWeek);
		}

		/// <summary>
		/// Provides the first day of the given month.
		/// </summary>
		/// <param name="date">Date of a day of the wanted month.</param>
		/// <returns>First day of the given month as DateTime object.</returns>
		public static DateTime GetFirstDayOfMonth(this DateTime date) =>
			new DateTime(date.Year, date.Month, 1);

		/// <summary>
		/// Provides the first day of the given week in the given local year.
		/// </summary>
		public static DateTime? GetFirstDayOfWeek(int year, int weekNumber, CultureInfo culture, bool strictlyObserveYear = false) =>
			Helper.GetDateOfDayOfWeek(year, weekNumber, culture.DateTimeFormat.FirstDayOfWeek, culture, strictlyObserveYear);

		public static DateTime GetFirstDayOfWeek(this DateTime date, DateTimeFormatInfo dateTimeFormatInfo)
		{
			ValidationHelper.ValidateNonNullArgument(dateTimeFormatInfo, "dateTimeFormatInfo");
			// Example with Monday as first day: a Wednesday gives 1 - 3 = -2, two days back. A
			// Sunday gives 1 - 0 = 1, which becomes -6, the Monday before. The time of day is
			// kept.
			int number = (int)dateTimeFormatInfo.FirstDayOfWeek - (int)date.DayOfWeek;
			if (number > 0)
				number -= 7;
			return date.AddDays(number);
		}

		public static DateTime GetDateOfDayOfWeek(this DateTime date, DayOfWeek dayOfWeek, CultureInfo culture)
		{
			ValidationHelper.ValidateNonNullArgument(culture, "culture");
			DayOfWeek current = culture.Calendar.GetDayOfWeek(date);
			if (current == dayOfWeek)
				return date;
			// The direction comes from the enum order Sunday = 0 to Saturday = 6, not from the
			// culture's first day of week, so the result stays in the Sunday-to-Saturday span of
			// date. From a Wednesday, Monday is two days back and Sunday three days back.
			int dayDifference = current > dayOfWeek ? -1 : 1;
			while (current != dayOfWeek)
			{
				date = culture.Calendar.AddDays(date, dayDifference);
				current = culture.Calendar.GetDayOfWeek(date);
			}
			return date;
		}

		public static DateTime? GetDateOfDayOfWeek(int year, int weekNumber, DayOfWeek dayOfWeek, CultureInfo culture, bool strictlyObserveYear = false)
		{
			ValidationHelper.ValidateNonNullArgument(culture, "culture");
			int maxWeekNumber = Helper.WeeksInYear(year, culture);
			// Week numbers outside 1..WeeksInYear give null rather than an exception, and both
			// bounds follow the same culture rule.
			if (weekNumber < 1 || weekNumber > maxWeekNumber)
				return null;
			DateTimeFormatInfo info = culture.DateTimeFormat;

			DateTime date = new DateTime(year, 1, 1, info.Calendar);
			// Starting one week before the expected position of week weekNumber means the forward
			// scan begins before that week's first day. For weekNumber 1 the scan starts seven
			// days before January 1.
			DateTime sliding = info.Calendar.AddWeeks(date, weekNumber - 2);
			// The scan stops at the first day in the year whose week number equals weekNumber.
			// Under FirstFourDayWeek, January 1 can still carry the previous year's last week
			// number and is then passed over.
			while (sliding.WeekOfYear(info.Calendar, info.CalendarWeekRule, info.FirstDayOfWeek) != weekNumber)
				sliding = info.Calendar.AddDays(sliding, 1);

			// From that day the scan moves forward towards the requested weekday. Once a step
			// lands in a later week number, it turns and walks towards earlier dates instead.
			bool towardsEnd = true;
			while (sliding.DayOfWeek != dayOfWeek)
			{
				sliding = towardsEnd ? sliding.AddDays(1) : sliding.AddDays(-1);
				if (sliding.WeekOfYear(info.Calendar, info.CalendarWeekRule, info.FirstDayOfWeek) > weekNumber)
					towardsEnd = false;
			}
			// The first and last weeks can reach into the neighbouring year. With
			// strictlyObserveYear, a date in that neighbouring year gives null instead.
			if (strictlyObserveYear && sliding.Year != year)
				return null;
			return sliding;
		}

		public static DateTime? GetDateInYearAndWeek(this DayOfWeek dayOfWeek, int year, int weekNumber, CultureInfo culture, bool strictlyObserveYear = false) =>
			Helper.GetDateOfDayOfWeek(year, weekNumber, dayOfWeek, culture, strictlyObserveYear);

		/// <summary>
		/// Return days in month of given month name
		/// </summary>
		/// <param name="culture">Culture of the month name.</param>
		/// <param name="year">Year of the month.</param>
		/// <param name="monthName">Name of the month.</param>
		/// <returns>Number of days in the month or -1 if the month name is unknown.</returns>
		public static int GetDaysInMonth(this CultureInfo culture, int year, string monthName)
		{
			ValidationHelper.ValidateNonNullArgument(culture, "culture");

			int monthIndex = Helper.GetMonthIndex(culture, monthName);
			// The -1 from an unknown month name is passed on unchanged instead of throwing.
			if (monthIndex != -1)
				return culture.Calendar.GetDaysInMonth(year, monthIndex);
			return -1;
		}

		/// <summary>
		/// Return the month index of given month name
		/// </summary>
		/// <param name="culture">Culture of the month name.</param>
		/// <param name="monthName">Name of the month.</param>
		/// <returns>exemple month index of december is 12.</returns>
		public static int GetMonthIndex(this CultureInfo culture, string monthName)
		{
			ValidationHelper.ValidateNonNullArgument(culture, "culture");
			DateTime date;
			// Only a full month name of the given culture matches the MMMM pattern. Anything else,
			// including null, gives -1.
			if (!DateTime.TryParseExact(monthName, "MMMM", culture, DateTimeStyles.None, out date))
				return -1;
			return date.Month;
		}

		/// <summary>
		/// Provides the number of weeks of the given year depending on the internal properties of the given culture info.
		/// (I.e. the seven days of the first week are defined by CultureInfo.DateTimeFormat.FirstDayOfWeek.)
		/// </summary>
		public static int WeeksInYear(int year, CultureInfo culture)
		{
			ValidationHelper.ValidateNonNullArgument(culture, "culture");
			DateTimeFormatInfo info = culture.DateTimeFormat;
			// December 28 lies at most three days before year end, so under
			// CalendarWeekRule.FirstFourDayWeek it always falls in the year's last week. Under the
			// other rules, December 31 is used, as the days after December 28 can open a further week.
			return info.Calendar.GetWeekOfYear(new DateTime(year, 12, info.CalendarWeekRule == CalendarWeekRule.FirstFourDayWeek ? 28 : 31), info.CalendarWeekRule, info.FirstDayOfWeek);
		}

		/// <summary>
		/// Provides the number of weeks of the given year depending on the current ui-culture.
		/// </summary>
		public static int WeeksInYear(int year) => Helper.WeeksInYear(year, CultureInfoHelper.GetCurrentCulture(ThreadCultureModes.UICulture));

		public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
		{
			// Keys are Type.ToString() names, including generic arguments, so each closed generic
			// type needs its own entry. A later assignment to the same key replaces an earlier
			// one.
			XML.Helper.AddDictionaryActivator<string, decimal>(activators);
			activators[typeof(Prices.PriceList<string>).ToString()] = new Prices.PriceList<string>.Activator();
			activators[typeof(Prices.Price).ToString()] = new Prices.Price.Activator();
			activators[typeof(Prices.Currency).ToString()] = new Prices.Currency.Activator();
			activators[typeof(Prices.PriceType).ToString()] = new Prices.PriceType.Activator();
			activators[typeof(Prices.PriceContext).ToString()] = new Prices.PriceContext.Activator();
			activators[typeof(Contexts.MultiCultureContext<Guid>).ToString()] = new Contexts.MultiCultureContext<Guid>.Activator();
			activators[typeof(Contexts.MultiCultureContextWithShortcut<Guid>).ToString()] = new Contexts.MultiCultureContextWithShortcut<Guid>.Activator();
			activators[typeof(Contexts.DefaultContext<string>).ToString()] = new Contexts.DefaultContext<string>.Activator();
			activators[typeof(Contexts.EnableableContext<string>).ToString()] = new Contexts.EnableableContext<string>.Activator();
			activators[typeof(Contexts.MultiCultureContext<string>).ToString()] = new Contexts.MultiCultureContext<string>.Activator();
			activators[typeof(Qualities.Piece).ToString()] = new Qualities.Piece.Activator();
			activators[typeof(Qualities.MultiCultureValueContext<double>).ToString()] = new Qualities.MultiCultureValueContext<double>.Activator();
			// One activator instance is shared by the five quality types below.
			Qualities.Quality.Activator qualityActivator = new Qualities.Quality.Activator();
			activators[typeof(Qualities.Power<double>).ToString()] = qualityActivator;
			activators[typeof(Qualities.Quality<double>).ToString()] = qualityActivator;
			activators[typeof(Qualities.Difference<double>).ToString()] = qualityActivator;
			activators[typeof(Qualities.Multiplier<double>).ToString()] = qualityActivator;
			activators[typeof(Qualities.Multiplication<double>).ToString()] = qualityActivator;
			activators[typeof(Qualities.QualityModifier<double>.QualityBaseContext).ToString()] = new Qualities.QualityModifier<double>.QualityBaseContext.Activator();
			activators[typeof(Qualities.QualityModifier<double>.QualityContext).ToString()] = new Qualities.QualityModifier<double>.QualityContext.Activator();
			XML.Helper.AddArrayActivator<Qualities.IQuality<double>>(activators);
			XML.Helper.AddArrayActivator<Qualities.Quality<double>>(activators);
			// Up to version 27, ColorSRGB is read through an activator. From 28 on, it is read
			// through the binary parser, which pairs with the binary writer registered in
			// AddXMLSerializators.
			if (version < 28)
				activators[typeof(ColorSRGB).ToString()] = new ColorSRGB.Activator();
			else
				parsers[typeof(ColorSRGB).ToString()] = new ColorSRGB.BinnaryXmlParser();
			activators[typeof(AColor).ToString()] = new AColor.Activator();
			activators[typeof(ColorScRGB).ToString()] = new ColorScRGB.Activator();
			activators[typeof(Conditions.TextCondition).ToString()] = new Conditions.TextCondition.Activator();
			activators[typeof(Conditions.MultiCultureValueCondition<string>).ToString()] = new Conditions.MultiCultureValueCondition<string>.Activator();
			activators[typeof(Conditions.IntervalCondition<double>).ToString()] = new Conditions.IntervalCondition<double>.Activator();
			activators[typeof(Conditions.IntervalCondition<float>).ToString()] = new Conditions.IntervalCondition<float>.Activator();
			activators[typeof(Conditions.IntervalCondition<int>).ToString()] = new Conditions.IntervalCondition<int>.Activator();
			activators[typeof(Actions.CollectionChangedAction).ToString()] = new Actions.CollectionChangedAction.Activator();
			activators[typeof(Actions.DynamicPropertyChangedAction).ToString()] = new Actions.DynamicPropertyChangedAction.Activator();
			activators[typeof(Actions.IndexedItemsChangedAction).ToString()] = new Actions.IndexedItemsChangedAction.Activator();
			activators[typeof(Actions.PropertyChangedAction).ToString()] = new Actions.PropertyChangedAction.Activator();
			activators[typeof(Actions.EmptyAction).ToString()] = new Actions.EmptyAction.Activator();
			activators[typeof(Actions.Transaction).ToString()] = new Actions.Transaction.Activator();
			XML.Helper.AddListActivator<Actions.IAction>(activators);
			XML.Helper.AddArrayActivator<Actions.IAction>(activators);
			activators[typeof(Events.PropertyChangedEventArgs).ToString()] = new Events.PropertyChangedEventArgs.Activator();
			activators[typeof(Events.ItemsChangedEventArgs).ToString()] = new Events.ItemsChangedEventArgs.Activator();
			activators[typeof(Events.IndexedItemsChangedEventArgs<int>).ToString()] = new Events.IndexedItemsChangedEventArgs<int>.Activator();
			activators[typeof(System.Collections.Specialized.NotifyCollectionChangedEventArgs).ToString()] = new NotifyCollectionChangedEventArgsActivator();
			XML.Helper.AddEnumParser<System.Collections.Specialized.NotifyCollectionChangedAction>(parsers);
			XML.Helper.AddEnumParser<Events.ItemsChanges>(parsers);
			XML.Helper.AddEnumParser<Text.FindTextTypes>(parsers);
			XML.Helper.AddEnumParser<RelativePositions>(parsers);
			XML.Helper.AddEnumParser<Alignment>(parsers);
			XML.Helper.AddEnumParser<ComparisonOperators>(parsers);
			activators[typeof(Dictionary<string, object>.KeyCollection).ToString()] =
				new IListActivator<string>((count, data) => new string[count], (count, data) => new string[count]);
			activators[typeof(Collections.ValueFormatter).ToString()] = new Collections.ValueFormatter.Activator();
			XML.Helper.AddArrayActivator<object>(activators);
			activators[typeof(UriContainer).ToString()] = new UriContainer.Activator();
			activators[typeof(Collections.ResourceValue<string>).ToString()] = new Collections.ResourceValue<string>.Activator();
			activators[typeof(ApplicationVersion).ToString()] = new ApplicationVersion.Activator();
			XML.Helper.AddArrayActivator<Collections.IMultiCulture<string>>(activators);
			activators[typeof(Containments.Interval<double>).ToString()] = new Containments.Interval<double>.Activator();
			activators[typeof(Containments.DoubleInterval).ToString()] = new Containments.DoubleInterval.Activator();
			activators[typeof(NamedUri).ToString()] = new NamedUri.Activator();
			activators[typeof(Connections.ConnectionReactorGroup).ToString()] = new Connections.ConnectionReactorGroup.Activator();
			activators[typeof(Connections.Connection).ToString()] = new Connections.Connection.Activator();
			activators[typeof(Collections.DynamicProperty.ReadWrite).ToString()] = new Collections.DynamicProperty.ReadWrite.Activator();
			activators[typeof(Collections.DynamicProperty.RegisteredProperty).ToString()] = new Collections.DynamicProperty.RegisteredProperty.Activator();
			activators[typeof(Collections.DynamicProperties).ToString()] = new Collections.DynamicProperties.Activator();
			activators[typeof(Collections.MultiCulture<string>).ToString()] = new Collections.MultiCulture<string>.Activator();
			activators[typeof(Collections.MultiCulture<INamedUri>).ToString()] = new Collections.MultiCulture<INamedUri>.Activator();
			activators[typeof(Collections.InvariantValue<string>).ToString()] = new Collections.InvariantValue<string>.Activator();
			activators[typeof(Collections.InvariantValue<INamedUri>).ToString()] = new Collections.InvariantValue<INamedUri>.Activator();
			XML.Helper.AddEnumParser<LogicalMultaryOperators>(parsers);
			XML.Helper.AddEnumParser<LogicalBinaryOperators>(parsers);
			XML.Helper.AddNotifyChangeListActivator<Collections.IMultiCulture<INamedUri>>(activators);
			XML.Helper.AddArrayActivator<Connections.IConnectionPort>(activators);
			XML.Helper.AddArrayActivator<string>(activators);
			XML.Helper.AddListActivator<Connections.IConnectionPort>(activators);
			XML.Helper.AddListActivator<Connections.IConnectionReactor>(activators);
			XML.Helper.AddListActivator<Connections.IConnection>(activators);
			XML.Helper.AddNotifyChangeListActivator<Connections.IConnectionReactor>(activators);
			XML.Helper.AddDictionaryActivator<int, INamedUri>(activators);
			XML.Helper.AddDictionaryActivator<Collections.DynamicProperty, object>(activators);
			XML.Helper.AddDictionaryActivator<int, string>(activators);
			XML.Helper.AddDictionaryActivator<string, IEnumerable<UserSettings.IUserSettings>>(activators);
			XML.Helper.AddDictionaryActivator<string, UserSettings.IUserSettings[]>(activators);
			XML.Helper.AddArrayActivator<UserSettings.IUserSettings>(activators);
			XML.Helper.AddListActivator<UserSettings.IUserSettings>(activators);
			XML.Helper.AddListActivator<bool>(activators);
			XML.Helper.AddListActivator<int>(activators);
			XML.Helper.AddListActivator<double>(activators);
			activators[typeof(Collections.DynamicProperties.PropertyNameCollection).ToString()] =
				new IListActivator<string>((count, data) => new string[count], null);
			activators[typeof(PropertyDefinitions.Owner).ToString()] = new PropertyDefinitions.Owner.Activator();
			parsers[typeof(Reports.Margin).ToString()] = new Reports.Margin.XmlParser();
			parsers[typeof(Reports.PageSize).ToString()] = new Reports.PageSize.XmlParser();
		}

		public static void AddXMLBasicTypeDeserializators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
		{
			parsers[typeof(byte[]).ToString()] = new ByteArrayParser();
			parsers[typeof(byte).ToString()] = XML.Helper.CreateByteDeserializator();
			parsers[typeof(short).ToString()] = new BinaryShortParser();
			parsers[typeof(int).ToString()] = new BinaryIntParser();
			parsers[typeof(long).ToString()] = new BinaryLongParser();
			parsers[typeof(uint).ToString()] = new BinaryUIntParser();
			parsers[typeof(float).ToString()] = new BinaryFloatParser();
			parsers[typeof(double).ToString()] = new BinaryDoubleParser();
			parsers[typeof(decimal).ToString()] = XML.Helper.DecimalDeserializator;
			parsers[typeof(string).ToString()] = XML.Helper.CreateStringDeserializator();
			parsers[typeof(bool).ToString()] = XML.Helper.CreateBoolDeserializator();
			parsers[typeof(DateTime).ToString()] = XML.Helper.CreateDateTimeDeserializator();
			parsers[typeof(Guid).ToString()] = XML.Helper.CreateGuidDeserializator();
			parsers[typeof(Uri).ToString()] = XML.Helper.CreateUriDeserializator();
			parsers[typeof(Version).ToString()] = XML.Helper.CreateVersionParser();
			parsers[typeof(CultureInfo).ToString()] = XML.Helper.CreateCultureInfoDeserializator();
			parsers[typeof(ListElement).ToString()] = new ListElement.Parser();
			parsers[typeof(DictionaryElement).ToString()] = new DictionaryElement.Parser();
			// This must follow the registrations above. For versions below 42, these text parsers
			// overwrite the binary parsers for short, int, long, float and uint, while double,
			// byte and the other types keep theirs.
			if (version < 42)
			{
				parsers[typeof(short).ToString()] = XML.Helper.CreateShortDeserializator();
				parsers[typeof(int).ToString()] = new IntParser();
				parsers[typeof(long).ToString()] = XML.Helper.CreateLongDeserializator();
				parsers[typeof(float).ToString()] = XML.Helper.CreateFloatDeserializator();
				parsers[typeof(uint).ToString()] = XML.Helper.CreateUIntDeserializator();
			}
			// These readers are added last, so any key they set replaces an entry registered
			// above.
			if (version < 6)
				XML.Helper.AddVersion5Readers(parsers);
		}

		public static void AddXMLSerializators(IWriter writer)
		{
			// Writers are keyed by the Type itself rather than by a type name string.
			writer.Serializators[typeof(System.Collections.Specialized.NotifyCollectionChangedEventArgs)] = new NotifyCollectionChangedEventArgsSerializator();
			XML.Helper.AddEnumXmlWriter<System.Collections.Specialized.NotifyCollectionChangedAction>(writer);
			XML.Helper.AddEnumXmlWriter<Events.ItemsChanges>(writer);
			writer.XmlWriters[typeof(ColorSRGB)] = new ColorSRGB.BinnaryXmlWriter();
			writer.XmlWriters[typeof(Reports.Margin)] = new Reports.Margin.XmlWriter();
			writer.XmlWriters[typeof(Reports.PageSize)] = new Reports.PageSize.XmlWriter();
			writer.XmlWriters[typeof(LogicalMultaryOperators)] = XML.Helper.ToStringWriter;
			XML.Helper.AddEnumXmlWriter<RelativePositions>(writer);
			XML.Helper.AddEnumXmlWriter<Alignment>(writer);
			XML.Helper.AddEnumXmlWriter<ComparisonOperators>(writer);
			XML.Helper.AddEnumXmlWriter<Text.FindTextTypes>(writer);
			XML.Helper.AddArraySerializator<LorsaRa.Common.UserSettings.IUserSettings>(writer);
			XML.Helper.AddDictionarySerializator<string, IEnumerable<LorsaRa.Common.UserSettings.IUserSettings>>(writer);
		}

		public static void AddXMLBasicTypeSerializators(this IWriter writer)
		{
			writer.XmlWriters[typeof(byte[])] = new ByteArrayWriter();
			writer.XmlWriters[typeof(DateTime)] = XML.Helper.CreateDateTimeSerializator();
			writer.XmlWriters[typeof(string)] = XML.Helper.CreateStringSerializator();
			writer.XmlWriters[typeof(int)] = XML.Helper.CreateIntSerializator();
			writer.XmlWriters[typeof(uint)] = XML.Helper.CreateUIntSerializator();
			writer.XmlWriters[typeof(long)] = XML.Helper.CreateLongSerializator();
			writer.XmlWriters[typeof(short)] = XML.Helper.CreateShortSerializator();
			writer.XmlWriters[typeof(byte)] = XML.Helper.CreateByteSerializator();
			writer.XmlWriters[typeof(float)] = XML.Helper.CreateFloatSerializator();
			writer.XmlWriters[typeof(double)] = XML.Helper.CreateDoubleSerializator();
			writer.XmlWriters[typeof(decimal)] = XML.Helper.CreateDecimalSerializator();
			writer.XmlWriters[typeof(bool)] = XML.Helper.CreateBoolSerializator();
			writer.XmlWriters[typeof(Guid)] = XML.Helper.CreateGuidSerializator();
			writer.XmlWriters[typeof(Uri)] = XML.Helper.CreateUriSerializator();
			writer.XmlWriters[typeof(Version)] = XML.Helper.CreateVersionSerializator();
			writer.XmlWriters[typeof(CultureInfo)] = XML.Helper.CreateCultureInfoSerializator();
		}

		/// <summary>
		/// Gets instances suitable in the given collection and removes every incompatible or unsuitable.
		/// </summary>
		public static List<I> GetSuitableInstances<I, C>(this IList<I> list, C obj) where I : ICompatible<C>, ISuitable<C> where C : class
		{
			var suitableItems = new List<I>();
			GetSuitableInstances(list, obj, suitableItems);
			return suitableItems;
		}

		public static void GetSuitableInstances<I, C>(this IList<I> list, C obj, List<I> suitableItems) where I : ICompatible<C>, ISuitable<C> where C : class
		{
			if (obj == null || list == null)
				return;
			// The list itself is not changed. Matches are appended to suitableItems, which is not
			// cleared first and must not be null. A null obj or null list adds nothing.
			for (int index = 0; index < list.Count; index++)
				if (list[index].IsCompatibleAndSuitable(obj))
					suitableItems.Add(list[index]);
		}

		/// <summary>
		/// A null IsSuitable means there is no restriction beyond compatibility.
		/// </summary>
		public static bool IsCompatibleAndSuitable<I, C>(this I viewer, C item) where I : ICompatible<C>, ISuitable<C> where C : class =>
			viewer.IsCompatible(item) && (viewer.IsSuitable == null || viewer.IsSuitable(item));

		/// <summary>
		/// <code>
		/// reader.ReadByte() .... length of string
		/// string[length] .... string data
		/// </code>
		/// </summary>
		public static string ReadCString(this BinaryReader reader)
		{
			// A single length byte limits the string to 255 bytes. Encoding.Default is the system
			// ANSI code page on .NET Framework but UTF-8 on .NET Core, so the same bytes can
			// decode differently.
			byte length = reader.ReadByte();
			if (length == 0)
				return string.Empty;
			byte[] name = new byte[length];
			reader.Read(name, 0, length);
			return Encoding.Default.GetString(name);
		}

		/// <summary>
		/// <code>
		/// reader.ReadInt16() .... length of string
		/// string[length] .... string data
		/// </code>
		/// </summary>
		/// <param name="reader">File stream</param>
		/// <returns>The read string</returns>
		public static string ReadLongCString(this BinaryReader reader)
		{
			// The Int16 prefix allows up to 32767 bytes. A negative length throws when the array
			// is allocated.
			short length = reader.ReadInt16();
			if (length == 0)
				return string.Empty;
			byte[] name = new byte[length];
			reader.Read(name, 0, length);
			return Encoding.Default.GetString(name);
		}

		/// <summary>
		/// This function deserializes the first size bytes of the stream into value.
		/// </summary>
		public static void DeserializeValue<V>(Stream stream, ref V value) where V : struct
		{
			// V must declare StructLayout with an explicit Size. Exactly that many bytes are taken
			// from the stream and marshalled through unmanaged memory.
			int size = typeof(V).StructLayoutAttribute.Size;
			Byte[] bytes = new Byte[size];
			stream.Read(bytes, 0, size);
			IntPtr ptr = Marshal.AllocHGlobal(size);
			Marshal.Copy(bytes, 0, ptr, size);
			value = (V)Marshal.PtrToStructure(ptr, typeof(V));
			Marshal.FreeHGlobal(ptr);
		}

		/// <summary>
		/// Reads three doubles as one vector.
		/// </summary>
		public static void Deserialize3DVector(BinaryReader reader, ref double x, ref double y, ref double z)
		{
			x = reader.ReadDouble();
			y = reader.ReadDouble();
			z = reader.ReadDouble();
		}

		/// <summary>
		/// Reads an array of arbitary size.
		/// </summary>
		public static void DeserializeDoubleArray(BinaryReader reader, ref double[] value)
		{
			// A zero length leaves value untouched instead of setting an empty array.
			short length = reader.ReadInt16();
			if (length == 0)
				return;
			value = new double[length];
			for (short i = 0; i <= length - 1; i++)
				value[i] = reader.ReadDouble();
		}

		/// <summary>
		/// Reads an array of strings.
		/// </summary>
		/// <param name="reader">Reader to read with.</param>
		/// <param name="value">Value to read into.</param>
		public static void DeserializeStringArray(BinaryReader reader, ref string[] value)
		{
			// A zero length leaves value untouched. Each element uses BinaryReader's own
			// length-prefixed string format.
			int length = reader.ReadInt16();
			if (length == 0)
				return;
			value = new string[length];
			for (int i = 0; i <= length - 1; i++)
				value[i] = reader.ReadString();
		}

		/// <summary>
		/// Skips 4 bytes in the current stream.
		/// </summary>
		public static void SkipInt32(this BinaryReader reader) =>
			reader.BaseStream.Seek(sizeof(Int32), SeekOrigin.Current);

		/// <summary>
		/// Skips 2 bytes in the current stream.
		/// </summary>
		public static void SkipInt16(this BinaryReader reader) =>
			reader.BaseStream.Seek(sizeof(Int16), SeekOrigin.Current);

		/// <summary>
		/// Skips 1 byte in the current stream.
		/// </summary>
		public static void SkipByte(this BinaryReader reader) =>
			reader.BaseStream.Seek(sizeof(Byte), SeekOrigin.Current);

		/// <summary>
		/// Skips 8 bytes in the current stream.
		/// </summary>
		public static void SkipDouble(this BinaryReader reader) =>
			reader.BaseStream.Seek(sizeof(Double), SeekOrigin.Current);

		/// <summary>
		/// Compiles the given script with inno setup.
		/// </summary>
		/// <param name="path">Path to the script.</param>
		/// <param name="hideWindow">Indication if to hide the compilation window.</param>
		/// <param name="timeout">Timeout to wait till the process exites. Default is maximum.</param>
		/// <returns>True if the compilation succeeded, else false.</returns>
		public static bool CompileInnoScript(string path, bool hideWindow = false, int timeout = int.MaxValue)
		{
			// The three install locations are tried in order, and false is returned when none
			// exists.
			string innoSetup = @"C:\Program Files (x86)\Inno Setup 5\ISCC.exe";
			if (!File.Exists(innoSetup))
			{
				innoSetup = @"D:\Program Files (x86)\Inno Setup 5\ISCC.exe";
				if (!File.Exists(innoSetup))
				{
					innoSetup = @"E:\Program Files (x86)\Inno Setup 5\ISCC.exe";
					if (!File.Exists(innoSetup))
						return false;
				}
			}
			// A path that already starts with a quote is used as it is; any other path is wrapped
			// in quotes so spaces survive the command line.
			string quotedPath = path != null && path.StartsWith("\"") ? path : "\"" + path + "\"";
			// The compiler is run at most three times, and the first exit code 0 returns true.
			for (int i = 0; i < 3; i++)
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(innoSetup, "/Qp " + quotedPath);
				if (hideWindow)
				{
					startInfo.UseShellExecute = false;
					startInfo.CreateNoWindow = true;
				}
				Process process = Process.Start(startInfo);
				bool exited = process.WaitForExit(timeout);
				// 0 = success, 1 = error, 2 = cancled
				if (exited && process.ExitCode == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Clamps the given value to the min-max range.
		/// </summary>
		public static double Clamp(this double value, double min, double max)
		{
			// Min is checked first, so when min exceeds max, values below min come back as min.
			// NaN fails both comparisons and is returned unchanged.
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		/// <summary>
		/// Clamps the given value to the min-max range.
		/// </summary>
		public static double Clamp(this int value, int min, int max)
		{
			// This integer overload returns a double.
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		/// <summary>
		/// The quotient is rounded to 12 decimal places before flooring, so binary error does not
		/// drop a whole step. For example, 0.3 / 0.1 is 2.9999999999999996, which would floor to 2,
		/// but it rounds to 3 first and gives 3 × 0.1.
		/// </summary>
		public static double FloorToMultiple(this double value, double baseValue, int roundingDecimalPlaces = 12) =>
			Math.Floor(Math.Round(value / baseValue, roundingDecimalPlaces)) * baseValue;

		public static double CeilingToMultiple(this double value, double baseValue) =>
			Math.Ceiling(value / baseValue) * baseValue;

		/// <summary>
		/// Math.Round uses banker's rounding: 25 with base 10 gives 2.5, then 2, then 20, while 35
		/// gives 3.5, then 4, then 40.
		/// </summary>
		public static double RoundToMultiple(this double value, double baseValue) =>
			Math.Round(value / baseValue) * baseValue;

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task ProcessAsync<Input>(this Input input, Action<Input> function, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			// The input travels as the task's state object. Start() without a scheduler queues on
			// TaskScheduler.Current, which inside another task is that task's scheduler rather
			// than necessarily the thread pool.
			Task task = new Task(i => function((Input)i), input, options);
			if (scheduler == null)
				task.Start();
			else
				task.Start(scheduler);
			return task;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task ProcessAsync<Input>(this Input input, Action<Input> function, CancellationToken cancellationToken, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task task = new Task(i => function((Input)i), input, cancellationToken, options);
			if (task.IsCanceled)
				return task;
			// The wrapper is built before the task starts, so it races that same instance. Callers
			// receive the wrapper, which ends with OperationCanceledException as soon as the token
			// fires, even though the work itself may still be running.
			Task whenCancellation = WithCancellation(task, cancellationToken);
			if (scheduler == null)
			{
				task.Start();
				return whenCancellation;
			}
			task.Start(scheduler);
			return whenCancellation;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task<Result> ProcessAsync<Result, Input>(this Input input, Func<Input, Result> function, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task<Result> task = new Task<Result>(i => function((Input)i), input, options);
			if (scheduler == null)
				task.Start();
			else
				task.Start(scheduler);
			return task;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task<Result> ProcessAsync<Result, Input>(this Input input, Func<Input, Result> function, CancellationToken cancellationToken, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task<Result> task = new Task<Result>(i => function((Input)i), input, cancellationToken, options);
			if (task.IsCanceled)
				return task;
			// As in the non-generic overload, callers get the wrapper rather than the started
			// task, so cancellation ends the wait and not the work.
			Task<Result> whenCancellation = WithCancellation(task, cancellationToken);
			if (scheduler == null)
			{
				task.Start();
				return whenCancellation;
			}
			task.Start(scheduler);
			return whenCancellation;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task<Result> ProcessAsync<Result, Input, Input2>(this Input input, Func<Input, Input2, Result> function, Input2 input2, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task<Result> task = new Task<Result>(i =>
				{
					// The inputs are boxed into the array in parameter order, and the casts depend
					// on that order.
					object[] i2 = i as object[];
					return function((Input)i2[0], (Input2)i2[1]);
				}, new object[] { input, input2 }, options);
			if (scheduler == null)
				task.Start();
			else
				task.Start(scheduler);
			return task;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task<Result> ProcessAsync<Result, Input, Input2, Input3>(this Input input, Func<Input, Input2, Input3, Result> function, Input2 input2, Input3 input3, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task<Result> task = new Task<Result>(i =>
			{
				object[] i2 = i as object[];
				return function((Input)i2[0], (Input2)i2[1], (Input3)i2[2]);
			}, new object[] { input, input2, input3 }, options);
			if (scheduler == null)
				task.Start();
			else
				task.Start(scheduler);
			return task;
		}

		/// <summary>
		/// Processsing function asynchronly.
		/// </summary>
		public static Task<Result> ProcessAsync<Result, Input, Input2, Input3, Input4>(this Input input, Func<Input, Input2, Input3, Input4, Result> function, Input2 input2, Input3 input3, Input4 input4, TaskScheduler scheduler = null, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			Task<Result> task = new Task<Result>(i =>
			{
				object[] i2 = i as object[];
				return function((Input)i2[0], (Input2)i2[1], (Input3)i2[2], (Input4)i2[3]);
			}, new object[] { input, input2, input3, input4 }, options);
			if (scheduler == null)
				task.Start();
			else
				task.Start(scheduler);
			return task;
		}

		public static Task<Result> CreateTask<Result, Input>(this Func<Input, Result> function, Input input, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			// The task is returned unstarted. It runs only after Start is called, and awaiting it
			// before then never completes.
			return new Task<Result>(i => function((Input)((object[])i)[0]), new object[] { input }, options);
		}

		public static Task<Result> CreateTask<Result, Input, Input2>(this Func<Input, Input2, Result> function, Input input, Input2 input2, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			return new Task<Result>(i => function((Input)((object[])i)[0], (Input2)((object[])i)[1]), new object[] { input, input2 }, options);
		}

		public static Task<Result> CreateTask<Result, Input, Input2, Input3>(this Func<Input, Input2, Input3, Result> function, Input input, Input2 input2, Input3 input3, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			return new Task<Result>(i => function((Input)((object[])i)[0], (Input2)((object[])i)[1], (Input3)((object[])i)[2]), new object[] { input, input2, input3 }, options);
		}

		public static Task<Result> CreateTask<Result, Input, Input2, Input3, Input4>(this Func<Input, Input2, Input3, Input4, Result> function, Input input, Input2 input2, Input3 input3, Input4 input4, bool longRunning = false)
		{
			ValidationHelper.ValidateNonNullArgument(function, "function");
			TaskCreationOptions options = TaskCreationOptions.None;
			if (longRunning)
				options |= TaskCreationOptions.LongRunning;
			return new Task<Result>(i => function((Input)((object[])i)[0], (Input2)((object[])i)[1], (Input3)((object[])i)[2], (Input4)((object[])i)[3]), new object[] { input, input2, input3, input4 }, options);
		}

		/// <summary>
		/// Cancellation for awaiting a task.
		/// Casus: An awaited task was canceled. This is handled, but it is not possible to kill the internal task. This can cause errors or data corruption for example when creating the task is stopped before the operation is completed.
		/// Therefore, to escape a wait state of a program. But this method can not stop the task immediatly, it calls the method as state before. Only the awaiting is aborted.
		/// Hence: It can result in performance impacts, maybe even higher memory usage because multiple tasks are concurrently running. This should be avoided.
		/// It can have sence to work in a loop waiting with a specific timeout till one task has been executed. Each timeout a try to begin another task is executed.
		/// </summary>
		/// <typeparam name="T">Type of the result of the task.</typeparam>
		/// <param name="task">Task to wait for.</param>
		/// <param name="cancellationToken">Custom token.</param>
		/// <returns>Result or cancellation</returns>
		public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
		{
			// Only the token callback ever sets this source, so it serves purely as a second task
			// to race against the real one.
			var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
			// entering using - callback registers cancellation
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), cancellationTaskCompletionSource))
			{
				// Task.WhenAny completes with whichever task finishes first. When the token's
				// completion source wins, OperationCanceledException is thrown while the awaited
				// task keeps running, and its result or fault is not observed here.
				if (task != await Task.WhenAny(task, cancellationTaskCompletionSource.Task))
					throw new OperationCanceledException(cancellationToken);
			}

			// exiting using - just using normal using, so the registration
			// is disposed when we exit

			// await the completed task - this is guaranteed to succeed since
			// we know the task won
			return await task;
		}

		/// <summary>
		/// Cancellation for awaiting a task.
		/// Casus: An awaited task was canceled. This is handled, but it is not possible to kill the internal task. This can cause errors or data corruption for example when creating the task is stopped before the operation is completed.
		/// Therefore, to escape a wait state of a program. But this method can not stop the task immediatly, it calls the method as state before. Only the awaiting is aborted.
		/// Hence: It can result in performance impacts, maybe even higher memory usage because multiple tasks are concurrently running. This should be avoided.
		/// It can have sence to work in a loop waiting with a specific timeout till one task has been executed. Each timeout a try to begin another task is executed.
		/// </summary>
		/// <param name="task">Task to wait for.</param>
		/// <param name="cancellationToken">Custom token.</param>
		public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
		{
			var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
			// entering using - callback registers cancellation
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), cancellationTaskCompletionSource))
			{
				if (task != await Task.WhenAny(task, cancellationTaskCompletionSource.Task))
					throw new OperationCanceledException(cancellationToken);
			}
			await task;
		}

		/// <summary>
		/// Compares two values.
		/// </summary>
		public static bool CompareValues<T>(this T value, T baseValue, ComparisonOperators operation)
		{
			// Comparer<T>.Default needs T to be comparable, otherwise Compare throws
			// ArgumentException. Null sorts before any non-null value.
			var result = Comparer<T>.Default.Compare(value, baseValue);
			switch (operation)
			{
				case ComparisonOperators.Equal: return result == 0;
				case ComparisonOperators.NotEqual: return result != 0;
				case ComparisonOperators.LessThen: return result < 0;
				case ComparisonOperators.LessThenOrEqual: return result <= 0;
				case ComparisonOperators.GreaterThan: return result > 0;
				case ComparisonOperators.GreaterThanOrEqual: return result >= 0;
				default: throw new InvalidOperationException($"Unknown operation value: {operation}.");
			}
		}

		/// <summary>
		/// Disposes the given disposable and sets it to null.
		/// </summary>
		public static void DisposeAndClear<T>(ref T disposable) where T : class, IDisposable
		{
			if (disposable == null)
				return;
			// Clearing the reference makes a second call do nothing instead of disposing twice.
			disposable.Dispose();
			disposable = null;
		}

		/// <summary>
		/// Provides the quality to display for a context.
		/// </summary>
		public static IQuality GetDisplayQuality(this Contexts.IHaveContext<Guid> quality)
		{
			ValidationHelper.ValidateNonNullArgument(quality, "quality");
			// Without an AppInitialization instance, a map, or a matching entry, the result is
			// null.
			Dictionary<Contexts.IContext<Guid>, IQuality> contextToQuality = AppInitialization.Instance?.ContextToDisplayQuality;
			if (contextToQuality != null &&
				contextToQuality.TryGetValue(quality.Context, out IQuality q))
				return q;
			return null;
		}

		/// <summary>
		/// Provides the quality and the display quality of the given owner and type of context.
		/// </summary>
		/// <param name="metadata">Metadata to search in.</param>
		/// <param name="owner">Possible owner of the sought quality.</param>
		/// <param name="context">Context to find qualities of.</param>
		/// <param name="quality">Quality of the given context.</param>
		/// <param name="displayQuality">Quality to display (if given. It may be null, but then the other quality should be the one to display.</param>
		public static void GetQualityAndDisplayQuality(this MetadataCollection metadata, object owner, string context, out IQuality quality, out IQuality displayQuality)
		{
			ValidationHelper.ValidateNonNullArgument(metadata, "metadata");
			quality = Metadata.Quality.GetValue(metadata, owner, context);
			displayQuality = Metadata.DisplayQuality.GetValue(metadata, owner, context);
			// The context map is consulted only when the metadata holds no display quality of its
			// own.
			if (displayQuality == null && quality is Contexts.IHaveContext<Guid>)
				displayQuality = (quality as Contexts.IHaveContext<Guid>).GetDisplayQuality();
		}

		/// <summary>
		/// Indicates if deep clone should be done.
		/// </summary>
		public static bool DoDeepClone(this object cloningContext) =>
			!(cloningContext is CloningContext) || (cloningContext as CloningContext).DeepClone;

		/// <summary>
		/// The named setting, or defaultValue when the settings have no such property.
		/// </summary>
		public static object Value(this System.Configuration.SettingsBase settings, string propertyName, object defaultValue)
		{
			ValidationHelper.ValidateNonNullArgument(settings, nameof(settings));
			if (settings.Properties[propertyName] == null)
				return defaultValue;
			return settings[propertyName];
		}
	}
}
