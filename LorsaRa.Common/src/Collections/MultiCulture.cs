/*
 * Stores values of type T per culture, keyed by LCID, and resolves lookups through a fallback
 * chain. MultiCultureBase supplies the indexers and the Current, CurrentUI and Invariant
 * shortcuts, and each of them routes to the abstract GetValue. MultiCulture implements GetValue
 * over a dictionary, trying the requested culture, then its parent, then a configurable fallback
 * culture. Instead of editing an instance, CloneWithChange builds a new one from a copy of the
 * dictionary. Serialize writes the dictionary under "Values", which the nested Activator reads
 * back through the protected constructor.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace LorsaRa.Common.Collections {
    public class MultiCulture<T> : MultiCultureBase<T>, IEquatable<IMultiCulture<T>> {

		#region Members

		/// <summary>
		/// Keyed by CultureInfo.LCID, not by CultureInfo, so two cultures with the same LCID share
		/// one entry.
		/// </summary>
		protected Dictionary<int, T> _values;

		#endregion
		#region Construction

		public MultiCulture() {
			_values = new Dictionary<int, T>();
		}

		public MultiCulture( params object[] values ) {
			// Arguments alternate culture and value, so (en, "a", de, "b") gives count 2. An odd
			// length or a key that is not a CultureInfo throws ArgumentException, and a value that
			// cannot be cast to T throws InvalidCastException.
			if ( values.Length % 2 > 0 ) {
				throw new ArgumentException( "Even number of values making pairs is required.", "values" );
			}

			int count = values.Length / 2;
			_values = new Dictionary<int, T>( count );
			object key;
			T value;
			int offset;
			for ( int i = 0 ; i < count ; i++ ) {
				offset = i * 2;
				key = values[offset];
				value = (T)values[offset + 1];
				if ( key is CultureInfo ) {
					// SetValue drops values that IsDefaultPredicate accepts, so such pairs leave
					// no entry.
					SetValue( _values, key as CultureInfo, value );
				} else {
					throw new ArgumentException( "Value key must be CultureInfo.", string.Format( "values[{0}]", offset ) );
				}
			}
		}

		public MultiCulture( CultureInfo culture, T value ) {
			_values = new Dictionary<int,T>( 1 );
			// Stored directly without SetValue, so even a default value creates an entry here and
			// in the invariant constructor.
			_values[culture.LCID] = value;
		}

		public MultiCulture( T invariantValue ) {
			_values = new Dictionary<int,T>( 1 );
			var c = CultureInfo.InvariantCulture.LCID;
			_values[c] = invariantValue;
		}

		public MultiCulture( ResourceManager resourceManager, string name, CultureInfo[] cultures ) {
			ValidationHelper.ValidateNonNullArgument( resourceManager, "resourceManager" );
			ValidationHelper.ValidateNonNullOrEmptyArgument( name, "name" );
			ValidationHelper.ValidateNonNullOrEmptyArgument( cultures, "cultures" );

			_values = new Dictionary<int,T>( cultures.Length );
			foreach ( var culture in cultures ) {
				// Reads the resource once per culture. A culture whose resource IsDefaultPredicate
				// treats as default gets no entry.
				SetValue( _values, culture, (T)resourceManager.GetObject( name, culture ) );
			}
		}

		/// <summary>
		/// Takes the caller's dictionary as is without copying it. CloneWithChange and the
		/// Activator rely on this and hand over a dictionary they no longer use.
		/// </summary>
		protected MultiCulture( Dictionary<int, T> values ) {
			if ( values == null ) {
				_values = new Dictionary<int,T>();
			} else {
				_values = values;
			}
		}

		#endregion

		#region Public Properties

		public override bool IsEmpty {
			get {
				return _values.Count == 0;
			}
		}

		public override CultureInfo[] Cultures {
			get {
				// Rebuilds CultureInfo objects from the stored LCIDs, in the dictionary's
				// enumeration order.
				return _values.Keys.Select( lcid => CultureInfo.GetCultureInfo( lcid ) ).ToArray();
			}
		}

		public T[] Values {
			get {
				return _values.Values.ToArray();
			}
		}

		#endregion

		#region Methods

		public override void Serialize( ISerializationData data ) {
			data.AddDictionary( _values, "Values", false, SerializationType.ValueType, SerializationType.ReferenceType );
		}

		public InvariantValue<T> ToInvariantIfInvariant() {
			T value;
			// Returns an InvariantValue only when the sole entry is the invariant culture's. Any
			// other culture, or more than one entry, gives null.
			if ( _values.Count == 1 && _values.TryGetValue( CultureInfo.InvariantCulture.LCID, out value ) ) {
				return new InvariantValue<T>( value );
			} else {
				return null;
			}
		}

		/// <summary>
		/// Returns the hash code for this MultiCulture instance.
		/// </summary>
		public override int GetHashCode() {
			int iRet = 0;
			// A plain sum does not depend on enumeration order. Instances that Equals treats as
			// equal hold the same values, so they get the same hash.
			foreach ( var item in _values ) {
				if ( item.Value != null ) {
					iRet += item.Value.GetHashCode();
				}
			}
			return iRet;
		}

		public bool Equals( IMultiCulture<T> other ) {
			// Only MultiCulture<T> instances can compare equal; other IMultiCulture
			// implementations and null give false.
			var o = other as MultiCulture<T>;

			if ( o == null ) return false;

			// With equal counts, finding every key of this instance in the other proves both key
			// sets are the same.
			if ( o._values.Count != _values.Count ) {
				return false;
			}

			foreach ( var val in _values ) {
				T ot;
				if ( !o._values.TryGetValue( val.Key, out ot ) ) {
					return false;
				}

				// True when exactly one side is null, so a null paired with a non-null fails
				// before Equals would be called on null.
				if ( val.Value == null ^ ot == null ) {
					return false;
				}

				if ( ot != null ) {
					if ( !val.Value.Equals( ot ) ) {
						return false;
					}
				}
			}

			return true;
		}

		public static bool IsNullOrEmpty( MultiCulture<string> value ) {
			// Also true when every stored value is null or empty, not only when there are no
			// entries.
			if ( value == null || value._values.Count == 0 ) {
				return true;
			}
			foreach ( var val in value._values ) {
				if ( !string.IsNullOrEmpty( val.Value ) ) {
					return false;
				}
			}
			return true;
		}

		public virtual MultiCulture<T> CloneWithChange( CultureInfo culture, T value ) {
			// Copies the entries so that this instance is left unchanged. Passing a default value
			// removes that culture from the copy.
			var result = new Dictionary<int, T>( _values );
			SetValue( result, culture, value );
			return new MultiCulture<T>( result );
		}

		#endregion
		#region object Members

		public override bool Equals( object obj ) {
			return Equals( obj as MultiCulture<T> );
		}

		#endregion

		#region IClonable Members

		public override object Clone() {
			// just return this, because everything is readonly.
			return this;
		}

		#endregion

		#region Helpers

		protected IEnumerable<int> GetLCIDs( CultureInfo culture, bool fallback ) {
			// GetValue passes true here for the defaulted lookups, which walk the whole chain. The
			// throwing indexer passes false and tries only the exact LCID.
			if ( fallback ) {
				foreach ( var x in GetLCIDsWithFallback( culture ) ) {
					yield return x;
				}
			} else {
				yield return culture.LCID;
			}
		}

		protected IEnumerable<int> GetLCIDsWithFallback( CultureInfo culture ) {
			int lcid = culture.LCID;

			// For fr-FR (1036), with the static defaults, the sequence is 1036, then the parent fr
			// (12), then invariant (127).
			yield return lcid;

			if ( FallbackToNeutral ) {
				if ( culture == null ) {
					culture = new CultureInfo( lcid );
				}
				if ( !culture.IsNeutralCulture ) {
					culture = culture.Parent;
					if ( culture.LCID != lcid ) {
						// The parent is skipped when it equals the fallback culture, or the
						// fallback's parent when the fallback is specific. Either would be yielded
						// by the block below, so skipping it avoids trying the same LCID twice.
						if ( FallbackCulture == null ||
							(
							culture.LCID != FallbackCulture.LCID &&
							( !FallbackToNeutral || FallbackCulture.IsNeutralCulture || culture.LCID != FallbackCulture.Parent.LCID )
							)
						) {
							yield return culture.LCID;
						}
					}
				}
			}

			if ( FallbackCulture != null && FallbackCulture.LCID != lcid ) {
				yield return FallbackCulture.LCID;

				// The fallback's parent is added only when it differs from both the fallback and
				// the requested LCID. For the invariant fallback, whose parent is itself, nothing
				// more is yielded.
				if ( FallbackToNeutral && !FallbackCulture.IsNeutralCulture && FallbackCulture.Parent.LCID != FallbackCulture.LCID && FallbackCulture.Parent.LCID != lcid ) {
					yield return FallbackCulture.Parent.LCID;
				}
			}
		}

		protected override bool GetValue( CultureInfo culture, T defaultValue, bool throwExceptionIfNotFound, out T value ) {
			// The enumerable is lazy. The exception message enumerates it again to list the LCIDs
			// that were tried.
			var lcids = GetLCIDs( culture, !throwExceptionIfNotFound );
			foreach ( var lcid in lcids ) {
				if ( _values.TryGetValue( lcid, out value ) ) {
					return true;
				}
			}
			value = defaultValue;
			if ( throwExceptionIfNotFound )
				throw new KeyNotFoundException( string.Format( "No value found for LCIDs: {0}.", lcids.ToText() ) );

			return false;
		}

		protected static void SetValue( Dictionary<int, T> values, CultureInfo culture, T value ) {
			var lcid = culture.LCID;

			// A value that IsDefaultPredicate reports as default removes the culture. IsEmpty and
			// Cultures therefore count only the values that are kept.
			if ( IsDefaultPredicate( value ) ) {
				values.Remove( lcid );
			} else {
				values[lcid] = value;
			}
		}

		#endregion

		#region Static Helpers

		/// <summary>
		/// Filled once per closed generic type, when that type is initialized. Later changes to the
		/// current cultures do not update it.
		/// </summary>
		public static readonly IList<CultureInfo> DefaultCultures =
		new List<CultureInfo>()
			{
				CultureInfo.CurrentUICulture,
				CultureInfo.CurrentCulture,
				CultureInfo.InvariantCulture
			};

		/// <summary>
		/// These static settings are shared by every instance with the same T and are read on each
		/// fallback lookup, so changing them changes later results.
		/// </summary>
		public static bool FallbackToNeutral = true;
		public static CultureInfo FallbackCulture = CultureInfo.InvariantCulture;

		/// <summary>
		/// Can be replaced per T to decide which values SetValue drops.
		/// </summary>
		public static Func<T, bool> IsDefaultPredicate = TypeHelper.IsDefault;

		#endregion

		#region Nested Types

		public class Activator : IObjectActivator {
		
			public bool CanFillProperties { get { return false; } }

			public object CreateObject( IDeserializationData data ) {
				// Passes the deserialized dictionary straight to the protected constructor, which
				// keeps it without copying.
				return new MultiCulture<T>( (Dictionary<int, T>)data.GetPropertyValue( "Values" ) );
			}

			public void FillProperties( IDeserializationData data, object item ) {
				// nothing to do
			}

		}

		public class OldBDActivator : IObjectActivator {

			public bool CanFillProperties { get { return false; } }

			public object CreateObject( IDeserializationData data ) {
                var values = (Dictionary<int, string>)data.GetPropertyValue("Values");
                // A dictionary with exactly one entry is re-keyed to the invariant LCID, whatever
                // culture it was stored under. Dictionaries with more entries, no entries, or null
                // are passed on as they are.
                if (values != null && values.Keys.Count == 1)
                {
                    var kp = values.First();
                    values.Remove(kp.Key);
                    values[CultureInfo.InvariantCulture.LCID] = kp.Value;
                }
				return new MultiCulture<string>( values );
			}

			public void FillProperties( IDeserializationData data, object item ) {
				throw new NotImplementedException();
			}

		}

		#endregion

	}

    public abstract class MultiCultureBase<T> : IMultiCulture<T>, ISerializable {

        public abstract void Serialize( ISerializationData data );

        #region Public Properties

        /// <summary>
        /// Default set for subclasses that do not track cultures. MultiCulture overrides it with
        /// the cultures it actually stores.
        /// </summary>
        public virtual CultureInfo[] Cultures {
            get {
                return new[] { CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture, CultureInfo.InvariantCulture };
            }
        }

        public T CurrentUI {
            get {
                // Uses the defaulted indexer, so the lookup follows the fallback chain and returns
                // default(T) instead of throwing.
                return this[CultureInfo.CurrentUICulture, default(T)];
            }
        }

        public T Current {
            get {
                return this[CultureInfo.CurrentCulture, default(T)];
            }
        }

        public T Invariant {
            get {
                return this[CultureInfo.InvariantCulture, default(T)];
            }
        }

        public T Value {
            get {
                return Current;
            }
        }

        public virtual bool IsEmpty {
            get {
                return !Cultures.Any();
            }
        }
        #endregion

        #region Methods

        public T this[CultureInfo culture, T defaultValue] {
            get {
                T value;
                GetValue( culture, defaultValue, false, out value );
                return value;
            }
        }

        object IIndexerWithDefaultValue<CultureInfo>.this[CultureInfo culture, object defaultValue] {
            get {
                T value;
                // GetValue reports whether a value was found, so the caller's untyped default is
                // returned only on a miss. A stored value equal to default(T) is still returned.
                if ( GetValue( culture, default(T), false, out value ) ) {
                    return value;
                } else {
                    return defaultValue;
                }
            }
        }

        public T this[CultureInfo culture] {
            get {
                T value;
                // MultiCulture turns true into an exact-LCID lookup that throws
                // KeyNotFoundException when that culture has no entry.
                GetValue(culture, default(T), true, out value );
                return value;
            }
        }

        object IIndexer<CultureInfo>.this[CultureInfo culture] {
            get {
                return this[culture];
            }
        }

        public bool Contains( CultureInfo culture ) {
            // Checks the Cultures array with CultureInfo equality and does no fallback, unlike the
            // indexers.
            return Cultures.Contains( culture );
        }

        #endregion

        #region IValue Members

        public T GetValue( T defaultValue ) {
            // Returns the current culture's value, or defaultValue when none is found.
            return this[CultureInfo.CurrentCulture, defaultValue];
        }

        #endregion

        #region Helpers

        protected abstract bool GetValue( CultureInfo culture, T defaultValue, bool throwExceptionIfNotFound, out T value );


        #endregion

        #region object Members

        public override string ToString() {
            return string.Format( "{0}", Current );
        }

        #endregion

        #region ICloneable Members

        public virtual object Clone() {
            // Shallow copy. MultiCulture overrides this and returns the same instance.
            return MemberwiseClone();
        }

        #endregion

        #region IComparable Members

        public int CompareTo( object obj ) {
            if ( obj is IMultiCulture<T> ) {
                // Orders by the current-culture values with Comparer<T>.Default. Any argument that
                // is not an IMultiCulture<T> throws ArgumentException.
                return Comparer<T>.Default.Compare( Current, ( obj as IMultiCulture<T> ).Current );
            } else {
                throw new ArgumentException( "Can't compara MultiCulture to item of different type." );
            }
        }

        #endregion
    }

    public class MultiDictionary<Key, Value> {

        private Dictionary<Key, IList<Value>> _dictionary = null;

        public MultiDictionary() { _dictionary = new Dictionary<Key, IList<Value>>(); }

        /// <summary>
        /// The getter throws KeyNotFoundException for an absent key. The setter replaces the whole
        /// list for that key.
        /// </summary>
        public IList<Value> this[Key key] {
            get { return _dictionary[key]; }
            set { _dictionary[key] = value; }
        }

        /// <summary>
        /// Flattens all lists into one sequence, grouped by key.
        /// </summary>
        public IEnumerable<Value> Values => _dictionary.Values.SelectMany( v => v );

        public IEnumerable<Key> Keys => _dictionary.Keys;

        public void Add( Key key, Value value ) {
            IList<Value> list = null;
            // The list for a key is created on its first Add.
            if ( !_dictionary.TryGetValue( key, out list ) ) {
                list = new List<Value>();
                _dictionary[key] = list;
            }
            list.Add( value );
        }

        public bool Remove( Key key ) => _dictionary.Remove( key );

        public bool Remove( Key key, Value value ) {
            IList<Value> list = null;
            // Removes only the first matching value. A list that becomes empty stays under its
            // key.
            return _dictionary.TryGetValue( key, out list )
                    && list.Remove( value );
        }

        public bool TryGetValue( Key key, out IList<Value> list ) => _dictionary.TryGetValue( key, out list );

    }

}
