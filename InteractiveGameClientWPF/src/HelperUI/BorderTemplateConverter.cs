/*
 * Returns 2 when the value is a ComplexVM whose SelectingPageVM has the history menu selected, and
 * 1 otherwise, including for null; ConvertBack always returns null.
 */
using InteractiveGameClientWPF.Feature;
using System;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
  public class BorderTemplateConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ComplexVM vm = value as ComplexVM;
      return vm != null && vm.SelectingPageVM.IsHistoryMenuSelected ? 2 : 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return null; }
  }
}
