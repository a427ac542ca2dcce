/*
 * Code-behind for PresetView; it only loads the XAML layout through InitializeComponent and adds
 * no logic.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Menu.GameEvents.Presets
{
    /// <summary>
    /// Interaction logic for PresetView.xaml
    /// </summary>
    public partial class PresetView : UserControl
    {
        public PresetView()
        {
            InitializeComponent();
        }
    }
}
