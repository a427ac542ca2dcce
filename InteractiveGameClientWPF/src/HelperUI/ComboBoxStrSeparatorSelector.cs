/*
 * Chooses a container style for combo box items: plain string items get the separator style and
 * all other items get the base item style. Both styles are looked up from the container's
 * resources the first time they are needed and then cached. If a lookup fails, the error is logged
 * and the base selector decides.
 */
using HelperIO;
using System;
using System.Windows;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxStrSeparatorSelector : StyleSelector
    {
        public DataTemplate Separator { get; set; }

        private readonly object locker = new object();

        private Style separatorStyle;
        private Style defaultStyle;

        /// <summary>
        /// Each style is fetched only while its field is null. FindResource searches upward from
        /// the given element and throws when a key is missing, so the container must be able to
        /// reach both keys.
        /// </summary>
        private void InitStyles(FrameworkElement element)
        {
            if (separatorStyle == null)
            {
                lock (locker)
                    separatorStyle = element.FindResource("ComboBoxStrSeparatorItem") as Style;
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

                    return (item is string) ? separatorStyle : defaultStyle;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogConsole($"ComboBoxStrSeparatorSelector {e}");
            }

            return base.SelectStyle(item, container);
        }
    }
}
