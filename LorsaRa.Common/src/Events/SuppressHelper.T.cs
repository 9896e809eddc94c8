using System;

namespace LorsaRa.Common.Events
{
    /// <summary>
    /// Counted suppression scope kept in a field of the sender; the last disposal calls the notify callback with the data.
    /// </summary>
    public class SuppressHelper<TSender, TData> : IDisposable
    {
        private readonly object _sender;
        private readonly TData _data;
        private readonly Action<TData> _notify;
        private int _count;

        private SuppressHelper(object sender, TData data, Action<TData> notify)
        {
            _sender = sender;
            _data = data;
            _notify = notify;
        }

        public bool IsSuppressedInternal => _count > 0;

        public static void Suppress(object sender, ref SuppressHelper<TSender, TData> helper, TData data, Action<TData> notify)
        {
            if (helper == null)
                helper = new SuppressHelper<TSender, TData>(sender, data, notify);
            helper._count++;
        }

        public void Dispose()
        {
            if (_count == 0)
                return;
            if (--_count == 0)
                _notify?.Invoke(_data);
        }
    }
}
