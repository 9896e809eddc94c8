using System;
using System.Globalization;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements <see cref="ValidationRule"/> for multicultural strings.
    /// </summary>
    public class MultiCultureStringValidationRule: ValidationRule
    {
        #region Private

        /// <summary>
        /// Both fields are set only in the constructor, so a shared instance keeps one fixed rule.
        /// </summary>
        private bool _canBeEmpty;
        private int _maxLength;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="MultiCultureStringValidationRule"/>.
        /// </summary>
        /// <param name="canBeEmpty">Indicates, that result can be empty or null string.</param>
        /// <param name="maxLenght">Maximum length of the string result.</param>
        public MultiCultureStringValidationRule(bool canBeEmpty, int maxLenght)
        {
            // Assign
            _canBeEmpty = canBeEmpty;
            _maxLength = maxLenght;
            // Runs the check as soon as the binding target is first set, so an empty required
            // value is flagged before the user edits it.
            this.ValidatesOnTargetUpdated = true;
        }

        #endregion
        #region Public

        /// <summary>
        /// Maximum length of the string result.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return _maxLength;
            }
        }

        /// <summary>
        /// Indicates, that result can be empty or null string.
        /// </summary>
        public bool CanBeEmpty
        {
            get
            {
                return _canBeEmpty;
            }
        }

        /// <summary>
        /// Checks only the text of the current culture, falling back to the default; other cultures
        /// are not measured against the length limit.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Convert
            var s = (value as IMultiCulture<string>).CurrentOrDefault();

            // Is empty
            if (string.IsNullOrEmpty(s))
            {
                // Check
                return _canBeEmpty ?
                    ValidationResult.ValidResult :
                    new ValidationResult(false, ResourceValue<string>.GetValue("ValidationError_NullValue"));
            }

            // To long
            if (s.Length > _maxLength)
            {
                // The resource text is a format string whose {0} receives the limit, e.g. a limit
                // of 50 reads "... 50 ...".
                return new ValidationResult(false, string.Format(ResourceValue<string>.GetValue("ValidationError_StringTooLongFormat"), _maxLength));
            }

            // Ok
            return ValidationResult.ValidResult;
        }

        #endregion
        #region Static

        /// <summary>
        /// int.MaxValue as the limit means only the empty check can ever fail.
        /// </summary>
        public static MultiCultureStringValidationRule NonEmptyValueValidation = new MultiCultureStringValidationRule(false, int.MaxValue);

        #endregion
    }
}
