using System;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
    /// <summary>
    /// Reference-counted holder of a shared object: the last Deref disposes the value (when owned) and raises Disposed.
    /// </summary>
    public class Reference<T> where T : class, IDisposable
    {
        private readonly bool _ownsValue;
        private int _refCount;

        public Reference(T value, bool ownsValue)
        {
            Value = value;
            _ownsValue = ownsValue;
        }

        public event EventHandler Disposed;

        public T Value { get; private set; }

        public void Ref() => _refCount++;

        public void Deref()
        {
            if (--_refCount > 0 || Value == null)
                return;
            if (_ownsValue)
                Value.Dispose();
            Value = null;
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
