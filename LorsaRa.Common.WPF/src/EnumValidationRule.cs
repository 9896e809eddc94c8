using System;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System.Globalization;
using System.Windows.Controls;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a <see cref="ValidationRule"/> for validating Enum values.</summary>
    public class EnumValidationRule : ValidationRule
    {
        /// <summary>Initialize with an array of invalid <see cref="Enum"/> values.</summary>
        /// <param name="invalidValues">The array of <see cref="Enum"/> values which are invalid.</param>
        public EnumValidationRule(params Enum[] invalidValues)
        {
            // An empty array is allowed and makes every convertible value valid; only null is
            // refused.
            ValidationHelper.ValidateNonNullArgument(invalidValues, nameof(invalidValues));
            _invalidValues = invalidValues;
            ValidatesOnTargetUpdated = true;
        }

        /// <summary>The <see cref="Enum"/> values which are invalid.</summary>
        public Enum[] InvalidValues
        {
            get { return _invalidValues; }
        }


        /// <summary>When overridden in a derived class, performs validation checks on a value.</summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>A <see cref="ValidationResult"/> object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is Enum eValue)
            {
                // Enum values are compared as enums first, so values from different enum types
                // with the same number are not treated as equal here.
                if (LorsaRa.Common.Collections.Helper.Contains<Enum>(_invalidValues, eValue, null))
                    return new ValidationResult(false, ResourceValue<string>.GetValue("ValidationError_InvalidValue"));
                return ValidationResult.ValidResult;
            }
            try
            {
                // Non-enum values such as boxed integers are compared by numeric value; for
                // example 2 matches an invalid member whose underlying value is 2.
                var iValue = Convert.ToInt32(value);
                // Each invalid value is also converted to Int32, so an enum whose underlying value
                // falls outside Int32 throws and ends up in the failure branch.
                if (_invalidValues.Any(v => Convert.ToInt32(v) == iValue))
                    return new ValidationResult(false, ResourceValue<string>.GetValue("ValidationError_InvalidValue"));
                return ValidationResult.ValidResult;
            }
            catch
            {
                // Values that cannot be converted, including null, strings that are not numbers
                // and overflowing numbers, are reported as invalid instead of being allowed to
                // throw.
                return new ValidationResult(false, ResourceValue<string>.GetValue("ValidationError_InvalidValue"));
            }
        }

        private Enum[] _invalidValues;
    }
}
