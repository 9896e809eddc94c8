/*
 * Validates an ambient temperature typed into a WPF property control against the opposite limit
 * already stored in the data behind it. The binding-expression overload finds the control bound to
 * the value, picks the data source by the type of its item, and passes the value to one of two
 * private checks. The flag given to the constructor decides whether the value is compared against
 * the stored minimum or the stored maximum. Both checks return the same resource message on
 * failure.
 */
using LorsaRa.Common.Collections;
using CalreLor.Core.CabinetPropertiesWizard;
using System.Globalization;
using System.Windows.Controls;

namespace CalreLor.Core.TemperatureCalculations
{
    public class AmbientTemperatureValidationRule : ValidationRule
    {
        /// <summary>
        /// When true, the value must be strictly greater than the stored minimum; when false, it
        /// must be strictly less than the stored maximum.
        /// </summary>
        private bool _validateAgaintsMinAmbientProperty;

        public AmbientTemperatureValidationRule(bool validateAgaintsMinAmbientProperty)
        {
            this._validateAgaintsMinAmbientProperty = validateAgaintsMinAmbientProperty;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Without the binding owner there is no data to compare against, so this overload
            // always reports valid.
            return new ValidationResult(true, null);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, System.Windows.Data.BindingExpressionBase owner)
        {
            // The value is cast straight to double, so a value that is not a boxed double throws
            // instead of returning a validation result.
            var item = (owner as System.Windows.Data.BindingExpression)?.DataItem as LorsaRa.UI.WPF.PropertyDefinitions.PropertyControl;
            if (item?.Item is CabinetPropertiesWizard.Data cabinet)
                return Validate(cabinet.CalculationData, (double)value, this._validateAgaintsMinAmbientProperty);
            else if (item?.Item is CustomProductWizard.Data dataProvider)
                return Validate(dataProvider.Product, (double)value, this._validateAgaintsMinAmbientProperty);
            else if (item?.Item is TemperatureCalculationPage page)
                return Validate(page.CalculationData, (double)value, this._validateAgaintsMinAmbientProperty);

            // A binding that is not a BindingExpression, or an item of any other type, falls
            // through to the base class.
            return base.Validate(value, cultureInfo, owner);
        }

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <param name="owner">The <see cref="T:System.Windows.Data.BindingGroup" /> to check.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo, System.Windows.Data.BindingGroup owner)
        {
            return base.Validate(value, cultureInfo, owner);
        }

        private static ValidationResult Validate(CalculationData calculationData, double value, bool validateAgaintsMinAmbientProperty)
        {
            if (validateAgaintsMinAmbientProperty)
            {
                // Equal values fail: with a minimum of 10, a value of 10 is rejected and 10.5
                // passes.
                if (calculationData.MinAmbientTemperature >= value)
                    return new ValidationResult(false, ResourceValue<string>.GetValue("InvalidAmbientTemperatures"));
            }
            else
            {
                if (calculationData.MaxAmbientTemperature <= value)
                    return new ValidationResult(false, ResourceValue<string>.GetValue("InvalidAmbientTemperatures"));
            }

            return ValidationResult.ValidResult;
        }

        private static ValidationResult Validate(LorsaRa.Products.Product product, double value, bool validateAgaintsMinAmbientProperty)
        {
            if (validateAgaintsMinAmbientProperty)
            {
                // Same rule as the CalculationData check, but the limits are read as product
                // property values.
                if (product.Value<double>(Helper.MinAmbientTemperatureProperty) >= value)
                    return new ValidationResult(false, ResourceValue<string>.GetValue("InvalidAmbientTemperatures"));
            }
            else
            {
                if (product.Value<double>(Helper.MaxAmbientTemperatureProperty) <= value)
                    return new ValidationResult(false, ResourceValue<string>.GetValue("InvalidAmbientTemperatures"));
            }

            return ValidationResult.ValidResult;
        }
    }
}
