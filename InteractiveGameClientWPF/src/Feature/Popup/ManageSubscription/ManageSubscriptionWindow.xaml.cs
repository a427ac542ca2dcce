/*
 * Wraps the management popup around the given view model as its DataContext. When dimming is
 * requested, it activates the main window's dim background immediately and deactivates it in the
 * Closed handler. It also registers the exit routed command via PopupHelper and makes the main
 * window its owner.
 */
using System.Windows;

namespace InteractiveGameClientWPF.Feature.Popup.ManageSubscription
{
    public partial class ManageSubscriptionWindow : Window
    {
        public ManageSubscriptionWindow(ManageSubscriptionVM vm, bool needDimBackground = true)
        {
            InitializeComponent();
            this.DataContext = vm;

            if (needDimBackground)
            {
                HelperIO.HelperSafe.RunAndLog(Service.AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.ActivateDimBackground);
                this.Closed += (object sender, System.EventArgs e) =>
                {
                    if (needDimBackground)
                       HelperIO.HelperSafe.RunAndLog(Service.AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.DeactivateDimBackground);
                };
            }

            PopupHelper.InitSystemCloseCommand(this, ManageSubscriptionVM.CmdPopupExit);
            Owner = Application.Current.MainWindow;
        }
    }
}
