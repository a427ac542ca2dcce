/*
 * Converts values to strings of whole numbers that are zero or more. SafeGetNaturalNumber keeps
 * only the ASCII digits of the value's string form, so "-12.5" becomes "125" and "007" becomes
 * "7". It returns "0" when no digits remain, for example for null, or when the digits exceed the
 * Int32 range.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
  public class NaturalNumberConverter : IValueConverter
  {
    public static string SafeGetNaturalNumber(object o) {
      try {
        string text = System.Convert.ToString(o);
        StringBuilder sb = new StringBuilder();
        foreach (char ch in text) {
          if (ch >= '0' && ch <= '9') {
            sb.Append(ch);
          }
        }
        return System.Convert.ToInt32(sb.ToString()).ToString();
      }
      catch (Exception) {
        return "0";
      }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return SafeGetNaturalNumber(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Unlike Convert, this doesn't strip characters: "-5" comes back as "-5", and text that
      // can't be parsed becomes "0".
      return Tools.SafeConvertToInt(value, 0).ToString();
    }
  }
}
