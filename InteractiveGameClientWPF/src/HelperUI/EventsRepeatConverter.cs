/*
 * Decides from an item container and its IndexedEventData whether to show a repeat button. It
 * returns false for missing or wrongly typed inputs, when the data asks to hide the button, or
 * when the container has no owning ItemsControl. Otherwise it returns true only for the first 50
 * items.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class EventsRepeatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                HelperLog.LogWithConsole($"EventsRepeatConverter invalid values amount");
                return false;
            }

            if (!(values[0] is DependencyObject dependencyObject))
            {
                return false;
            }

            if (!(values[1] is IndexedEventData indexedEventData))
            {
                HelperLog.LogWithConsole($"EventsRepeatConverter invalid item type");
                return false;
            }

            if (indexedEventData.EventData.HideRepeatButton)
            {
                return false;
            }

            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(dependencyObject);

            if (itemsControl == null)
            {
                return false;
            }

            // The index is zero-based, so index 49 shows the button and 50 does not; an unknown
            // container gives -1 and still shows it.
            return (itemsControl.ItemContainerGenerator.IndexFromContainer(dependencyObject)) < 50;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            HelperLog.LogConsole("EventsRepeatConverter ConvertBack");
            // Only one-way binding is supported, so converting back is logged and then throws.
            throw new NotImplementedException();
        }
    }
}
