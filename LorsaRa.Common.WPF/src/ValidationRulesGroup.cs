/*
 * Validates a value against a list of child rules and merges the messages of the children that
 * fail into one error. Every child runs on every call, even after a failure. Derived classes
 * decide through GetErrorContent how the collected messages are combined. The group is itself a
 * ValidationRule, so one group can sit inside another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements group of <see cref="ValidationRule"/>s that validates target by enumerating and combining their errors.
    /// </summary>
    public abstract class ValidationRulesGroup: ValidationRule, IChildren<ValidationRule>
    {
        #region Private

        /// <summary>
        /// Filled from the constructor's array, or empty when that array is null. The array is
        /// copied, so later edits to it do not reach the group.
        /// </summary>
        private List<ValidationRule> _children;

        /// <summary>
        /// Called only when at least one child failed. It receives the error contents in child
        /// order.
        /// </summary>
        protected abstract object GetErrorContent(IEnumerable<object?> errorContents);

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ValidationRulesGroup"/>.
        /// </summary>
        public ValidationRulesGroup(params ValidationRule[] rules)
        {
            // Assign
            _children = rules.IsNull() ?
                new List<ValidationRule>():
                new List<ValidationRule>(rules);
            this.ValidatesOnTargetUpdated = true;
        }

        #endregion
        #region Public

        /// <summary>
        /// Inner <see cref="ValidationRule"/>s.
        /// </summary>
        public List<ValidationRule> Children
        {
            get
            {
                return _children;
            }
        }

        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            // Is empty
            if (this.Children.Count == 0)
            {
                // An empty group passes any value, null included.
                return ValidationResult.ValidResult;
            }

            // Check children
            var ok = true;
            var errorContents = new List<object?>(this.Children.Count);
            foreach (var iter in this.Children)
            {
                var curr = iter.Validate(value, cultureInfo);
                // The loop continues after a failure, so every failing child adds its message.
                ok &= curr.IsValid;

                // Error
                if (!curr.IsValid)
                {
                    errorContents.Add(curr.ErrorContent);
                }
            }

            // Is ok
            if (!ok)
            {
                // For example, if two of three children fail, GetErrorContent receives those two
                // error contents.
                return new ValidationResult(false, this.GetErrorContent(errorContents));
            }

            // Ok
            return ValidationResult.ValidResult;
        }

        #endregion
        #region IChildren Members

        /// <summary>
        /// Exposes the same list for IChildren, typed as a sequence.
        /// </summary>
        IEnumerable<ValidationRule> IChildren<ValidationRule>.Children
        {
            get { return this.Children; }
        }

        #endregion
    }
}
