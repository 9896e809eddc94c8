using System;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Specifications
{
    /// <summary>
    /// Base for all specifications.
    /// </summary>
    public abstract class Specification : DynamicProperties, ISpecification
    {
        #region ABSTRACT PROPERTIES
        /// <summary>
        /// Name of specification.
        /// </summary>
        public abstract string Name { get; }
        #endregion

        #region EVENTS

        /// <summary>
        /// See <see cref="ISpecification.SpecificationSetStarted"/>.
        /// </summary>
        public event EventHandler<SpecificationSetEventArgs> SpecificationSetStarted;

        /// <summary>
        /// See <see cref="ISpecification.SpecificationSetCompleted"/>.
        /// </summary>
        public event EventHandler<SpecificationSetEventArgs> SpecificationSetCompleted;
        #endregion

        #region EVENT REFIRES
        /// <summary>
        /// Refires <see cref="SpecificationSetCompleted"/>.
        /// </summary>
        /// <param name="target">See <see cref="SpecificationSetEventArgs.Target"/>.</param>
        protected virtual void OnSpecificationSetCompleted(object target)
        {
            // Each raise creates new args carrying the target rather than using
            // SpecificationSetEventArgs.Empty.
            SpecificationSetCompleted?.Invoke(this, new SpecificationSetEventArgs(target));
        }

        /// <summary>
        /// Refires <see cref="SpecificationSetStarted"/>.
        /// </summary>
        /// <param name="target">See <see cref="SpecificationSetEventArgs.Target"/>.</param>
        protected virtual void OnSpecificationSetStarted(object target)
        {
            SpecificationSetStarted?.Invoke(this, new SpecificationSetEventArgs(target));
        }
        #endregion

        #region ISpecification IMPLEMENTATION
        /// <summary>
        /// Returns true if target is not null.
        /// </summary>
        /// <param name="target">Target to be tested.</param>
        /// <returns>True if this specification can be set to target.</returns>
        public static bool CanSetTo(object target)
        {
            // Checks only for null; the type of the target is not examined.
            return target != null;
        }

        /// <summary>
        /// Returns true if target is not null and type of specification and target are the same.
        /// </summary>
        /// <param name="source">Specification to set from.</param>
        /// <param name="target">Target to be tested.</param>
        /// <returns>True if target can be set.</returns>
        public static bool CanSet(ISpecification source, ISpecification target)
        {
            // The types must match exactly, so a derived specification type does not count as its
            // base type.
            return CanSetTo(target) && source.GetType() == target.GetType();
        }
        #endregion

        #region ICloneable IMPLEMENTATION
        /// <summary>
        /// See <see cref="ICloneable.Clone"/>.
        /// </summary>
        protected override object DoClone(object context)
        {
            Specification clone = base.DoClone(context) as Specification;
            // Clearing both events keeps handlers subscribed to the original from being called
            // when the clone is set.
            clone.SpecificationSetStarted = null;
            clone.SpecificationSetCompleted = null;

            return clone;
        }
        #endregion
    }
}
