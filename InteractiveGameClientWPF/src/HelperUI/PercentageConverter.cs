/*
 * Multiplies a bound number by the converter parameter, so value 0.5 with parameter 200 gives 100,
 * and divides by the parameter on the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Tools.SafeConvertToDouble(value, 0.0) * Tools.SafeConvertToDouble(parameter, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A zero parameter divides a double by zero, giving infinity or NaN rather than an
            // exception.
            return Tools.SafeConvertToDouble(value, 0.0) /  Tools.SafeConvertToDouble(parameter, 0.0);
        }
    }
}
