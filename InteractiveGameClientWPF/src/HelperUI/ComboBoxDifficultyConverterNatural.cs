/*
 * Maps difficulty values stored as percentage strings such as "150" to combo box texts such as
 * "150%" and back. Anything outside the fixed list falls back to 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxDifficultyConverterNatural : IValueConverter
    {
        public static readonly string DefaultDifficultyText = "100%";
        public static readonly string DefaultDifficultyValue = "100";
        /// <summary>
        /// Allowed entries run from 25% to 250% in steps of 25, and both directions check
        /// membership against this list.
        /// </summary>
        public static readonly List<string> DifficultiesList = new List<string>(10) {"25%", "50%", "75%", "100%", "125%", "150%", "175%", "200%", "225%", "250%"};

        string ValueToDisplayedText(string value)
        {
            string text = value + "%";
            // The "%" is appended before the lookup, so "175" matches, while "175.0" or "300" show
            // as "100%".
            return DifficultiesList.IndexOf(text) == -1 ? DefaultDifficultyText : text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string valueStr)
            {
                return ValueToDisplayedText(valueStr);
            }
            return DefaultDifficultyText;
        }

        string DisplayedTextToValue(string text)
        {
            // Only listed texts lose their "%", so "225%" gives "225" and unlisted text gives
            // "100".
            return DifficultiesList.IndexOf(text) == -1 ? DefaultDifficultyValue : text.Replace("%", "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string valueStr)
            {
                return DisplayedTextToValue(valueStr);
            }
            return DefaultDifficultyValue;
        }
    }
}
