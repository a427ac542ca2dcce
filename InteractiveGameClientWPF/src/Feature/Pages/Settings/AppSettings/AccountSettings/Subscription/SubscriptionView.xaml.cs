/*
 * Code-behind for a user control whose constructor only loads its XAML through
 * InitializeComponent.
 */
namespace InteractiveGameClientWPF.Feature.Pages.Settings.AppSettings.AccountSettings.Subscription
{
    /// <summary>
    /// Логика взаимодействия для SubscriptionView.xaml
    /// </summary>
    public partial class SubscriptionView : System.Windows.Controls.UserControl
    {
        public SubscriptionView()
        {
            this.InitializeComponent();
        }
    }
}
