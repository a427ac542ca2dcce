/*
 * Pairs an int value with the name shown for it in a combo box.
 */
namespace InteractiveGameClientWPF.HelperUI
{
    public class ComboBoxItem_IntValue
    {
        public int Value { get; set; }
        public string DisplayedName { get; set; }

        public ComboBoxItem_IntValue(int val, string name)
        {
            Value = val;
            DisplayedName = name;
        }
    }
}
