namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// The account tab of the app settings: the common settings and the subscription block.
    /// </summary>
    public class AccountSettingsVM
    {
        private readonly CommonSettingsModel settingsModel;
        private readonly SubscriptionVM subVM;

        public AccountSettingsVM(CommonSettingsModel settingsModel, SubscriptionVM subVM)
        {
            this.settingsModel = settingsModel;
            this.subVM = subVM;
        }
    }

    /// <summary>
    /// Design-time stand-in of AccountSettingsVM for the tab selector's designer data.
    /// </summary>
    public class DesignAccountSettingsVM
    {
    }
}
