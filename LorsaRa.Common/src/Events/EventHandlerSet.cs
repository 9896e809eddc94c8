/*
 * Keeps one combined delegate per event key in a dictionary, so the handlers for many events can
 * live in one object. AddHandler and RemoveHandler rebuild the stored delegate with
 * Delegate.Combine and Delegate.Remove. Fire invokes it late-bound through DynamicInvoke with the
 * sender and event arguments, optionally keeping only the invocation-list entries that a filter
 * accepts. Synchronized wraps an existing set in a nested subclass whose overrides forward to the
 * wrapped set under a lock on the wrapper. Clone copies the dictionary, so a clone's handlers
 * change independently while the delegates themselves are shared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LorsaRa.Common.Events
{
	public class EventHandlerSet<K> : IDisposable, ICloneable
	{
    #region Properties

    /// <summary>
    /// Reading an unknown key throws KeyNotFoundException, unlike GetHandler. Setting a key
    /// replaces all of its handlers at once, and null is accepted.
    /// </summary>
    public virtual System.Delegate this[K eventKey] { get { return _events[eventKey]; } set { _events[eventKey] = value; } }
    public virtual int Count { get { return _events.Count; } }
    public virtual ICollection<K> Keys { get { return _events.Keys; } }

    #endregion
    #region Methods

    public virtual bool ContainsKey(K eventKey) { return _events.ContainsKey(eventKey); }

    /// <summary>
    /// Combine treats a missing (null) entry as empty, so the first add stores the handler itself.
    /// Adding the same handler twice makes it run twice.
    /// </summary>
    public virtual void AddHandler(K eventKey, Delegate handler)
    { _events[eventKey] = Delegate.Combine(GetHandler(eventKey), handler); }

    /// <summary>
    /// Remove drops the last occurrence of the handler. When none remain, the key stays mapped to
    /// null, so ContainsKey and Count still report it.
    /// </summary>
    public virtual void RemoveHandler(K eventKey, Delegate handler)
    { _events[eventKey] = Delegate.Remove(GetHandler(eventKey), handler); }

		/// <summary>
		/// Returns false without invoking anything when the key is unknown or mapped to null.
		/// Exceptions from handlers arrive wrapped in TargetInvocationException because of
		/// DynamicInvoke.
		/// </summary>
		public virtual bool Fire(K eventKey, object sender, EventArgs e)
		{
			Delegate handler = GetHandler(eventKey);
			bool result = (handler != null);
			if (result)
				handler.DynamicInvoke(new object[] { sender, e });
			return result;
		}

		/// <summary>
		/// Builds a new delegate from only the invocation-list entries the filter accepts, keeping
		/// their order. It returns false if there is no handler or the filter rejects all of them.
		/// Example: with handlers A, B and C and a filter accepting A and C, A runs and then C.
		/// </summary>
		public virtual bool Fire(K eventKey, Predicate<Delegate> filter, object sender, EventArgs e)
		{
			if (filter == null) throw new ArgumentNullException("filter");

			Delegate handler = GetHandler(eventKey);
			bool result = (handler != null);
			if (result)
			{
				Delegate newHandler = null;
				Delegate signleHandler;
				foreach (Delegate innerHandler in handler.GetInvocationList())
				{
					signleHandler = innerHandler;
					if (filter(signleHandler))
						newHandler = Delegate.Combine(newHandler, signleHandler);
				}
				result = (newHandler != null);
				if (result)
					newHandler.DynamicInvoke(new object[] { sender, e });
			}
			return result;
		}

    /// <summary>
    /// The wrapper shares the given set's dictionary, so changes made through either are seen by
    /// both, but only calls made through the wrapper take its lock.
    /// </summary>
    public static EventHandlerSet<K> Synchronized(EventHandlerSet<K> eventHandlerSet)
    {
      if (eventHandlerSet == null) throw new ArgumentNullException("eventHandlerSet");
      return new SynchronizedEventHandlerSet(eventHandlerSet);
    }

    /// <summary>
    /// Nulls the dictionary, so any later call that reads it throws NullReferenceException.
    /// </summary>
    public void Dispose() { _events = null; }

    /// <summary>
    /// MemberwiseClone copies the fields. A new dictionary with the same key-delegate pairs then
    /// replaces the shared reference, so adding or removing handlers on the clone leaves the
    /// original untouched.
    /// </summary>
    public virtual object Clone()
    {
      EventHandlerSet<K> clone = MemberwiseClone() as EventHandlerSet<K>;
      clone._events = new Dictionary<K, Delegate>(_events);
      return clone;
    }

    /// <summary>
    /// TryGetValue leaves handler null for a missing key, which Fire, Combine and Remove all treat
    /// as having no handlers.
    /// </summary>
    private Delegate GetHandler(K eventKey)
    {
      Delegate handler;
      _events.TryGetValue(eventKey, out handler);
      return handler;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Maps each event key to its combined delegate; it is null after Dispose.
    /// </summary>
    private Dictionary<K, Delegate> _events = new Dictionary<K, Delegate>();

    #endregion

    /// <summary>
    /// Each override forwards to the wrapped set, and MethodImplOptions.Synchronized locks on this
    /// wrapper instance for every call.
    /// </summary>
    private class SynchronizedEventHandlerSet : EventHandlerSet<K>
    {
      /// <summary>
      /// Dispose here nulls only the wrapper's own inherited dictionary, which its overrides never
      /// read; all state lives in the wrapped set.
      /// </summary>
      public SynchronizedEventHandlerSet(EventHandlerSet<K> eventHandlerSet) { _eventHandlerSet = eventHandlerSet; Dispose(); }

      public override Delegate this[K eventKey] { [MethodImpl(MethodImplOptions.Synchronized)] get { return _eventHandlerSet[eventKey]; } [MethodImpl(MethodImplOptions.Synchronized)]set { _eventHandlerSet[eventKey] = value; } }
      public override int Count { [MethodImpl(MethodImplOptions.Synchronized)] get { return _eventHandlerSet.Count; } }
      /// <summary>
      /// Returns the wrapped dictionary's live key collection, so enumerating it later happens
      /// outside the lock.
      /// </summary>
      public override ICollection<K> Keys { [MethodImpl(MethodImplOptions.Synchronized)] get { return _eventHandlerSet.Keys; } }
      [MethodImpl(MethodImplOptions.Synchronized)]
      public override bool ContainsKey(K eventKey)
      { return _eventHandlerSet.ContainsKey(eventKey); }

      [MethodImpl(MethodImplOptions.Synchronized)]
      public override void AddHandler(K eventKey, Delegate handler) { _eventHandlerSet.AddHandler(eventKey, handler); }

      [MethodImpl(MethodImplOptions.Synchronized)]
      public override void RemoveHandler(K eventKey, Delegate handler) { _eventHandlerSet.RemoveHandler(eventKey, handler); }

			[MethodImpl(MethodImplOptions.Synchronized)]
			public override bool Fire(K eventKey, object sender, EventArgs e)
			{return _eventHandlerSet.Fire(eventKey, sender, e);}

			[MethodImpl(MethodImplOptions.Synchronized)]
			public override bool Fire(K eventKey, Predicate<Delegate> filter, object sender, EventArgs e)
			{return _eventHandlerSet.Fire(eventKey, filter, sender, e);}

      /// <summary>
      /// Returns the wrapped set's own clone, so the result is not locked by this wrapper.
      /// </summary>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public override object Clone() { return _eventHandlerSet.Clone(); }

      private EventHandlerSet<K> _eventHandlerSet;
    }
  }
}
