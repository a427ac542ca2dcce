/*
 * Yields the GameName of a GameSettingsVM's ParametersViewModel, or null when either is missing;
 * ConvertBack throws NotSupportedException, so a two-way binding would fail on update.
 */
using InteractiveGameClientWPF.Feature;
using System;
using System.Globalization;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
  public class GameParametersConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (value as GameSettingsVM)
        ?.ParametersViewModel
        ?.GameName;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
  }
}
