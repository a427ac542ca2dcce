/*
 * A WPF Separator control that also acts as a combo box item: it always reports itself as a
 * separator and exposes Value as its string value.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxItemSeparator : Separator, IComboBoxItem, IComboBoxItem_StringValue
    {
        #region prop

        public string Value { get; set; }
        public string DisplayedName { get; set; }

        public bool IsSeparator => true;
        public bool IsSelected { get; set; }
        public string StringValue => Value;
        #endregion prop

        /// <summary>
        /// With only a name, Value and therefore StringValue stay null.
        /// </summary>
        public ComboBoxItemSeparator(string name)
        {
            DisplayedName = name;
        }

        public ComboBoxItemSeparator(string value, string name)
        {
            Value = value;
            DisplayedName = name;
        }
    }
}
