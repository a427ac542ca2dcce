/*
 * Builds the purchase popup around the given view model and sets it as the DataContext. When
 * dimming is requested, it activates the main window's dim background now and deactivates it once
 * the window closes. It registers the exit routed command through PopupHelper and makes the main
 * window its owner.
 */
using System.Windows;

namespace InteractiveGameClientWPF.Feature.Popup.GetSubscription
{
    public partial class GetSubscriptionWindow : Window
    {
        public GetSubscriptionWindow(GetSubscriptionVM vm, bool needDimBackground = true)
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

            PopupHelper.InitSystemCloseCommand(this, GetSubscriptionVM.CmdPopupExit);
            Owner = Application.Current.MainWindow;
        }
    }
}
