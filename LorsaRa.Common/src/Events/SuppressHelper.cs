/*
 * Reference-counted scope that marks a NotifyPropertyChange as suppressed by storing
 * IsSuppressedKey in its child map. Each Suppress call raises the count and each Dispose lowers
 * it. When the count reaches zero, the key is removed and the helper is freed for another object.
 */
using System;
using System.Collections.Specialized;

namespace LorsaRa.Common.Events
{
    public class SuppressHelper : IDisposable
    {
        internal static string IsSuppressedKey = "__isSuppressed__";

        /// <summary>
        /// Marks the sender at once, but the count stays zero until Suppress is called, which
        /// SuppressChangeNotifications does.
        /// </summary>
        public SuppressHelper(NotifyPropertyChange sender)
        {
            _sender = sender;
            if (sender._senderToDataMap == null)
                sender._senderToDataMap = new HybridDictionary();
            sender._senderToDataMap[IsSuppressedKey] = true;
        }
        public SuppressHelper()
        { }

        private int _suppressCount;
        private NotifyPropertyChange _sender;
        public void Suppress()
        {
            _suppressCount++;
        }

        /// <summary>
        /// Extra Dispose calls past zero do nothing. Example: Suppress twice, then Dispose twice,
        /// and only the second Dispose lifts suppression.
        /// </summary>
        public void Dispose()
        {
            if (_suppressCount > 0)
                --_suppressCount;
            else
                return;
            if (_suppressCount == 0)
            {
                if (_sender._senderToDataMap != null)
                    _sender._senderToDataMap.Remove(IsSuppressedKey);
                _sender = null;
            }
        }

        /// <summary>
        /// Reattaching to the same object only keeps the current count. A helper already bound to
        /// another object throws.
        /// </summary>
        public void Set(NotifyPropertyChange sender)
        {
            if (_sender != null)
            {
                if (_sender != sender)
                    throw new InvalidOperationException("SuppressHelper can not suppress multiple items.");
                return;
            }
            if (sender._senderToDataMap == null)
                sender._senderToDataMap = new HybridDictionary();
            sender._senderToDataMap[IsSuppressedKey] = true;
            _sender = sender;
        }
    }
}
