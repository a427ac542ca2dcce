/*
 * Text box control that accepts only ASCII digits and filters both typed input and pasted text.
 * IsTextHasAnyNotNumber and OnPaste are public static, so other controls can apply the same rules.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InteractiveGameClientWPF.ComponentUI
{
    /// <summary>
    /// Логика взаимодействия для CustomTextBoxOnlyNumbers.xaml
    /// </summary>
    public partial class CustomTextBoxOnlyNumbers : UserControl
    {
        public static readonly DependencyProperty InnerTextBoxTextProperty =
        DependencyProperty.Register(nameof(InnerTextBoxText), typeof(string), typeof(CustomTextBoxOnlyNumbers), new PropertyMetadata("0"));

        public string InnerTextBoxText
        {
            get { return (string)GetValue(InnerTextBoxTextProperty); }
            set { SetValue(InnerTextBoxTextProperty, value); }
        }

        public static readonly DependencyProperty InnerTextBoxMaxLengthProperty =
        DependencyProperty.Register(nameof(InnerTextBoxMaxLength), typeof(int), typeof(CustomTextBoxOnlyNumbers), new PropertyMetadata(4));

        public int InnerTextBoxMaxLength
        {
            get { return (int)GetValue(InnerTextBoxMaxLengthProperty); }
            set { SetValue(InnerTextBoxMaxLengthProperty, value); }
        }

        public CustomTextBoxOnlyNumbers()
        {
            InitializeComponent();

            DataObject.AddPastingHandler(innerTextBox, OnPaste);
        }

        public static bool IsTextHasAnyNotNumber(string text)
        {
            // Matches any run of characters outside 0-9, so "12a" gives true and "" gives false;
            // an empty string is therefore accepted.
            Regex regex = new Regex("[^0-9]+");
            return regex.IsMatch(text);
        }

        public static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only text pastes are filtered here; other data formats pass through unchanged.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (text == null)
                {
                    return;
                }
                var trimedStr = text.Trim();
                // Surrounding whitespace is ignored but inner characters are not: " 42 " is
                // allowed, while "4 2" cancels the whole paste.
                if (CustomTextBoxOnlyNumbers.IsTextHasAnyNotNumber(trimedStr))
                {
                    e.CancelCommand();
                }
                else
                {
                    // When trimming removed something, the paste is swapped for a new data object
                    // holding only the trimmed text, so " 42 " inserts "42" and whitespace-only
                    // text inserts nothing.
                    if (trimedStr.Length != text.Length)
                    {
                        DataObject dataObject = new DataObject();
                        dataObject.SetData(DataFormats.UnicodeText, trimedStr);
                        e.DataObject = dataObject;
                    }
                }
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = CustomTextBoxOnlyNumbers.IsTextHasAnyNotNumber(e.Text);
        }
    }
}
