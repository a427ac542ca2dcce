/*
 * A plain data object, not a control, that always reports itself as a combo box separator and
 * exposes Value as its string value. The one-argument constructor leaves Value null.
 */
namespace InteractiveGameClientWPF.HelperUI
{
    public class CustomComboBoxItemSeparator : IComboBoxItem, IComboBoxItem_StringValue
    {
        #region prop

        public string Value { get; set; }
        public string DisplayedName { get; set; }

        public bool IsSeparator => true;
        public bool IsSelected { get; set; }
        public string StringValue => Value;
        #endregion prop

        public CustomComboBoxItemSeparator(string name)
        {
            DisplayedName = name;
        }

        public CustomComboBoxItemSeparator(string value, string name)
        {
            Value = value;
            DisplayedName = name;
        }
    }
}
