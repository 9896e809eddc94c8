/*
 * Extension methods that convert between Comparison, IComparer, EqualityComparison and
 * IEqualityComparer, reverse orderings, chain them and build them from key selectors. Two adapter
 * classes wrap delegates as comparers for both the generic and the non-generic interfaces. Several
 * conversions fall back to the default comparer for T when handed null. The Invert and Direction
 * methods, and ToEqualityComparison over a Comparison, throw on null instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common
{
  public static class ComparisonHelper
  {
    public static Predicate<T> Invert<T>(this Predicate<T> predicate)
    {
      if (predicate == null)
        throw new ArgumentNullException(nameof(predicate));
      return item => !predicate(item);
    }

    #region Comparison<T>

    public static IComparer<T> ToComparer<T>(this Comparison<T> comparison)
    {
      IComparer<T> result;
      if (comparison == null)
        result = Comparer<T>.Default;
      else
        result = new ComparisonComparer<T>(comparison);
      return result;
    }

    public static Comparison<T> ToComparison<T>(this IComparer<T> comparer)
    {
      if (comparer == null)
        comparer = Comparer<T>.Default;
      return (x, y) => comparer.Compare(x, y);
    }

    /// <summary>
    /// Ascending returns the same delegate unchanged; only Descending wraps it with Invert.
    /// </summary>
    public static Comparison<T> Direction<T>(this Comparison<T> comparison, ListSortDirection direction)
    {
      if (comparison == null)
        throw new ArgumentNullException(nameof(comparison));
      if (direction == ListSortDirection.Descending)
        comparison = comparison.Invert();
      return comparison;
    }

    public static Comparison<T> Invert<T>(this Comparison<T> comparison)
    {
      if (comparison == null)
        throw new ArgumentNullException(nameof(comparison));
      // Negation reverses the order: a result of 3 becomes -3 and 0 stays 0, so items that were
      // equal remain equal.
      return (x, y) => -comparison(x, y);
    }

    /// <summary>
    /// The second comparison only breaks ties. When comparing by length and then by text, "ab" and
    /// "b" are ordered by length alone, while "ab" and "cd" fall through to the text comparison.
    /// </summary>
    public static Comparison<T> ThenBy<T>(this Comparison<T> comparison1, Comparison<T> comparison2)
    {
      ValidationHelper.ValidateNonNullArgument(comparison1, nameof(comparison1));
      ValidationHelper.ValidateNonNullArgument(comparison2, nameof(comparison2));
      return (item1, item2) =>
      {
        int result = comparison1(item1, item2);
        if (result == 0)
          result = comparison2(item1, item2);
        return result;
      };
    }

    #endregion

    #region PropertyComparison<T>

    public static PropertyComparison<T> Invert<T>(this PropertyComparison<T> comparison)
    {
      if (comparison == null)
        throw new ArgumentNullException(nameof(comparison));
      return (x, y, property) => -comparison(x, y, property);
    }

    public static PropertyComparison<T> Direction<T>(this PropertyComparison<T> comparison, ListSortDirection direction)
    {
      if (comparison == null)
        throw new ArgumentNullException(nameof(comparison));
      if (direction == ListSortDirection.Descending)
        comparison = comparison.Invert();
      return comparison;
    }

    #endregion

    #region EqualityComparison<T>

    /// <summary>
    /// getHashCode is optional; without it the wrapper uses the object's own GetHashCode, which
    /// must agree with the custom equality for hashing collections to behave correctly.
    /// </summary>
    public static IEqualityComparer<T> ToEqualityComparer<T>(this EqualityComparison<T> comparison,
      Func<T, int> getHashCode = null)
    {
      IEqualityComparer<T> result;
      if (comparison == null)
        result = EqualityComparer<T>.Default;
      else
        result = new EqualityComparisonComparer<T>(comparison, getHashCode);
      return result;
    }

    public static EqualityComparison<T> ToEqualityComparison<T>(this Comparison<T> comparison)
    {
      if (comparison == null)
        throw new ArgumentNullException(nameof(comparison));
      return (x, y) => comparison(x, y) == 0;
    }

    public static EqualityComparison<T> ToEqualityComparison<T>(this EqualityComparer<T> comparer)
    {
      if (comparer == null)
        comparer = EqualityComparer<T>.Default;
      return (x, y) => comparer.Equals(x, y);
    }

    #endregion

    #region Lambda extensions

    /// <summary>
    /// Builds an ordering from a key. With keySelector s =&gt; s.Length, comparing "abc" with "de"
    /// compares 3 with 2 and yields a positive result.
    /// </summary>
    public static Comparison<T> ToComparison<T, K>(this Func<T, K> keySelector, IComparer<K> keyComparer = null)
    {
      if (keyComparer == null)
        keyComparer = Comparer<K>.Default;
      return (i1, i2) => keyComparer.Compare(keySelector(i1), keySelector(i2));
    }

    /// <summary>
    /// Orders only by nullness. A null x with a non-null y returns 1, so null sorts after. A
    /// non-null x with a null y returns -1. Two nulls or two non-null values return 0, so this
    /// comparison can come first in a ThenBy chain.
    /// </summary>
    public static int CompareReferences(this object x, object y)
    {
      if (x == null)
      {
        if (y != null)
          return 1;
      }
      else
      {
        if (y == null)
          return -1;
      }
      return 0;
    }

    #endregion
  }

  public class ComparisonComparer<T> : IComparer<T>, IComparer
  {
    #region ctor

    public ComparisonComparer(Comparison<T> comparison)
    {
      _comparison = comparison;
    }

    #endregion

    #region Private fields

    private Comparison<T> _comparison;

    #endregion

    #region IComparer<T> members

    public int Compare(T x, T y)
    {
      if (_comparison == null)
        return Comparer<T>.Default.Compare(x, y);
      return _comparison(x, y);
    }

    #endregion

    #region IComparer members

    /// <summary>
    /// For value types a null argument is rejected with ArgumentException rather than failing
    /// inside the cast; for reference types null passes through to Compare.
    /// </summary>
    int IComparer.Compare(object x, object y)
    {
      if (typeof(T).IsValueType)
      {
        if ((x == null) || (y == null))
          throw new ArgumentException("T type is value type and object cannot be null.", (x == null) ? "x" : "y");
      }
      return Compare((T)x, (T)y);
    }

    #endregion
  }

  public class EqualityComparisonComparer<T> : IEqualityComparer<T>, IEqualityComparer
  {
    #region ctor

    public EqualityComparisonComparer(EqualityComparison<T> comparison, Func<T, int> getHashCode)
    {
      _comparison = comparison;
      _getHashCode = getHashCode;
    }

    #endregion

    #region Private fields

    private EqualityComparison<T> _comparison;
    private Func<T, int> _getHashCode;

    #endregion

    #region IEqualityComparer<T> members

    public bool Equals(T x, T y)
    {
      if (_comparison != null)
        return _comparison(x, y);
      return EqualityComparer<T>.Default.Equals(x, y);
    }

    public int GetHashCode(T obj)
    {
      // Null always hashes to 0, so it never reaches the delegate or the object's own GetHashCode.
      if (((object)obj) == null)
        return 0;
      if (_getHashCode != null)
        return _getHashCode(obj);
      return obj.GetHashCode();
    }

    #endregion

    #region IEqualityComparer members

    bool IEqualityComparer.Equals(object x, object y)
    {
      if (typeof(T).IsValueType)
      {
        if ((x == null) || (y == null))
          throw new ArgumentException("T type is value type and object cannot be null.", (x == null) ? "x" : "y");
      }
      return Equals((T)x, (T)y);
    }

    int IEqualityComparer.GetHashCode(object obj)
    {
      if (obj == null)
        return 0;
      return GetHashCode((T)obj);
    }

    #endregion
  }
}
