/*
 * Event arguments that pair another event's sender and arguments, so a handler can pass an inner
 * event on as one payload.
 */
using System;

namespace LorsaRa.Common.Events
{
	public class SubChangeEventArgs : EventArgs
  {
    #region Properties

    public object Sender { get { return _sender; } }
    public EventArgs Arguments { get { return _arguments; } }

    #endregion
    #region Methods

    /// <summary>
    /// Rejects a null sender or null arguments, so both properties are never null.
    /// </summary>
    public SubChangeEventArgs(object sender, EventArgs arguments)
    {
      if (sender == null) throw new ArgumentNullException("sender");
      if (arguments == null) throw new ArgumentNullException("arguments");

      _sender = sender;
      _arguments = arguments;
    }

    #endregion

    #region Fields

    private object _sender;
    private EventArgs _arguments;

    #endregion
  }
}
