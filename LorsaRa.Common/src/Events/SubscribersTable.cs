/*
 * Holds at most one delegate per subscriber and exposes them as an array that is cached until the
 * next change. A handler is keyed by its target instance, or by the delegate itself when it is
 * static. As a result, one object can subscribe only once, whichever of its methods it passes.
 * Handlers is rebuilt lazily after Add, Remove or Clear, so repeated reads between changes return
 * the same array.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Events
{
    public class SubscribersTable<T>
    {
        /// <summary>
        /// Runs once per closed type T. A non-delegate T makes the type unusable, with the
        /// exception surfacing on first use.
        /// </summary>
        static SubscribersTable()
        {
            if (!typeof(Delegate).IsAssignableFrom(typeof(T)))
                throw new InvalidOperationException("T has to be Delegate");
            _emptyHandlers = new T[0];
        }
        /// <summary>
        /// Target keys compare by reference, so targets that override Equals are still kept apart;
        /// delegate keys of static handlers compare by value.
        /// </summary>
        private class Comparer : IEqualityComparer<object>
        {
            public bool Equals(object x, object y)
            {
                if (x is Delegate)
                    return x.Equals(y);
                return x == y;
            }

            public int GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }

            public static readonly Comparer Instance = new Comparer();
        }

        /// <summary>
        /// A second handler with the same target throws, even if it points to another method.
        /// Static handlers conflict only with an equal delegate.
        /// </summary>
        public void Add(T handler)
        {
            var del = handler as Delegate;
            var key = del.Target;
            if (key == null)
                key = del;
            if (_subscribers == null)
            {
                _subscribers = new Dictionary<object, T>(Comparer.Instance);
            }
            else if (_subscribers.ContainsKey(key))
            {
                throw new InvalidOperationException("Already subscribed");
            }

            _subscribers[key] = handler;

            InvalidateHandlers();
        }

        /// <summary>
        /// Removing a handler that is not present does nothing. An empty table goes back to null,
        /// so Handlers returns the shared empty array.
        /// </summary>
        public void Remove(T handler)
        {
            if (_subscribers == null)
                return;
            var del = handler as Delegate;
            var key = del.Target;
            if (key == null)
                key = del;
            _subscribers.Remove(key);
            if (_subscribers.Count == 0)
                _subscribers = null;
            InvalidateHandlers();
        }

        private Dictionary<object, T> _subscribers;

        private T[] _handlers;
        /// <summary>
        /// Built from the dictionary's values on first read after a change, and then shared with
        /// every caller until the next change.
        /// </summary>
        public T[] Handlers
        {
            get
            {
                if (_handlers == null)
                {
                    if (_subscribers == null)
                    {
                        _handlers = _emptyHandlers;
                    }
                    else
                    {
                        _handlers = System.Linq.Enumerable.ToArray(_subscribers.Values);
                    }
                }
                return _handlers;
            }
        }

        /// <summary>
        /// Keeps the emptied dictionary, unlike Remove, but Handlers still becomes empty.
        /// </summary>
        public void Clear()
        {
            if (_subscribers != null)
                _subscribers.Clear();
            InvalidateHandlers();
        }

        private void InvalidateHandlers()
        {
            _handlers = null;
        }

        private static T[] _emptyHandlers;
    }
}
