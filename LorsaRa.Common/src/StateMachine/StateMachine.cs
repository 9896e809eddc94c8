using System.Collections.Generic;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.StateMachine
{
    /// <summary>
    /// Base for all state machines.
    /// </summary>
    /// <typeparam name="T">State type.</typeparam>
    public abstract class StateMachine<T> : NotifyPropertyChange,
        IStateMachine<T>
    {
        private T _state;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state">State to be initial state.</param>
        protected StateMachine(T state)
        {
            _state = state;
        }

        #region IStateMachine implementation
        /// <summary>
        /// See <see cref="IStateMachine{T}.State"/>.
        /// </summary>
        public T State
        {
            get
            {
                return _state;
            }
            set
            {
                // The changed flag uses EqualityComparer<T>.Default, so reference types without an
                // Equals override compare by reference.
                this.SetValue(nameof(State), !EqualityComparer<T>.Default.Equals(value, _state), value, ref _state, false);
            }
        }
        #endregion
    }
}
