/*
 * Converts between a bound value and combo box text, with virtual hooks that let subclasses change
 * the shown text and how text is turned back into an int.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxBaseIntConverter : IValueConverter
    {
        protected virtual string ValueToDisplayedText(string value) => value;

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                return ValueToDisplayedText(str);
            }
            string strVal = value.ToString() ?? "error";
            return ValueToDisplayedText(strVal);
        }

        protected virtual int DisplayedTextToIntValue(string text)
        {
            // Only digit characters are kept before converting, so "150%" gives 150 and "-5" gives
            // 5; 0 is passed as the fallback.
            return Tools.SafeConvertToInt(string.Join("", text.Where(ch => char.IsDigit(ch))), 0);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                return DisplayedTextToIntValue(str);
            }
            // Non-string input returns the string "error", not an int.
            return "error";
        }
    }
}
