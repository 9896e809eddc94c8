using System;

namespace LorsaRa.Common
{
    /// <summary>
    /// Value with identifier whose value provider is defined somewhere else.
  /// </summary>
    /// <typeparam name="V">Type of the value.</typeparam>
    /// <typeparam name="I">Type of the identifier.</typeparam>
    public class ValueWithIdAndProviderExternal<V, I>
      : ValueWithId<V, I>
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="ValueWithIdAndProviderExternal&lt;V, I&gt;"/>.
        /// </summary>
        /// <param name="valueId">Identifier of the value, or null to reset value.</param>
        /// <param name="provider">Provider of this value.</param>
        /// <param name="validateId">Specify true to validate the identifier.</param>
        /// <remarks>
        /// Passing null as value identifier is valid; in this case, this instance of <see
        /// cref="ValueWithIdAndProviderExternal&lt;V, I&gt;"/> will simply hold no %value.
        /// </remarks>
        /// <exception cref="System.ArgumentException"><paramref name="provider"/> is null.</exception>
        /// <exception cref="System.Warning"><paramref name="validateId"/> is true and <paramref name="valueId"/> does
        /// not denote a valid value.</exception>
        public ValueWithIdAndProviderExternal(I valueId,
                                              IValueWithIdProvider<V,
                                                                   I> provider,
                                              bool validateId = true)
          : base(valueId,
                 false)
        {
            // Provider is checked first because validating the identifier may need it.
            ValidationHelper.ValidateNonNullArgument(provider,
                                                     "provider");
            _provider = provider;
            // The base is told not to validate, so validation happens here once the provider is
            // set.
            if (validateId)
                ValidateId(valueId);
        }

        // properties ///////////////////////////////////////////////////

        private IValueWithIdProvider<V, I> _provider;

        /// <summary>
        /// Provider of this value.
      /// </summary>
        public override IValueWithIdProvider<V, I> Provider
        {
            get { return _provider; }
        }

    }
}
