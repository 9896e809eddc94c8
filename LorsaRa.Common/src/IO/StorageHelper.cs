/*
 * Decides which objects should be stored after a change event. SelectStoredItems on the shared
 * Instance asks each registered selector in order and uses the first whose CanProcess accepts the
 * sender. With no match it falls back to Helper.ToEnumerable(sender), and while storage is
 * suppressed it returns null. SuppressStorage returns an IDisposable that marks suppression until
 * it is disposed. One selector kind returns the sender only when the changed property is in a set
 * of storable names; the other delegates both decisions to supplied functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.IO
{
  public class StorageHelper
  {
    #region Properties

    /// <summary>
    /// The flag is a single reference, not a counter: disposing any object returned by
    /// SuppressStorage clears suppression, even if another is still open.
    /// </summary>
    public bool IsStorageSuppressed { get { return (_suppressStorageHelper != null); } }
    /// <summary>
    /// Selectors are consulted in list order, so earlier entries win when several accept the same
    /// sender.
    /// </summary>
    public IList<IStoredItemsSelector> StorableItemsSelectors { get { return _selectors; } }

    #endregion

    #region Methods

    public IDisposable SuppressStorage() { return new SkipStorageHelper(this); }

    /// <summary>
    /// The constructor is private, so the static Instance is the only StorageHelper this code
    /// creates.
    /// </summary>
    private StorageHelper() { _selectors = new List<IStoredItemsSelector>(); }

    /// <summary>
    /// Throws for a null sender. While suppressed it returns null rather than an empty sequence, so
    /// callers must check for null.
    /// </summary>
    public IEnumerable<object> SelectStoredItems(object sender, EventArgs eventArgs)
    {
      ValidationHelper.ValidateNonNullArgument(sender, "sender");

      if (IsStorageSuppressed) return null;

      IStoredItemsSelector selector = _selectors.FirstOrDefault(s => s.CanProcess(sender));
      if (selector == null)
        return LorsaRa.Common.Collections.Helper.ToEnumerable(sender);
      else
        return selector.SelectStoredItems(sender, eventArgs);
    }

    #endregion

    #region Fields

    /// <summary>
    /// The selector list and suppression state on this shared instance are process-wide.
    /// </summary>
    public static StorageHelper Instance = new StorageHelper();

    private IList<IStoredItemsSelector> _selectors;
    private IDisposable _suppressStorageHelper;

    #endregion

    #region Nested classes

    /// <summary>
    /// The constructor starts suppression by storing itself in the helper. Dispose clears the
    /// helper's field regardless of which object is stored there.
    /// </summary>
    private class SkipStorageHelper : IDisposable
    {
      public SkipStorageHelper(StorageHelper storageHelper)
      {
        _storageHelper = storageHelper;
        _storageHelper._suppressStorageHelper = this;
      }

      public void Dispose() { _storageHelper._suppressStorageHelper = null; }

      private StorageHelper _storageHelper;
    }

    public interface IStoredItemsSelector
    {
      bool CanProcess(object item);
      IEnumerable<object> SelectStoredItems(object sender, EventArgs eventArgs);
    }

    /// <summary>
    /// Accepts senders of type T. With no configured names it returns every sender; otherwise it
    /// returns only senders whose event names a listed property.
    /// </summary>
    public class PropertyBasedItemsSelector<T> : IStoredItemsSelector
    {
      #region Properties

      public IEnumerable<string> StorableProperties { get { return _storablePropertyNames; } }

      #endregion

      #region Methods

      /// <summary>
      /// Leaves the name list null, which makes SelectStoredItems yield the sender for every event.
      /// </summary>
      public PropertyBasedItemsSelector() { }

      /// <summary>
      /// Collects the names of T's public properties that carry the given attribute type, counting
      /// inherited attribute declarations.
      /// </summary>
      public PropertyBasedItemsSelector(Type storableAttribute)
      { FillStorableProperties(storableAttribute); }

      /// <summary>
      /// Copies the names, so later changes to the passed sequence are not seen. An empty sequence
      /// makes every event yield nothing.
      /// </summary>
      public PropertyBasedItemsSelector(IEnumerable<string> storablePropertyNames)
      { _storablePropertyNames = new List<string>(storablePropertyNames); }

      public virtual bool CanProcess(object item) { return (item is T); }

      /// <summary>
      /// This is a lazy iterator: nothing, including reading the property name from eventArgs,
      /// happens until the result is enumerated.
      /// </summary>
      public IEnumerable<object> SelectStoredItems(object sender, EventArgs eventArgs)
      {
        if (_storablePropertyNames == null)
          yield return sender;
        else
        {
          string propertyName = eventArgs.PropertyName();
          if (_storablePropertyNames.Contains(propertyName))
            yield return sender;
        }
      }

      /// <summary>
      /// An existing list is cleared and refilled rather than replaced.
      /// </summary>
      protected void FillStorableProperties(Type storableAttribute)
      {
        if (_storablePropertyNames == null)
          _storablePropertyNames = new List<string>();
        else
          _storablePropertyNames.Clear();
        foreach (PropertyInfo property in typeof(T).GetProperties())
          if (Attribute.IsDefined(property, storableAttribute, true))
            _storablePropertyNames.Add(property.Name);
      }

      #endregion

      #region Fields

      private IList<string> _storablePropertyNames;

      #endregion
    }

    /// <summary>
    /// Lets callers supply both decisions as functions; the constructor requires both to be
    /// non-null.
    /// </summary>
    public class DelegateBasedItemsSelector : IStoredItemsSelector
    {
      #region Properties

      /// <summary>
      /// Accepts any sender and selects the last entry of SubSenders() on the event arguments. Last
      /// throws InvalidOperationException if that sequence is empty.
      /// </summary>
      public static DelegateBasedItemsSelector SelectChangedItemInstance = new DelegateBasedItemsSelector(o => true, (o, e) => LorsaRa.Common.Collections.Helper.ToEnumerable(e.SubSenders().Last()));

      #endregion

      #region Methods

      public DelegateBasedItemsSelector(Predicate<object> canProcess,
                                        Func<object, EventArgs, IEnumerable<object>> selectStoredItems)
      {
        ValidationHelper.ValidateNonNullArgument(canProcess, "canProcess");
        ValidationHelper.ValidateNonNullArgument(selectStoredItems, "selectStoredItems");

        _canProcess = canProcess;
        _selectStoredItems = selectStoredItems;
      }

      public bool CanProcess(object item) { return _canProcess(item); }

      public IEnumerable<object> SelectStoredItems(object sender, EventArgs eventArgs) { return _selectStoredItems(sender, eventArgs); }

      #endregion

      #region Fields

      private Predicate<object> _canProcess;
      private Func<object, EventArgs, IEnumerable<object>> _selectStoredItems;

			#endregion
		}

    #endregion
	}
}
