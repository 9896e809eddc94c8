using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.StateMachine
{
    /// <summary>
    /// Sate machine which returns new state to/from each of given states.
    /// </summary>
    /// <typeparam name="T">State type.</typeparam>
    public class SequentialStateMachine<T> : StateMachine<T>
    {
        private T[] _states = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="states">Possible states.</param>
        /// <param name="state">Current state.</param>
        public SequentialStateMachine(IEnumerable<T> states, T state) : base(state)
        {
            // The sequence is copied, so later changes to states do not affect the machine.
            _states = states.ToArray();
        }

        /// <summary>
        /// Return possible states.
        /// </summary>
        public T[] States
        {
            get
            {
                // This is the internal array; changing its elements changes the sequence.
                return _states;
            }
        }

        /// <summary>
        /// Change state to next one in the state list.
        /// </summary>
        public void MoveStateForward()
        {
            // IndexOf finds the first equal state. A state that is not in the list gives -1, so
            // the move goes to the first state. From the last state it wraps to index 0.
            int index = Array.IndexOf(_states, State) + 1;

            if(index >= _states.Length)
            {
                index = 0;
            }

            // Throws IndexOutOfRangeException when the list is empty.
            State = _states[index];
        }

        /// <summary>
        /// Change state to previous one in the state list.
        /// </summary>
        public void MoveStateBackward()
        {
            // From the first state, or from a state that is not in the list, this moves to the
            // last state.
            int index = Array.IndexOf(_states, State) - 1;

            if (index < 0)
            {
                index = _states.Length - 1;
            }

            State = _states[index];
        }

        /// <summary>
        /// Update states.
        /// </summary>
        /// <param name="states">States to use.</param>
        /// <param name="state">State to go to.</param>
        public void Set(T[] states, T state)
        {
            // Unlike the constructor, this keeps the array without copying and does not check that
            // state is in it.
            _states = states;
            State = state;
        }
    }
}
