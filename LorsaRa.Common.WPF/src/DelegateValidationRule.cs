using System;
using System.Globalization;
using System.Windows.Controls;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a <see cref="ValidationRule"/> whose validation is performed by a delegate.</summary>
    public class DelegateValidationRule : ValidationRule
    {
        /// <summary>Initialize with a given validation delegate.</summary>
        /// <param name="validator">The delegate returning whether the value is valid and the error content.</param>
        public DelegateValidationRule(Func<object, Tuple<bool, object>> validator)
        {
            // A null delegate is refused here, so Validate never has to guard against it.
            ValidationHelper.ValidateNonNullArgument(validator, nameof(validator));
            _validator = validator;
            ValidatesOnTargetUpdated = true;
        }

        /// <summary>When overridden in a derived class, performs validation checks on a value.</summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>A <see cref="ValidationResult"/> object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The delegate decides both validity and the error content; Item2 is passed through
            // even when Item1 is true.
            var result = _validator(value);
            return new ValidationResult(result.Item1, result.Item2);
        }

        private Func<object, Tuple<bool, object>> _validator;
    }
}
