/*
 * Converts between stored difficulty values "1" to "10" and percentage labels for a combo box,
 * where each step adds 25%, so "4" is "100%". Convert maps a value to its label, and ConvertBack
 * maps a label back to its value. Null input, non-string input and unknown keys fall back to the
 * "150%" / "6" default in either direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
  public class ComboBoxDifficultyConverter : IValueConverter
  {
    public static readonly string DefaultDifficultyText = "150%";
    public static readonly string DefaultDifficultyValue = "6";

    /// <summary>
    /// Labels are in the order of values 1 to 10, so index 5 is "150%", the label for value "6".
    /// </summary>
    public static readonly List<string> DifficultiesList = new List<string>(10)
    {
      "25%", "50%", "75%", "100%","125%", "150%", "175%", "200%", "225%", "250%"
    };

    readonly Dictionary<string, string> toValue = new Dictionary<string, string>()
    {
      { "25%", "1" }, { "50%", "2" }, { "75%", "3" }, { "100%", "4" }, { "125%", "5" },
      { "150%", "6" }, { "175%", "7" }, { "200%", "8" }, { "225%", "9" }, { "250%", "10" }
    };
    readonly Dictionary<string, string> toText = new Dictionary<string, string>()
    {
      { "1", "25%" }, { "2", "50%" }, { "3", "75%" }, { "4", "100%" }, { "5", "125%" },
      { "6", "150%" }, { "7", "175%" }, { "8", "200%" }, { "9", "225%" }, { "10", "250%" }
    };

    /// <summary>
    /// Lookups are exact and case-sensitive, so " 150%" or "150 %" falls back to "6".
    /// </summary>
    private string DisplayedTextToValue(string text) { return toValue.ContainsKey(text) ? toValue[text] : DefaultDifficultyValue; }
    private string ValueToDisplayedText(string value) { return toText.ContainsKey(value) ? toText[value] : DefaultDifficultyText; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return (value as string) != null ? ValueToDisplayedText((string)value) : DefaultDifficultyText; }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return (value as string) != null ? DisplayedTextToValue((string)value) : DefaultDifficultyValue; }
  }
}
