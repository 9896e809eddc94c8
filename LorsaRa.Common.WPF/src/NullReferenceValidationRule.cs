/*
 * Fails validation with a localized message when the bound value is null and passes any other
 * value. The rule is reached through one shared instance.
 */
using System.Globalization;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements <see cref="ValidationRule"/> for null value.
    /// </summary>
    public class NullReferenceValidationRule: ValidationRule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="NullReferenceValidationRule"/>.
        /// </summary>
        private NullReferenceValidationRule()
        {
            // The rule also runs when the target is first bound, so a value that starts out null
            // is flagged without waiting for user input.
            this.ValidatesOnTargetUpdated = true;
        }

        #endregion
        #region Public

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Is not null
            return value.IsNull() ?
                new ValidationResult(false, ResourceValue<string>.GetValue("ValidationError_NullValue")) :
                ValidationResult.ValidResult;
        }

        #endregion
        #region Static

        /// <summary>
        /// The constructor is private, so this field is the only way to get the rule.
        /// </summary>
        public static NullReferenceValidationRule Instance = new NullReferenceValidationRule();

        #endregion
    }
}
