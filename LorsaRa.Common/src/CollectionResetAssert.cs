/*
 * Counts the CollectionChanged events of one action on a source from construction until Dispose.
 * Dispose then throws if that count differs from the requested count. Wrapping code that changes
 * the collection in a using block checks the count when the block ends.
 */
using System;
using System.Collections.Specialized;

namespace LorsaRa.Common
{
  public class CollectionResetAssert : IDisposable
  {
    #region ctor

    public CollectionResetAssert(INotifyCollectionChanged source, NotifyCollectionChangedAction action, int count)
    {
      ValidationHelper.ValidateNonNullArgument(source, nameof(source));
      _source = source;
      _action = action;
      _requestedCount = count;
      source.CollectionChanged += OnSourceCollectionChanged;
    }

    #endregion

    #region Private fields

    private NotifyCollectionChangedAction _action;
    private int _requestedCount;
    private INotifyCollectionChanged _source;

    #endregion

    #region Public properties

    public int ObservedCount { get; private set; }

    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Unsubscribes before checking, so the handler is detached even when Dispose throws. For
    /// example, requesting 2 events and observing 1 gives the "occured 1 times, it was requested 2"
    /// message. Observing none, or observing some when 0 was requested, gives the shorter messages.
    /// </summary>
    public void Dispose()
    {
      _source.CollectionChanged -= OnSourceCollectionChanged;
      _source = null;
      if (_requestedCount != ObservedCount)
      {
        var action = _action;
        if (ObservedCount == 0)
          throw new InvalidOperationException(string.Format("Collection change event: {0} did not occur.", action));
        if (_requestedCount == 0)
          throw new InvalidOperationException(string.Format("Collection change event: {0} occured.", action));
        throw new InvalidOperationException(string.Format("Collection change event: {0} occured {1} times, it was requested {2}.",
          action, ObservedCount, _requestedCount));
      }
    }

    #endregion

    #region Event handlers

    private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_action == e.Action)
        ++ObservedCount;
    }

    #endregion
  }
}
