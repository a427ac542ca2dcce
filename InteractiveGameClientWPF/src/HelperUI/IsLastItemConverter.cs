/*
 * Reports whether an item container is the last item of its ItemsControl by comparing the
 * container's index with the item count.
 */
using HelperIO;
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace InteractiveGameClientWPF.HelperUI
{
    public class IsLastItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is System.Windows.DependencyObject item))
            {
                HelperLog.LogWithConsole($"IsLastItemConverter item is not DependencyObject");
                return false;
            }

            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            if (itemsControl == null)
                return false;

            // With 3 items, only index 2 gives true; an unknown container gives -1, which is false
            // unless the control has no items.
            return ((itemsControl.ItemContainerGenerator.IndexFromContainer(item)) == itemsControl.Items.Count - 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            HelperLog.LogWithConsole("IsLastItemConverter warning: ConvertBack happened");
            // Converting back is only logged and yields null.
            return null;
        }
    }
}
