/*
 * Code-behind for ModePickerControl; it only loads the XAML layout through InitializeComponent.
 */
using System.Windows.Controls;


namespace InteractiveGameClientWPF.Feature.Pages.Settings.ModePicker
{
    /// <summary>
    /// Interaction logic for ModePickerControl.xaml
    /// </summary>
    public partial class ModePickerControl : UserControl
    {
        public ModePickerControl()
        {
            InitializeComponent();
        }
    }
}
