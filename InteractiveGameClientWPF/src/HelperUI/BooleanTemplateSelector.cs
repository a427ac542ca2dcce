/*
 * Picks a data template from a boolean item: the true or false template when it is set, otherwise
 * an empty default template, which also serves any non-boolean item.
 */
namespace InteractiveGameClientWPF.HelperUI
{
    public class BooleanTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        /// <summary>
        /// Empty fallback template, so SelectTemplate never returns null.
        /// </summary>
        readonly System.Windows.DataTemplate defaultTemplate = new System.Windows.DataTemplate();
        public System.Windows.DataTemplate TemplateIfTrue { get; set; }
        public System.Windows.DataTemplate TemplateIfFalse { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item is bool itemValue)
            {
                return itemValue ? TemplateIfTrue ?? defaultTemplate : TemplateIfFalse ?? defaultTemplate;
            }

            return defaultTemplate;
        }
    }
}
