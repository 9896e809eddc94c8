using System;
using System.Collections.Generic;
using System.Windows.Controls;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements <see cref="ValidationRulesGroup"/> that calculates a result of the validation by using a delegate.
    /// </summary>
    public class ValidationRulesGroupDelegate : ValidationRulesGroup
    {
        #region Private

        private Func<IEnumerable<object?>, object?> _getErrorContentDelegate;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ValidationRulesGroupDelegate"/>.
        /// </summary>
        /// <param name="rules">A collection of children <see cref="ValidationRule"/>s.</param>
        /// <param name="getErrorContentDelegate">A delegate for private <see cref="ValidationRulesGroup.GetErrorContent"/> implementation.</param>
        public ValidationRulesGroupDelegate(
            Func<IEnumerable<object?>, object?> getErrorContentDelegate, params ValidationRule[] rules):base(rules)
        {
            // Throws at construction rather than on the first failed validation.
            ValidationHelper.ValidateNonNullArgument(getErrorContentDelegate, nameof(getErrorContentDelegate));

            _getErrorContentDelegate = getErrorContentDelegate;
        }

        #endregion
        #region Protected

        protected override object? GetErrorContent(IEnumerable<object?> errorContents)
        {
            // The delegate gets only the error content of failing children, in child order.
            return _getErrorContentDelegate(errorContents);
        }

        #endregion
    }
}
