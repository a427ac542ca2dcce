/*
 * Digits-only text box control that reuses the static filters of CustomTextBoxOnlyNumbers:
 * NumberValidationTextBox checks typed text, and CustomTextBoxOnlyNumbers.OnPaste, registered on
 * innerTextBox, checks pasted text. The text defaults to "0" and the max length property defaults
 * to 4.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InteractiveGameClientWPF.ComponentUI
{
    /// <summary>
    /// Логика взаимодействия для CustomTextBoxOnlyNumWithDisabling.xaml
    /// </summary>
    public partial class CustomTextBoxOnlyNumWithDisabling : UserControl
    {
        public static readonly DependencyProperty InnerTextBoxTextProperty =
        DependencyProperty.Register(nameof(InnerTextBoxText), typeof(string), typeof(CustomTextBoxOnlyNumWithDisabling), new PropertyMetadata("0"));

        public string InnerTextBoxText
        {
            get { return (string)GetValue(InnerTextBoxTextProperty); }
            set { SetValue(InnerTextBoxTextProperty, value); }
        }

        public static readonly DependencyProperty InnerTextBoxMaxLengthProperty =
        DependencyProperty.Register(nameof(InnerTextBoxMaxLength), typeof(int), typeof(CustomTextBoxOnlyNumWithDisabling), new PropertyMetadata(4));

        public int InnerTextBoxMaxLength
        {
            get { return (int)GetValue(InnerTextBoxMaxLengthProperty); }
            set { SetValue(InnerTextBoxMaxLengthProperty, value); }
        }

        public CustomTextBoxOnlyNumWithDisabling()
        {
            InitializeComponent();

            // Must run after InitializeComponent, because innerTextBox is created there.
            DataObject.AddPastingHandler(innerTextBox, CustomTextBoxOnlyNumbers.OnPaste);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed input when it contains any character outside
            // 0-9.
            e.Handled = CustomTextBoxOnlyNumbers.IsTextHasAnyNotNumber(e.Text);
        }
    }
}
