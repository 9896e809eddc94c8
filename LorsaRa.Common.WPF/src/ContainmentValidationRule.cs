using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Collections;
using System.Globalization;
using System.Windows.Controls;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a validation rule for a <see cref="IContainment{T}"/> </summary>
    /// <typeparam name="T">The type of the object being validated.</typeparam>
    public class ContainmentValidationRule<T> : ValidationRule
    {
        /// <summary>
        /// Fill in with the data necessary to define a containment validation rule.
        /// </summary>
        /// <param name="containment">The containment against which the value is to be validated.</param>
        /// <param name="quality">The quality the value must have to be validate.  By default this a null and any value will be used</param>
        /// <param name="displayQuality">The quality used to display the <paramref name="containment"/>.  By default it is null. </param>
        public ContainmentValidationRule(IContainment<T> containment, IQuality quality = null, IQuality displayQuality = null)
        {
            ValidationHelper.ValidateNonNullArgument(containment, nameof(containment));
            _containment = containment;
            _quality = quality;
            _displayQuality = displayQuality;
            // Checking when the binding target updates makes an initial value outside the
            // containment show as an error straight away, not only after the user edits it.
            ValidatesOnTargetUpdated = true;
        }

        /// <summary>The containment against which the value is to be validated.</summary>
        public IContainment<T> Containment
        {
            get
            {
                return _containment;
            }
        }

        /// <summary>When overridden in a derived class, performs validation checks on a value.</summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>A <see cref="ValidationResult"/> object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value or one of another type can never be contained, so it fails with the
            // same message as an out-of-range value.
            if (!(value is T v))
                return new ValidationResult(false, string.Format(LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Validation_ValueContainmentFormat2"), GetContainmentText(cultureInfo)));
            if (!_containment.Contains(v))
                return new ValidationResult(false, string.Format(LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Validation_ValueContainmentFormat2"), GetContainmentText(cultureInfo)));
            return ValidationResult.ValidResult;
        }

        private string GetContainmentText(CultureInfo cultureInfo)
        {
            // Only an interval gets formatted with the qualities and culture; any other
            // containment falls back to its own ToString, and the qualities are then unused.
            if (!(_containment is IInterval<T> interval))
                return _containment.ToString();
            return Containments.Helper.ToString(interval, _quality, _displayQuality, cultureInfo);
        }

        /// <summary>
        /// Set only in the constructor and never null, so Validate can call it without a check.
        /// </summary>
        private IContainment<T> _containment;
        private IQuality _quality;
        private IQuality _displayQuality;
    }
}
