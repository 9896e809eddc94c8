using System;
using System.Net.Mail;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a <see cref="DelegateValidationRule"/> for validating an email (url) value.</summary>
    public class EmailValidationRule : DelegateValidationRule
    {
        /// <summary>
        /// The constructor is private, so the shared Instance is the only way to get this rule.
        /// </summary>
        private EmailValidationRule()
            : base(ValidateEmailUrlValue)
        {
            ValidatesOnTargetUpdated = true;
        }

        private static Tuple<bool, object> ValidateEmailUrlValue(object value)
        {
            // Null, non-string and empty values fail with the null-value message rather than the
            // invalid-value one.
            if (!(value is string s) || string.IsNullOrEmpty(s))
                return Tuple.Create<bool, object>(false, ResourceValue<string>.GetValue("ValidationError_NullValue"));
            bool isValid = false;
            try
            {
                // MailAddress throws on a malformed address; only whether it throws matters, and
                // the parsed object is discarded.
                _ = new MailAddress(s);
                isValid = true;
            }
            catch
            {
                isValid = false;
            }
            // The invalid-value message is always attached, even when the address is valid.
            return Tuple.Create<bool, object>(isValid, ResourceValue<string>.GetValue("ValidationError_InvalidValue"));
        }

        /// <summary>Defines a single instance of an <see cref="EmailValidationRule"/> that can be used where needed.</summary>
        public static EmailValidationRule Instance = new EmailValidationRule();
    }
}
