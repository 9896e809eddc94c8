/*
 * Extension helpers for containments and double intervals. They search a containment tree by
 * property or by selector, wrap properties, sequences and values as containments, and do interval
 * arithmetic (power, product, scaling, shifting). They also weigh a value against a tolerance or a
 * value interval and format interval text with quality conversion. Every search helper walks the
 * sequence returned by ThisAndAllChildren. Power and the enumerable Multiply build new intervals,
 * while Multiply and Add on IValueIntervalWritable<Double> change the given interval in place,
 * writing one bound at a time in an order chosen by the sign of the factor or offset.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Containments
{
	public static class Helper
	{
		#region Containment

		/// <summary>
		/// Returns the inner containment only when this one implements
		/// IContainmentWithContainment&lt;T, V&gt; for exactly these type arguments. Any other
		/// containment yields null.
		/// </summary>
		public static IContainment<V> Unwrap<T, V>( this IContainment<T> containment )
		{
			return containment is IContainmentWithContainment<T, V> ? (containment as IContainmentWithContainment<T, V>).Containment : null;
		}

		/// <summary>
		/// Keeps the nodes of ThisAndAllChildren that implement IUseProperty and whose Property
		/// satisfies the predicate, so nodes without a property never match. The result is lazy,
		/// and the tree is walked again on each enumeration.
		/// </summary>
		public static IEnumerable<IContainment<T>> Where<T>( this IContainment<T> containment, Func<IProperty, Boolean> predicate )
		{
			return containment
				.ThisAndAllChildren()
				.OfType<IUseProperty>()
				.Where( c => predicate( c.Property ) )
				.Cast<IContainment<T>>();
		}

		/// <summary>
		/// The comparison is by reference, because == on the IProperty interface type cannot reach
		/// an overloaded operator.
		/// </summary>
		public static IContainment<T> FirstOrDefault<T>( this IContainment<T> containment, IProperty property )
		{
			return containment.Where( p => p == property ).FirstOrDefault();
		}

		/// <summary>
		/// Matches only properties wrapped as DynamicProperty.PropertyWithDescriptor whose inner
		/// Property is the given one.
		/// </summary>
		public static IContainment<T> FirstOrDefault<T>( this IContainment<T> containment, DynamicProperty property )
		{
			return containment.Where( p => p is DynamicProperty.PropertyWithDescriptor && ( p as DynamicProperty.PropertyWithDescriptor ).Property == property ).FirstOrDefault();
		}

		public static IContainment<T> ToContainment<T, V>( this IProperty property, IContainment<V> containment )
		{
			return new PropertyValueContainment<T, V>( property, containment );
		}

		public static EnumerableContainment<T> ToContainment<T>( this IEnumerable<T> items )
		{
			return new EnumerableContainment<T>( items );
		}

		public static EqualsContainment<T> ToContainment<T>( this T value )
		{
			return new EqualsContainment<T>( value );
		}

		/// <summary>
		/// Applies the selector to each node of ThisAndAllChildren and returns the first result
		/// that NonNull lets through, or null when there is none.
		/// </summary>
		public static IContainment<V> FirstOrDefault<T, V>( this IContainment<T> containment, Func<IContainment<T>, IContainment<V>> selector )
		{
			return containment.ThisAndAllChildren().Select( c => selector( c ) ).NonNull().FirstOrDefault();
		}

		public static T FirstOfType<T>( this IContainment<T> containment )
		{
			return containment.ThisAndAllChildren().OfType<T>().FirstOrDefault();
		}

		#endregion

		#region Interval

		/// <summary>
		/// A plain difference of the bounds: the inclusion flags are ignored, and an unbounded side
		/// gives infinity.
		/// </summary>
		public static Double Length( this IInterval<Double> interval )
		{
			return interval.ToValue - interval.FromValue;
		}

		/// <summary>
		/// Returns the image of the interval under an integer power, which for a negative odd power
		/// across zero is a union of two rays. Power 1 returns the given instance itself, not a new
		/// interval, and power 0 maps every value to 1.
		/// </summary>
		public static IContainment<Double> Power( this IInterval<Double> interval, Int32 power )
		{
			if ( power == 1 )
				return interval;

			if ( power == 0 )
				return new DoubleInterval( 1 );

			DoubleInterval interval2;

			if ( power > 0 )
			{
				// Transforming only the bounds is not enough for even powers. Squaring [-2; 3]
				// gives 4 and 9, but 0 lies inside, so the result is reset to [0; 9]: 0 included,
				// and the upper end included if either original end was.
				interval2 = DoubleInterval.Transform( interval, v => Math.Pow( v, power ) );

				if ( power % 2 == 0 && interval.Contains( 0 ) )
					interval2.Set( 0, true, Math.Max( interval2.FromValue, interval2.ToValue ), interval2.IncludingFrom || interval2.IncludingTo, true );
			}
			else
			{
				// For negative powers the transformed bounds are only right when the interval
				// stays on one side of zero. The branch below handles a From below zero together
				// with a To above it.
				interval2 = DoubleInterval.Transform( interval, v => Math.Pow( v, power ) );

				if ( interval.FromValue < 0 && interval.ToValue > 0 )
				{
					// For an even power, values near zero blow up, so the image runs from the
					// smaller transformed bound to +infinity. For example, [-2; 4] with power -2
					// gives bounds 0.25 and 0.0625, hence [0.0625; +infinity].
					if ( power % 2 == 0 )
						interval2.Set( Math.Min( interval2.FromValue, interval2.ToValue ), interval2.IncludingFrom || interval2.IncludingTo, Double.PositiveInfinity, true, true );
					else if ( interval.IsFull() )
						interval2 = DoubleInterval.Full;
					else
					{
						// For an odd power on a finite split interval, the negative part maps to
						// (-infinity; From^power] and the positive part to [To^power; +infinity).
						// For example, [-2; 4] with power -1 gives (-infinity; -0.5] or [0.25;
						// +infinity), each inner end included as the matching original end was.
						var interval3 = new DoubleInterval( Double.NegativeInfinity, true, Math.Pow( interval.FromValue, power ), interval.IncludingFrom, false );
						var interval4 = new DoubleInterval( Math.Pow( interval.ToValue, power ), interval.IncludingTo, Double.PositiveInfinity, true, false );

						// The two rays come back as an Or group, which is why the return type is
						// IContainment<Double> and not an interval.
						return new ContainmentGroup<Double>( LogicalMultaryOperators.Or, interval3, interval4 );
					}
				}
			}

			return interval2;
		}

		/// <summary>
		/// Every from and to value is multiplied with every from and to value, including itself.
		/// NaN products such as 0 times infinity are dropped, and the smallest and largest
		/// remaining products become the bounds. A side is included only if all intervals include
		/// it. An empty sequence makes Min throw InvalidOperationException, and the input is
		/// enumerated several times.
		/// </summary>
		public static DoubleInterval Multiply( this IEnumerable<IInterval<Double>> intervals )
		{
			var fromValues = intervals.Select( i => i.FromValue );
			var toValues = intervals.Select( i => i.ToValue );

			var all = fromValues.Concat( toValues );

			var min = all.SelectMany( v1 => all.Select( v2 => v1 * v2 ) ).Where( v => !Double.IsNaN( v ) ).Min();
			var max = all.SelectMany( v1 => all.Select( v2 => v1 * v2 ) ).Where( v => !Double.IsNaN( v ) ).Max();

			var includingFrom = intervals.All( i => i.IncludingFrom );
			var includingTo = intervals.All( i => i.IncludingTo );

			return new DoubleInterval( min, includingFrom, max, includingTo );
		}

		/// <summary>
		/// An interval yields itself, a group yields its children's intervals recursively, and a
		/// group without children yields nothing. Any other containment throws ArgumentException
		/// unless skipNonIntervals is set, in which case it contributes nothing.
		/// </summary>
		public static IEnumerable<IInterval<T>> Intervals<T>( this IContainment<T> containment, Boolean skipNonIntervals = false )
		{
			IEnumerable<IInterval<T>> intervals = null;

			if ( containment is IInterval<T> )
				intervals = ( containment as IInterval<T> ).ToEnumerable();
			else if ( containment is IContainmentGroup<T> )
			{
				var group = containment as IContainmentGroup<T>;

				if ( group.HasChildren() )
					intervals = group.Children.SelectMany( c => c.Intervals( skipNonIntervals ) );
				else
					intervals = Enumerable.Empty<IInterval<T>>();
			}

			if ( intervals == null )
			{
				if ( !skipNonIntervals )
					throw new ArgumentException( "Intervals could not be extracted.", nameof( containment ) );

				intervals = Enumerable.Empty<IInterval<T>>();
			}

			return intervals;
		}

		/// <summary>
		/// Only the bound values count, so (-infinity; +infinity) with excluded ends is still full.
		/// </summary>
		public static Boolean IsFull( this IInterval<Double> interval )
		{
			return Double.IsNegativeInfinity( interval.FromValue ) && Double.IsPositiveInfinity( interval.ToValue );
		}

		#endregion

		#region Modifying

		/// <summary>
		/// Returns the same instance when it already is a DoubleInterval, so changes to the result
		/// then also change the argument.
		/// </summary>
		public static DoubleInterval ToDoubleInterval( this IInterval<Double> interval )
		{
			return interval is DoubleInterval ? (DoubleInterval) interval : new DoubleInterval( interval );
		}

		/// <summary>
		/// The tolerances act as distances below and above the value. Value 10 with LowerTolerance
		/// 1 and UpperTolerance 2 gives the closed interval [9; 12].
		/// </summary>
		public static DoubleInterval ToInterval( this ITolerance<Double> tolerance, Double value )
		{
			return new DoubleInterval( value - tolerance.LowerTolerance, true, value + tolerance.UpperTolerance, true );
		}

		/// <summary>
		/// Weighs a deviation: 1 at zero, falling linearly toward the tolerance edge on that side,
		/// and 0 beyond it. UpperTolerance 4 with value 1 gives (4 - 1) / 4 = 0.75, and
		/// LowerTolerance 2 with value -0.5 gives (2 - 0.5) / 2 = 0.75.
		/// </summary>
		public static Double WeightOf( this ITolerance<Double> tolerance, Double value )
		{
			if ( value > 0.0 )
			{
				var diff = tolerance.UpperTolerance - value;

				if ( diff < 0.0 )
					return 0.0;

				// A value exactly on the edge returns Double.Epsilon instead of 0, so it still
				// ranks above a value outside the tolerance.
				return diff == 0.0 ? Double.Epsilon : diff / tolerance.UpperTolerance;
			}

			if ( value < 0.0 )
			{
				var diff = tolerance.LowerTolerance + value;

				if ( diff < 0.0 )
					return 0.0;

				return diff == 0.0 ? Double.Epsilon : diff / tolerance.LowerTolerance;
			}

			return 1.0;
		}

		/// <summary>
		/// The write order keeps the bounds valid at each step, since the setters reject From &gt;
		/// To. When scaling up, To moves out first and From last; with a negative factor the bounds
		/// swap, so that case first widens both to cover the old and new range.
		/// </summary>
		public static void Multiply( this IValueIntervalWritable<Double> interval, Double value )
		{
			if ( value > 0 )
			{
				interval.ToValue = interval.ToValue * value;
				interval.Value = interval.Value * value;
				interval.FromValue = interval.FromValue * value;
			}
			else
			{
				// A negative or zero factor takes this path. For example, [1; 3] times -2 first
				// widens to [-6; 3], scales Value inside that range, then narrows to the final
				// [-6; -2].
				var from = interval.FromValue;
				var to = interval.ToValue;
				interval.FromValue = Math.Min( from, to * value );
				interval.ToValue = Math.Max( to, from * value );
				interval.Value = interval.Value * value;
				interval.FromValue = to * value;
				interval.ToValue = from * value;
			}
		}

		/// <summary>
		/// Moves first the bound on the side of the shift: a positive offset raises To before Value
		/// and From, and a negative one lowers From first. This keeps From &lt;= Value &lt;= To
		/// after each single write.
		/// </summary>
		public static void Add( this IValueIntervalWritable<Double> interval, Double value )
		{
			if ( value > 0 )
			{
				interval.ToValue = interval.ToValue + value;
				interval.Value = interval.Value + value;
				interval.FromValue = interval.FromValue + value;
			}
			else
			{
				interval.FromValue = interval.FromValue + value;
				interval.Value = interval.Value + value;
				interval.ToValue = interval.ToValue + value;
			}
		}

		#endregion

		#region ValueInterval

		/// <summary>
		/// Weighs a value against the nominal Value: 1 at Value, falling linearly to 0 at the bound
		/// on that side, and 0 outside. For [0; 10] with Value 4, 7 gives (10 - 7) / (10 - 4) = 0.5
		/// and 1 gives (1 - 0) / (4 - 0) = 0.25.
		/// </summary>
		public static Double WeightOf( this IValueInterval<Double> valueInterval, Double value )
		{
			if ( value > valueInterval.Value )
			{
				var diff = valueInterval.ToValue - value;

				if ( diff < 0.0 )
					return 0.0;

				// The divisor cannot be zero here, because when ToValue equals Value any larger
				// value has already returned 0 above.
				return diff / ( valueInterval.ToValue - valueInterval.Value );
			}
			else if ( value < valueInterval.Value )
			{
				var diff = value - valueInterval.FromValue;

				if ( diff < 0.0 )
					return 0.0;

				return diff / ( valueInterval.Value - valueInterval.FromValue );
			}

			return 1.0;
		}

		#endregion

		#region String

		/// <summary>
		/// A static method, not an extension. An included end is printed as '&lt;' or '&gt;' and an
		/// excluded end as '(' or ')', so 1 included and 5 excluded prints "&lt;1; 5)". Bounds are
		/// converted only when both qualities are given and are different instances. No infinity
		/// text or unit shortcut is added.
		/// </summary>
		public static String ToString<T>( IInterval<T> interval, IQuality quality, IQuality displayQuality, IFormatProvider formatProvider )
		{
			const String f = "{0}{1}; {2}{3}";

			var fromValue = interval.FromValue;
			var toValue = interval.ToValue;

			if ( quality != null && displayQuality != null && quality != displayQuality )
			{
				fromValue = Qualities.Helper.Convert( fromValue, quality, displayQuality );
				toValue = Qualities.Helper.Convert( toValue, quality, displayQuality );
			}

			return String.Format( formatProvider, f, interval.IncludingFrom ? '<' : '(', fromValue, toValue, interval.IncludingTo ? '>' : ')' );
		}

		#endregion
	
		/// <summary>
		/// Interval text with the bounds converted from quality to displayQuality, followed by its shortcut.
		/// </summary>
		public static string ToString<T>(this Interval<T> interval, Qualities.IQuality quality, Qualities.IQuality displayQuality, IFormatProvider formatProvider)
		{
			// Without both qualities nothing is converted. The source quality's shortcut is
			// appended when that quality alone is known.
			if (quality == null || displayQuality == null)
				return interval.ToString(null, formatProvider) + (quality == null ? "" : " " + quality.Shortcut);
			// The converted copy is built without swapping, and this constructor checks no order,
			// so the bounds keep whatever order the conversion produces. Conversion also runs when
			// both qualities are the same.
			var converted = new Interval<T>(Qualities.Helper.Convert(interval.FromValue, quality, displayQuality), interval.IncludingFrom,
				Qualities.Helper.Convert(interval.ToValue, quality, displayQuality), interval.IncludingTo, false);
			return converted.ToString(null, formatProvider) + " " + displayQuality.Shortcut;
		}
	}
}
