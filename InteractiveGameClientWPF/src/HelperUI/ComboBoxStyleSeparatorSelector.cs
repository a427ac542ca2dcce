/*
 * Chooses a container style for combo box items: IComboBoxItem items whose IsSeparator is true get
 * the separator style, and everything else gets the base item style.
 */
using HelperIO;
using System;
using System.Windows;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxStyleSeparatorSelector : StyleSelector
    {
        private readonly object locker = new object();

        private Style separatorStyle;
        private Style defaultStyle;

        /// <summary>
        /// Styles are resolved from the first container's resources and cached in the fields. A
        /// missing resource throws, and SelectStyle catches it.
        /// </summary>
        private void InitStyles(FrameworkElement element)
        {
            if (separatorStyle == null)
            {
                lock (locker)
                    separatorStyle = element.FindResource("ComboBoxStyleSeparatorItem") as Style;
            }

            if (defaultStyle == null)
            {
                lock (locker)
                    defaultStyle = element.FindResource("ComboBoxItemBase") as Style;
            }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            try
            {
                if (container is FrameworkElement elem)
                {
                    InitStyles(elem);
                    return (item is IComboBoxItem comboBoxItem && comboBoxItem.IsSeparator) ? separatorStyle : defaultStyle;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogConsole($"ComboBoxStyleSeparatorSelector {e}");
            }

            // Reached when the container is not a FrameworkElement or a style lookup threw; the
            // base StyleSelector decides.
            return base.SelectStyle(item, container);
        }
    }
}
