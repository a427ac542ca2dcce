/*
 * Converts an int percentage to combo box text with a "%" suffix and parses that text back to an
 * int. A wrong input type or a failed parse gives 100.
 */
using HelperIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxIntDifficultyConverterNatural : IValueConverter
    {
        /// <summary>
        /// Offered entries run from 10% to 200%, but conversion never checks this list, so 300 is
        /// shown as "300%".
        /// </summary>
        public static readonly List<string> DifficultiesListFromTenToTwoHundred = new List<string>(9)
        {
            "10%",
            "25%",
            "50%",
            "75%",
            "100%",
            "125%",
            "150%",
            "175%",
            "200%"
        };

        int DisplayedTextToIntValue(string value, int defaultValue)
        {
            try
            {
                // The "%" is removed and the rest parsed with the invariant culture, so "75%"
                // gives 75; on failure the error is logged and the default returned.
                return int.Parse(value.Replace("%", ""), CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"ComboBoxIntDifficultyConverterNatural to int error: {ex}");
                return defaultValue;
            }
        }

        string ValueToDisplayedText(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture.NumberFormat) + "%";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int valueInt)
                return ValueToDisplayedText(valueInt);
            // Non-int input returns the int 100, not the text "100%".
            return 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
                return DisplayedTextToIntValue(str, 100);
            return 100;
        }
    }
}
