/*
 * Uses the separator template for items that report themselves as separators or are Separator
 * controls, and the custom item template for every other item.
 */
using System.Windows;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxSeparatorTemplateSelector : DataTemplateSelector
    {
        #region prop

        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate CustomItemTemplate { get; set; }

        #endregion prop

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if(item is IComboBoxItem comboBoxItem)
            {
                return comboBoxItem.IsSeparator ? SeparatorTemplate : CustomItemTemplate;
            }

            // Items that do not implement IComboBoxItem fall back to a type check.
            return item is Separator ? SeparatorTemplate : CustomItemTemplate;
        }
    }
}
