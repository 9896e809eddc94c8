/*
 * A validation rule for one page size component: the input is converted to double and checked by
 * PageSizeWithName.ValidateSizeComponent. Any exception from either step makes the result invalid,
 * with the exception itself as the error content.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.Reports;

namespace LorsaRa.UI.WPF.Reports
{
    public class PageSizeComponentValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool valid;
            Object content = null;

            try
            {
                PageSizeWithName.ValidateSizeComponent(TypeHelper.ConvertTo<double>(value, null), null);
                valid = true;
            }
            catch (Exception e)
            {
                valid = false;
                content = e;
            }

            return new ValidationResult(valid, content);
        }
    }
}
