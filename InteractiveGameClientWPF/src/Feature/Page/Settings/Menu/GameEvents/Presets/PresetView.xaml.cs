/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature.Page.Settings.Menu.GameEvents.Presets
{
    /// <summary>
    /// Логика взаимодействия для PresetView.xaml
    /// </summary>
    public partial class PresetView : UserControl
    {
        public PresetView()
        {
            InitializeComponent();
        }
    }
}
