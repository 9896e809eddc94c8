using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
  /// <summary>Represents a value stored in dictionaries.</summary>
  /// <typeparam name="TKey">The type of keys.</typeparam>
  /// <typeparam name="TValue">The type of values.</typeparam>
  public class DictionaryValue<TKey, TValue>
  {
    #region Variables

    /// <summary>
    /// The key never changes after construction and is checked against null in the constructor, so
    /// every indexer and lookup below can pass it to a dictionary without a null check.
    /// </summary>
    private TKey _key;
    private TValue _defaultValue;

    #endregion
    #region Constructors

    /// <summary>Initializes an instance of the <see cref="DictionaryValue"/> class.</summary>
    public DictionaryValue(TKey key)
    {
      ValidationHelper.ValidateNonNullArgument(key, "key");

      _key = key;
    }
    /// <summary>Initializes an instance of the <see cref="DictionaryValue"/> class.</summary>
    public DictionaryValue(TKey key, TValue defaultValue)
      : this(key)
    {
      // Without this constructor the default is default(TValue), so a missing key reads as null or
      // zero unless a default is passed to the indexer.
      _defaultValue = defaultValue;
    }

    #endregion

    /// <summary>Gets the key of the property.</summary>
    public TKey Key { get { return _key; } }
    /// <summary>Gets the default value of the property that is returned when the value is not stored in the dictionary.</summary>
    public TValue DefaultValue { get { return _defaultValue; } }

    /// <summary>Gets or sets this value in the specified dictionary.</summary>
    public TValue this[IDictionary<TKey, object> dictionary, TValue defaultValue]
    {
      // The default passed here takes the place of DefaultValue for this read only; it is not
      // stored in the dictionary.
      get { return Helper.Value(dictionary, Key, defaultValue); }
    }
    /// <summary>Gets or sets this value in the specified dictionary.</summary>
    public TValue this[IDictionary<TKey, object> dictionary]
    {
      get { return Helper.Value(dictionary, Key, DefaultValue); }
      // Assigning through the indexer adds the key when it is missing and overwrites it when
      // present; it never throws on a duplicate.
      set { dictionary[Key] = value; }
    }
    /// <summary>Gets or sets this value in the specified dictionary.</summary>
    public TValue this[IDictionary<TKey, TValue> dictionary, TValue defaultValue]
    {
      get { return Helper.Value(dictionary, Key, defaultValue); }
    }
    /// <summary>Gets or sets this value in the specified dictionary.</summary>
    public TValue this[IDictionary<TKey, TValue> dictionary]
    {
      get { return Helper.Value(dictionary, Key, DefaultValue); }
      set { dictionary[Key] = value; }
    }

    /// <summary>Returns whether this value is in the specified dictionary.</summary>
    public bool IsIn(IDictionary<TKey, object> dictionary)
    {
      return dictionary.ContainsKey(Key);
    }
    /// <summary>Returns whether this value is in the specified dictionary.</summary>
    public bool IsIn(IDictionary<TKey, TValue> dictionary)
    {
      return dictionary.ContainsKey(Key);
    }
    /// <summary>Removes this value from the specified dictionary.</summary>
    public bool RemoveFrom(IDictionary<TKey, object> dictionary)
    {
      // Returns false when the key is absent, so removing twice is harmless.
      return dictionary.Remove(Key);
    }
    /// <summary>Removes this value from the specified dictionary.</summary>
    public bool RemoveFrom(IDictionary<TKey, TValue> dictionary)
    {
      return dictionary.Remove(Key);
    }
  }
}
