/*
 * Converts difficulty multipliers stored as strings such as "1.25" to percentage texts such as
 * "125%" and back, through two fixed lookup tables. Unknown input and non-string values fall back
 * to "100%" or "1".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxDifficultyConverterOneBased : IValueConverter
    {
        public static readonly string DefaultDifficultyText = "100%";
        public static readonly string DefaultDifficultyValue = "1";
        public static readonly int DefaultDifficultyValueInt = 1;
        /// <summary>
        /// Combo box entries from 25% to 200%; they match the keys of toValue and the values of
        /// toText.
        /// </summary>
        public static readonly List<string> DifficultiesList = new List<string>(8) {"25%", "50%", "75%", "100%", "125%", "150%", "175%", "200%"};

        /// <summary>
        /// Keys must equal the shown text exactly, so any text missing here converts back to "1".
        /// </summary>
        readonly Dictionary<string, string> toValue = new Dictionary<string, string>() {
            { "25%", "0.25" },
            { "50%", "0.5" },
            { "75%", "0.75" },
            { "100%", "1" },
            { "125%", "1.25" },
            { "150%", "1.5" },
            { "175%", "1.75" },
            { "200%", "2" },
        };
        /// <summary>
        /// Lookup is by exact string, so "0.50" or "1.0" are not found and show as "100%".
        /// </summary>
        readonly Dictionary<string, string> toText = new Dictionary<string, string>() {
            { "0.25", "25%" },
            { "0.5", "50%" },
            { "0.75", "75%" },
            { "1", "100%" },
            { "1.25", "125%" },
            { "1.5", "150%" },
            { "1.75", "175%" },
            { "2", "200%" },
        };

        string DisplayedTextToValue(string text)
        {
            return toValue.ContainsKey(text) ? toValue[text] : DefaultDifficultyValue;
        }

        string ValueToDisplayedText(string value)
        {
            return toText.ContainsKey(value) ? toText[value] : DefaultDifficultyText;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string valueStr)
            {
                return ValueToDisplayedText(valueStr);
            }
            return DefaultDifficultyText;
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
