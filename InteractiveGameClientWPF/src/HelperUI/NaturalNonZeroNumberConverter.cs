/*
 * Turns a bound value into a positive whole-number string by keeping only its digits, falling back
 * to "1".
 */
using HelperIO;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class NaturalNonZeroNumberConverter : IValueConverter
    {
        public static string SafeGetNaturalNumber(object o)
        {
            try
            {
                // Digits are joined, so "-12a3" gives 123 and "0" gives 1. No digits, or a number
                // beyond the int range, throws and yields "1".
                string nostr = System.Convert.ToString(o);
                var sb = new StringBuilder();
                foreach (char ch in nostr)
                {
                    if (ch >= '0' && ch <= '9')
                        sb.Append(ch);
                }

                int no = System.Convert.ToInt32(sb.ToString());
                if (no <= 0) no = 1;

                return no.ToString();
            }
            catch (Exception) { }

            return "1";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SafeGetNaturalNumber(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back uses the shared int conversion with fallback 1 and does not force
            // the result to be positive.
            return Tools.SafeConvertToInt(value, 1).ToString();
        }
    }
}
