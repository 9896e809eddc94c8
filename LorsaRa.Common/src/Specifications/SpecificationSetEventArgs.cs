using System;

namespace LorsaRa.Common.Specifications
{
    /// <summary>
    /// Defines arguments for <see cref="Specification.SpecificationSetStarted"/> and <see cref="Specification.SpecificationSetCompleted"/> events.
    /// </summary>
    public class SpecificationSetEventArgs : EventArgs
    {
        /// <summary>
        /// Returns empty event args.
        /// </summary>
        public static readonly SpecificationSetEventArgs Empty = new SpecificationSetEventArgs(null);

        /// <summary>
        /// Target may be null; Empty uses a null target.
        /// </summary>
        private object _target = null;

        /// <summary>
        /// Return target to be set.
        /// </summary>
        public object Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="target">Target to be set or that has been set.</param>
        public SpecificationSetEventArgs(object target)
        {
            _target = target;
        }
    }
}
