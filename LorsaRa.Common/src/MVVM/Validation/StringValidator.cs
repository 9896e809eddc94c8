/*
 * Length validator for plain strings and for multi-culture strings, of which only the
 * current-culture text is checked; a null result means valid.
 */
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.MVVM.Validation
{
    public class StringValidator : IValueValidator
    {
        public static StringValidator NonEmptyStringValidation = new StringValidator(1, int.MaxValue);

        public StringValidator(int minLength, int maxLength)
        {
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public int MaxLength { get; }

        public int MinLength { get; }

        #region IValueValidator Members

        public string Validate(object value, object owner)
        {
            string s = value as string;
            if (value is string == false)
                s = (value as IMultiCulture<string>)?.Current;

            // Null, non-text values and whitespace-only text all count as empty. They pass only
            // when MinLength is below 1, so NonEmptyStringValidation rejects " " but accepts "a".
            if (string.IsNullOrWhiteSpace(s))
            {
                if (MinLength < 1)
                    return null;
                return ResourceValue<string>.GetValue("ValidationError_NullValue");
            }

            // Lengths count characters, including leading and trailing whitespace.
            if (s.Length < MinLength)
                return string.Format(ResourceValue<string>.GetValue("ValidationError_StringTooShortFormat"), MinLength);

            if (s.Length > MaxLength)
                return string.Format(ResourceValue<string>.GetValue("ValidationError_StringTooLongFormat"), MaxLength);

            return null;
        }

        #endregion
    }
}
