using System;
using System.Globalization;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements <see cref="ValidationRule"/> for strings.
    /// </summary>
    public class StringValidationRule: ValidationRule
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
        /// Initializes a new instance of <see cref="StringValidationRule"/>.
        /// </summary>
        /// <param name="canBeEmpty">Indicates, that result can be empty or null string.</param>
        /// <param name="maxLenght">Maximum length of the string result.</param>
        public StringValidationRule(bool canBeEmpty, int maxLenght)
        {
            // Assign
            _canBeEmpty = canBeEmpty;
            _maxLength = maxLenght;
            // Validates on first load, so an empty required field shows an error before any edit.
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
        /// Anything that is not a string counts as empty, so a number bound here passes only when
        /// empty values are allowed.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Convert
            var s = value as string;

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
                // of 20 reads "... 20 ...".
                return new ValidationResult(false, string.Format(ResourceValue<string>.GetValue("ValidationError_StringTooLongFormat"), _maxLength));
            }

            // Ok
            return ValidationResult.ValidResult;
        }

        #endregion
        #region Static

        /// <summary>
        /// int.MaxValue as the limit leaves only the empty check.
        /// </summary>
        public static StringValidationRule NonEmptyStringValidation = new StringValidationRule(false, int.MaxValue);

        #endregion
    }
}
