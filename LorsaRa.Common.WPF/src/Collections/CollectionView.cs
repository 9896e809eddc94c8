namespace LorsaRa.Common.WPF.Collections
{
  #region Using Directives

  using System.Collections;
  using System.Collections.Generic;
  using System.Windows.Data;

  #endregion

  /// <summary>
  /// A simple generic collection view for an enumerable.
  /// </summary>
  /// <typeparam name="T">The type of the items.</typeparam>
  public class CollectionView<T> : CollectionView, ICollectionView<T>
  {
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="CollectionView&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="collection">The collection.</param>
    public CollectionView(IEnumerable<T> collection)
      : base(collection) { }

    #endregion

    #region IEnumerable<T> Members

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> 
    /// that can be used to iterate through the collection.
    /// </returns>
    public new IEnumerator<T> GetEnumerator()
    {
      // The cast to the non-generic IEnumerable uses the base view's enumeration, so the sort and
      // filter of the view apply, and this method does not call itself.
      foreach (object item in (IEnumerable)this)
      {
        // An item that is not a T throws InvalidCastException here, only once enumeration reaches
        // it.
        yield return (T)item;
      }
    }

    #endregion
  }
}
