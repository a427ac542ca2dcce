/*
 * Checks that a bound value, converted to an int, lies in the inclusive range Min to Max. When it
 * does not, it returns a localized error message with both bounds filled in.
 */
using HelperIO;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
    public class BindingValidationRangeInt : ValidationRule
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The conversion is given 0 as its fallback argument.
            int number = Tools.SafeConvertToInt(value, 0);
            return number >= Min && number <= Max ? ValidationResult.ValidResult : new ValidationResult(false, GetErrorText());
        }

        private string GetErrorText()
        {
            try
            {
                var text = Lang.Instance.ValidationRangeMinMaxError;
                // The %min% and %max% placeholders get invariant-culture numbers, so Min 1 and Max
                // 10 give "1" and "10".
                return text.Trans.Replace("%min%", Min.ToString(CultureInfo.InvariantCulture))
                    .Replace("%max%", Max.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"BindingValidationRangeInt GetErrorText: {e}");
                // Any exception while reading or formatting the localized text is logged and
                // replaced by this fixed message.
                return "invalid value range";
            }
        }
    }
}
