/*
 * Rejects a value that is null, not a string, empty or only whitespace, using the application's
 * strErrEmpty message. Any other text passes, with no check that it is a number or lies in a
 * temperature range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace telnovel.ui.controls
{
    public class OutfallTemperatureValidationRule : ValidationRule
    {
        #region ValidationRule Members

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string strValue = value as string;
            if (String.IsNullOrWhiteSpace(strValue))
            {
                return new ValidationResult(false, System.Windows.Application.Current.Resources["strErrEmpty"] as string);
            }
            return new ValidationResult(true, null);
        }
        #endregion ValidationRule Members
    }   // class OutfallTemperatureValidationRule
}
