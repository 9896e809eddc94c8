/*
 * A generic interval between two comparable bounds, each included or excluded, that raises
 * property-change events and can be serialized. The public setters require From <= To and allow
 * equal bounds only while both ends are included. Set writes From and the flags raw and lets the
 * validating ToValue setter check the result, restoring them if it throws. The constructors use
 * SetWithoutNotify, which raises no events and checks no order. IsSwapped records whether the
 * bounds arrived in descending order, and the nested Activator rebuilds an instance from what
 * Serialize writes.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Containments
{
	public class Interval<T> : NotifyPropertyChange, IIntervalWritable<T>, ISerializable
	{
		#region Ctor

		/// <summary>
		/// A single value becomes the closed interval [value; value].
		/// </summary>
		public Interval( T value )
			: this( value, true, value, true )
		{
		}

		/// <summary>
		/// With swapIfRequired, descending bounds are put in order and their flags are swapped with
		/// them. Without it, they are stored as given.
		/// </summary>
		public Interval( T from, Boolean includedFrom, T to, Boolean includedTo, Boolean swapIfRequired = false )
		{
			this.SetWithoutNotify( from, includedFrom, to, includedTo, swapIfRequired );
		}

		/// <summary>
		/// IsSwapped is taken from the source instead of being recomputed from the bound order.
		/// </summary>
		public Interval( IInterval<T> interval )
		{
			if ( interval == null )
				throw new ArgumentNullException( nameof( interval ) );

			this.SetWithoutNotify( interval.FromValue, interval.IncludingFrom, interval.ToValue, interval.IncludingTo, false );
			_isSwapped = interval.IsSwapped;
		}

		/// <summary>
		/// Builds a ray, with including applying only to the value end. With lessThen it runs from
		/// the value GetBound( true, true ) returns (included) up to value. Otherwise it runs from
		/// value up to GetBound( false, true ) (included). ToString prints these limit values as
		/// the NegativeInfinity and Infinity resources.
		/// </summary>
		public Interval( T value, Boolean including, Boolean lessThen )
			: this( lessThen ? TypeHelper<T>.GetBound( true, true ) : value, lessThen ? true : including, lessThen ? value : TypeHelper<T>.GetBound( false, true ), lessThen ? including : true, false )
		{
		}

		/// <summary>
		/// Leaves both bounds at default(T) with both ends included, as the field initializers set.
		/// </summary>
		protected Interval()
		{
		}

		#endregion

		#region Public props

		/// <summary>
		/// Returns a new instance on every access, so changing the result does not affect later
		/// calls.
		/// </summary>
		public static Interval<T> Full => new Interval<T>( TypeHelper<T>.GetBound( true, true ), true, TypeHelper<T>.GetBound( false, true ), true, false );

		public T FromValue
		{
			get { return _fromValue; }
			set { this.SetValue( value, true ); }
		}

		public T ToValue
		{
			get { return _toValue; }
			set { this.SetValue( value, false ); }
		}

		public Boolean IncludingFrom
		{
			get { return _includingFrom; }
			set { this.SetIncluding( value, true ); }
		}

		public Boolean IncludingTo
		{
			get { return _includingTo; }
			set { this.SetIncluding( value, false ); }
		}

		public Boolean IsSwapped
		{
			get { return _isSwapped; }
			set
			{
				if ( _isSwapped == value )
					return;

				_isSwapped = value;

				// Passing !value as the old value is exact, because the setter has already
				// returned when nothing changes.
				OnPropertyChanged( nameof( IsSwapped ), value, !value );
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns null when the intervals do not overlap. Touching ends overlap only if both
		/// include the shared value.
		/// </summary>
		public static IInterval<T> Intersect( IInterval<T> i1, IInterval<T> i2 )
		{
			T fromValue;
			Boolean includingFrom;
			T toValue;
			Boolean includingTo;

			if ( Intersect( i1, i2, out fromValue, out includingFrom, out toValue, out includingTo ) )
				return new Interval<T>( fromValue, includingFrom, toValue, includingTo );

			return null;
		}

		/// <summary>
		/// Maps both bounds and swaps them when the mapping reverses their order. For example, [1;
		/// 3) with v =&gt; -v gives (-3; -1] with IsSwapped true.
		/// </summary>
		public static IInterval<T> Transform( IInterval<T> interval, Func<T, T> transform )
		{
			var newFromValue = transform( interval.FromValue );
			var newToValue = transform( interval.ToValue );

			return new Interval<T>( newFromValue, interval.IncludingFrom, newToValue, interval.IncludingTo, true );
		}

		/// <summary>
		/// Applies the same mapping in place through Set, so listeners get change events and a
		/// failing Set leaves the bounds and flags as they were.
		/// </summary>
		public static void Transform( IIntervalWritable<T> interval, Func<T, T> transform )
		{
			var newFromValue = transform( interval.FromValue );
			var newToValue = transform( interval.ToValue );

			interval.Set( newFromValue, interval.IncludingFrom, newToValue, interval.IncludingTo, true );
		}

		/// <summary>
		/// Sets both bounds and flags in one step. Only the final ToValue assignment validates, so
		/// moving [0; 1] to [5; 6] succeeds although From = 5 alone would fail against the old To.
		/// If validation throws (descending bounds without swapIfRequired, or equal bounds with an
		/// excluded end), From and the flags are restored with events and the exception is
		/// rethrown. To needs no restore, because its setter throws before writing.
		/// </summary>
		public void Set( T value1, Boolean including1, T value2, Boolean including2, Boolean swapIfRequired )
		{
			var swap = Comparer<T>.Default.Compare( value1, value2 ) > 0;

			// Only swap if required
			if ( swapIfRequired && swap )
			{
				// Swap value
				var temp = value1; value1 = value2; value2 = temp;

				// Swap including
				var temp2 = including1; including1 = including2; including2 = temp2;
			}

			var oldFromValue = _fromValue;
			var oldIncludingFrom = _includingFrom;
			var oldIncludingTo = _includingTo;

			try
			{
				// Set new values
				this.SetFromValue( value1 );
				this.SetIncludingFrom( including1 );
				this.SetIncludingTo( including2 );

				this.ToValue = value2;
				// This line is reached only with ascending bounds, so IsSwapped ends up true
				// exactly when the values were swapped above.
				this.IsSwapped = swap;
			}
			catch
			{
				// Restore old values on exception
				this.SetFromValue( oldFromValue );
				this.SetIncludingFrom( oldIncludingFrom );
				this.SetIncludingTo( oldIncludingTo );

				throw;
			}
		}

		/// <summary>
		/// Goes through Set without swapping, so a source with descending bounds is rejected. The
		/// source's IsSwapped is copied afterwards.
		/// </summary>
		public void SetFrom( IInterval<T> interval )
		{
			if ( interval == null )
				throw new ArgumentNullException( nameof( interval ) );

			this.Set( interval.FromValue, interval.IncludingFrom, interval.ToValue, interval.IncludingTo, false );
			this.IsSwapped = interval.IsSwapped;
		}

		/// <summary>
		/// This implementation returns only true or false: true after copying from an
		/// IInterval&lt;T&gt;, and false for any other object, including null.
		/// </summary>
		public virtual Nullable<Boolean> SetFrom( object value )
		{
			if ( value is IInterval<T> )
			{
				this.SetFrom( value as IInterval<T> );
				return true;
			}

			return false;
		}

		public Boolean Contains( T value )
		{
			return Contains( value, this.FromValue, this.IncludingFrom, this.ToValue, this.IncludingTo );
		}

		/// <summary>
		/// True when the other interval lies inside this one. At an equal bound, this end must be
		/// included or match the other's flag, so [0; 5) contains (0; 5) but not [0; 5].
		/// </summary>
		public Boolean Contains( IInterval<T> interval )
		{
			if ( interval == null )
				throw new ArgumentNullException( nameof( interval ) );

			var c1 = Comparer<T>.Default.Compare( this.FromValue, interval.FromValue );
			var c2 = Comparer<T>.Default.Compare( this.ToValue, interval.ToValue );

			return ( c1 < 0 || ( c1 == 0 && ( this.IncludingFrom == interval.IncludingFrom || this.IncludingFrom ) ) ) && ( c2 > 0 || ( c2 == 0 && ( this.IncludingTo == interval.IncludingTo || this.IncludingTo ) ) );
		}

		/// <summary>
		/// Grows this interval to the smallest one covering both, so without mustIntersect a gap is
		/// absorbed: [0; 1] with [5; 6] becomes [0; 6]. At an equal bound the end becomes included
		/// if either interval includes it. Each bound moves before its flag and only ever widens,
		/// so every validating setter accepts it.
		/// </summary>
		public void Include( IInterval<T> interval, Boolean mustIntersect )
		{
			if ( interval == null )
				throw new ArgumentNullException( nameof( interval ) );

			if ( mustIntersect && Intersect( this, interval ) == null )
				throw new ArgumentOutOfRangeException( nameof( interval ), interval, "Must intersect with me." );

			var c1 = Comparer<T>.Default.Compare( interval.FromValue, this.FromValue );
			if ( c1 < 0 )
			{
				this.FromValue = interval.FromValue;
				this.IncludingFrom = interval.IncludingFrom;
			}
			else if ( c1 == 0 && interval.IncludingFrom )
				this.IncludingFrom = true;

			var c2 = Comparer<T>.Default.Compare( interval.ToValue, this.ToValue );
			if ( c2 > 0 )
			{
				this.ToValue = interval.ToValue;
				this.IncludingTo = interval.IncludingTo;
			}
			else if ( c2 == 0 && interval.IncludingTo )
				this.IncludingTo = true;
		}

		/// <summary>
		/// Uses only the two bound values, so intervals that differ only in flags or IsSwapped
		/// share a hash, and the hash changes whenever a bound changes.
		/// </summary>
		public override Int32 GetHashCode()
		{
			var value1 = this.FromValue;
			var value2 = this.ToValue;

			return value1 == null || value2 == null ? 0 : value1.GetHashCode() * value2.GetHashCode();
		}

		/// <summary>
		/// Bounds that implement ICloneable are replaced with the result of CloneOrDefault, written
		/// through the validating setters, From first.
		/// </summary>
		public Interval<T> Clone()
		{
			var clone = base.Clone() as Interval<T>;

			clone.FromValue = this.FromValue is ICloneable ? this.FromValue.CloneOrDefault() : this.FromValue;
			clone.ToValue = this.ToValue is ICloneable ? this.ToValue.CloneOrDefault() : this.ToValue;

			return clone;
		}

		/// <summary>
		/// Equality includes IsSwapped, so [1; 3] given as 1, 3 and [1; 3] given as 3, 1 with
		/// swapping are not equal.
		/// </summary>
		public virtual Boolean Equals( IInterval<T> other )
		{
			return other != null &&
				EqualityComparer<T>.Default.Equals( this.FromValue, other.FromValue ) &&
				this.IncludingFrom == other.IncludingFrom &&
				EqualityComparer<T>.Default.Equals( this.ToValue, other.ToValue ) &&
				this.IncludingTo == other.IncludingTo &&
				this.IsSwapped == other.IsSwapped;
		}

		public override Boolean Equals( Object obj )
		{
			// Requires an Interval<T>, so other IInterval<T> implementations never compare equal
			// through this overload.
			return obj is Interval<T> && this.Equals( obj as IInterval<T> );
		}

		/// <summary>
		/// A null or empty format falls back to a four-slot layout: slots 0 and 3 get the bracket
		/// characters and slots 1 and 2 the bounds. Bounds equal to the GetBound limits print as
		/// the NegativeInfinity and Infinity resource strings.
		/// </summary>
		public virtual String ToString( String format, IFormatProvider formatProvider )
		{
			if ( String.IsNullOrEmpty( format ) )
				format = "{0}{1}; {2}{3}";

			var fromValue = this.FromValue.Equals( TypeHelper<T>.GetBound( true, true ) ) ? ResourceValue<String>.GetValue( "NegativeInfinity" ) : (object) this.FromValue;

			var toValue = this.ToValue.Equals( TypeHelper<T>.GetBound( false, true ) ) ? ResourceValue<String>.GetValue( "Infinity" ) : (object) this.ToValue;

			return String.Format( formatProvider, format, this.IncludingFrom ? '<' : '(', fromValue, toValue, this.IncludingTo ? '>' : ')' );
		}

		public override String ToString()
		{
			return this.ToString( null, null );
		}

		#endregion

		#region ISerializable

		public virtual void Serialize( ISerializationData data )
		{
			// Writes the fields directly, under the names the Activator reads back. The
			// serialization type for the bounds comes from default(T).
			var it = XML.Helper.GetSerializationType<T>( default( T ) );

			data.Add( _fromValue, "FromValue", it );
			data.Add( _toValue, "ToValue", it );
			data.AddValueType( _includingFrom, "IncludingFrom" );
			data.AddValueType( _includingTo, "IncludingTo" );
			data.AddValueType( _isSwapped, "IsSwapped" );
		}

		#endregion

		#region Helpers

		/// <summary>
		/// A value fails if it lies below From, or equals From while From is excluded, and likewise
		/// for To. With (0; 5], 0 is outside and 5 is inside.
		/// </summary>
		public static Boolean Contains( T value, T fromValue, Boolean includingFrom, T toValue, Boolean includingTo )
		{
			var compare = Comparer<T>.Default.Compare( value, fromValue );

			if ( compare < 0 || ( !includingFrom && compare == 0 ) )
				return false;

			compare = Comparer<T>.Default.Compare( value, toValue );

			if ( compare > 0 || ( !includingTo && compare == 0 ) )
				return false;

			return true;
		}

		/// <summary>
		/// Takes the larger From and the smaller To; on a tie that end is included only if both
		/// inputs include it. [0; 5) and [5; 8] yield From 5 included and To 5 excluded, which is
		/// empty, so the result is false. The out values are set even then.
		/// </summary>
		protected static Boolean Intersect( IInterval<T> i1, IInterval<T> i2, out T fromValue, out Boolean includingFrom, out T toValue, out Boolean includingTo )
		{
			if ( i1 == null )
				throw new ArgumentNullException( nameof( i1 ) );

			if ( i2 == null )
				throw new ArgumentNullException( nameof( i2 ) );

			// FromValue and IncludingFrom
			var compare = Comparer<T>.Default.Compare( i1.FromValue, i2.FromValue );

			if ( compare > 0 )
			{
				fromValue = i1.FromValue;
				includingFrom = i1.IncludingFrom;
			}
			else if ( compare < 0 )
			{
				fromValue = i2.FromValue;
				includingFrom = i2.IncludingFrom;
			}
			else
			{
				fromValue = i1.FromValue;
				includingFrom = i1.IncludingFrom && i2.IncludingFrom;
			}

			// ToValue and IncludingTo
			compare = Comparer<T>.Default.Compare( i1.ToValue, i2.ToValue );

			if ( compare > 0 )
			{
				toValue = i2.ToValue;
				includingTo = i2.IncludingTo;
			}
			else if ( compare < 0 )
			{
				toValue = i1.ToValue;
				includingTo = i1.IncludingTo;
			}
			else
			{
				toValue = i1.ToValue;
				includingTo = i1.IncludingTo && i2.IncludingTo;
			}

			// Test if really intersect
			compare = Comparer<T>.Default.Compare( fromValue, toValue );

			return compare < 0 || ( compare == 0 && includingFrom && includingTo );
		}

		/// <summary>
		/// From may not exceed To and To may not fall below From, and equal bounds are allowed only
		/// while both ends are included. On [0; 5), setting From to 5 throws.
		/// </summary>
		protected virtual void SetValue( T value, Boolean from )
		{
			if ( from )
			{
				var compare = Comparer<T>.Default.Compare( value, this.ToValue );

				if ( compare > 0 )
					throw new ArgumentOutOfRangeException( nameof( FromValue ), value, "Must be <= ToValue." );
				else if ( compare == 0 && ( !this.IncludingFrom || !this.IncludingTo ) )
					throw new ArgumentOutOfRangeException( nameof( FromValue ), value, "Must be < ToValue." );

				this.SetFromValue( value );
			}
			else
			{
				var compare = Comparer<T>.Default.Compare( value, this.FromValue );

				if ( compare < 0 )
					throw new ArgumentOutOfRangeException( nameof( ToValue ), value, "Must be >= FromValue." );
				else if ( compare == 0 && ( !this.IncludingFrom || !this.IncludingTo ) )
					throw new ArgumentOutOfRangeException( nameof( ToValue ), value, "Must be > FromValue." );

				this.SetToValue( value );
			}
		}

		protected virtual void SetIncluding( Boolean value, Boolean from )
		{
			// Excluding an end of a single-point interval would leave it empty, so that throws.
			// Including an end is always allowed.
			if ( Comparer<T>.Default.Compare( this.FromValue, this.ToValue ) == 0 && value == false )
				throw new ArgumentException( "FromValue must be < ToValue." );

			if ( from )
				this.SetIncludingFrom( value );
			else
				this.SetIncludingTo( value );
		}

		private void SetFromValue( T value, Boolean notify = true )
		{
			// An unchanged value raises no event. notify is false only on the constructor path.
			if ( EqualityComparer<T>.Default.Equals( _fromValue, value ) )
				return;

			var oldValue = _fromValue;
			_fromValue = value;

			if ( notify )
				OnPropertyChanged( nameof( FromValue ), _fromValue, oldValue );
		}

		private void SetToValue( T value )
		{
			// Has no notify switch, so SetWithoutNotify writes _toValue directly instead of
			// calling it.
			if ( EqualityComparer<T>.Default.Equals( _toValue, value ) )
				return;

			var oldValue = _toValue;
			_toValue = value;

			OnPropertyChanged( nameof( ToValue ), _toValue, oldValue );
		}

		private void SetIncludingFrom( Boolean value, Boolean notify = true )
		{
			if ( _includingFrom == value )
				return;

			_includingFrom = value;

			if ( notify )
				OnPropertyChanged( nameof( IncludingFrom ), _includingFrom, !_includingFrom );
		}

		private void SetIncludingTo( Boolean value, Boolean notify = true )
		{
			if ( _includingTo == value )
				return;

			_includingTo = value;

			if ( notify )
				OnPropertyChanged( nameof( IncludingTo ), _includingTo, !_includingTo );
		}

		/// <summary>
		/// The constructor counterpart of Set, without events and without any order check. With
		/// swapIfRequired false, descending bounds are stored as given, and IsSwapped is still set
		/// to true.
		/// </summary>
		private void SetWithoutNotify( T value1, Boolean including1, T value2, Boolean including2, Boolean swapIfRequired )
		{
			var swap = Comparer<T>.Default.Compare( value1, value2 ) > 0;

			// Only swap if required
			if ( swapIfRequired && swap )
			{
				// Swap value
				var temp = value1; value1 = value2; value2 = temp;

				// Swap including
				var temp2 = including1; including1 = including2; including2 = temp2;
			}

			var oldFromValue = _fromValue;
			var oldIncludingFrom = _includingFrom;
			var oldIncludingTo = _includingTo;

			try
			{
				// Set new values
				this.SetFromValue( value1, false );
				this.SetIncludingFrom( including1, false );
				this.SetIncludingTo( including2, false );

				_toValue = value2;
				_isSwapped = swap;
			}
			catch
			{
				// Restore old values on exception
				this.SetFromValue( oldFromValue, false );
				this.SetIncludingFrom( oldIncludingFrom, false );
				this.SetIncludingTo( oldIncludingTo, false );

				throw;
			}
		}

		#endregion

		#region Fields

		private T _fromValue;
		private T _toValue;
		/// <summary>
		/// The flags start included, so an instance from the protected constructor is the closed
		/// interval of default(T), which the equal-bounds checks accept.
		/// </summary>
		private Boolean _includingFrom = true;
		private Boolean _includingTo = true;

		/// <summary>
		/// True when the bounds were supplied in descending order. It is kept separately because
		/// after swapping the stored bounds are ascending.
		/// </summary>
		private Boolean _isSwapped;

		#endregion

		#region Activator

		/// <summary>
		/// Activator (for serialization)
		/// </summary>
		public class Activator : IObjectActivator
		{
			/// <summary>
			/// Only CreateObject builds instances; FillProperties throws NotSupportedException, in
			/// line with this flag.
			/// </summary>
			public Boolean CanFillProperties => false;

			public Object CreateObject( IDeserializationData data )
			{
				// The bounds are restored as stored and the stored IsSwapped is applied afterwards.
				var interval = new Interval<T>( (T) data.GetPropertyValue( "FromValue" ), (Boolean) data.GetPropertyValue( "IncludingFrom" ), (T) data.GetPropertyValue( "ToValue" ), (Boolean) data.GetPropertyValue( "IncludingTo" ), false );
				// Needed because the constructor derives IsSwapped from the order of the stored
				// bounds, which is false for ordered bounds.
				interval._isSwapped = (Boolean) data.GetPropertyValue( "IsSwapped" );
				return interval;
			}

			public void FillProperties( IDeserializationData data, object item )
			{
				throw new NotSupportedException();
			}
		}

		#endregion
	}
}
