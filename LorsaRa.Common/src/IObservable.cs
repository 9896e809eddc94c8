/*
 * Pairs an observable that lists its observers with an observer that subscribes and unsubscribes,
 * each reporting success as a bool.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common
{
  public interface IObservable
  {
    #region Properties

    IEnumerable<IObserver> Observers { get; }

    #endregion
  }

  public interface IObserver
  {
    #region Methods

    bool Subscribe(IObservable observable);
    bool UnSubscribe(IObservable observable);

    #endregion
  }
}
