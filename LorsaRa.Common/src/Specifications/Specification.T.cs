namespace LorsaRa.Common.Specifications
{
    /// <summary>
    /// Defines specification for specified type.
    /// </summary>
    /// <typeparam name="T">Specification target type.</typeparam>
    public abstract class Specification<T> : Specification,
        ISpecification<T>
    {
        #region INTERNAL METHOD
        /// <summary>
        /// Core specification set implementation.
        /// </summary>
        /// <param name="target">Target to be set.</param>
        /// <param name="updateAppearances">True if appearances should be updated on set.</param>
        /// <returns>True if specification can be set.</returns>
        protected abstract bool DoSet(T target, bool updateAppearances);
        #endregion

        #region ISpecification<T> IMPLEMENTATION
        /// <summary>
        /// Returns true if specification can be applied to target.
        /// </summary>
        /// <param name="target">Target to check.</param>
        /// <returns>True if specification can be applied to target.</returns>
        public virtual bool CanSet(T target)
        {
            // This only rejects null; overrides can add conditions. Set calls this first, so a
            // false result raises no events.
            return target != null;
        }

        /// <summary>
        /// See <see cref="ISpecification{T}.Set"/>.
        /// </summary>
        /// <param name="target">See <see cref="ISpecification{T}.Set"/>.</param>
        /// <param name="updateAppearances">See <see cref="ISpecification{T}.Set"/>.</param>
        /// <returns>See <see cref="ISpecification{T}.Set"/>.</returns>
        public bool Set(T target, bool updateAppearances = true)
        {
            // Started is raised before DoSet, and Completed only if DoSet reports success. A DoSet
            // that fails or throws leaves Started without a matching Completed.
            if (!this.CanSet(target)) return false;

            //Call set started.
            this.OnSpecificationSetStarted(target);

            //Set.
            bool succeeded = DoSet(target, updateAppearances);

            //Raise set completed if we succeeded.
            if(succeeded)
            {
                this.OnSpecificationSetCompleted(target);
            }

            return succeeded;
        }
        #endregion
    }
}
