/*
 * Adapts a value validator to a binding validation rule: a null or empty message means valid, any
 * other text becomes the error. Values arriving from the source are checked too, not only user
 * input.
 */
using System.Globalization;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.MVVM.Validation;

namespace LorsaRa.UI.WPF
{
    public class ValidatorValidationRule : ValidationRule
    {
        private IValueValidator _validator;

        public ValidatorValidationRule(IValueValidator validator)
        {
            ValidationHelper.ValidateNonNullArgument(validator, nameof(validator));

            _validator = validator;
            ValidatesOnTargetUpdated = true;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Culture is ignored and the validator receives a null second argument.
            string error = _validator.Validate(value, null);

            if (string.IsNullOrEmpty(error))
                return ValidationResult.ValidResult;
            else
                return new ValidationResult(false, error);
        }
    }
}
