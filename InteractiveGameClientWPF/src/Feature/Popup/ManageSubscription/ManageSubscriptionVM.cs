/*
 * Backs the subscription management popup. Its strings are read from the localized Lang instance
 * on every property read. Its command requests a management URL for the stored GUID. A non-empty
 * URL is opened first, and then the subscription status check starts without being awaited. An
 * empty URL or an exception is logged and reported as localized text through the error callback
 * passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature.Popup.ManageSubscription
{
    /// <summary>
    /// As a DependencyObject, this instance is tied to the thread that creates it.
    /// </summary>
    public class ManageSubscriptionVM : DependencyObject
    {
        public string PopupTitle => Lang.Instance.ManageSubWindowTitle.Trans;

        public string SubscriptionDescription => Lang.Instance.SubscriptionDescription.Trans;
        public string BtnCancelSubText => Lang.Instance.BtnCancelSubText.Trans;
        public string BtnGetSubText 
        {
            get 
            {
                var action = Lang.Instance.SubGotButtonText.Trans;
                var price = Lang.Instance.SubPriceText.Trans;
                // Only the action text is wrapped in <B> tags, and the price text follows it
                // unchanged.
                var formatted = $"<B>{action}</B> {price}";
                return formatted;
            }
        }

        public static RoutedCommand CmdPopupExit { get; } = new RoutedCommand("Exit", typeof(ManageSubscriptionVM));

        private readonly Action<string> errorUI;
        public ManageSubscriptionVM(Action<string> errorUI) 
        {
            this.errorUI = errorUI;
        }

        /// <summary>
        /// A new command is built on each property read. Exceptions from the URL request or from
        /// opening the URL are caught inside and reported through errorUI.
        /// </summary>
        public IAsyncRelayCommand CmdManageSubURL => new AsyncRelayCommand(async () => 
        {
            HelperIO.HelperLog.LogWithConsole($"ManageSubscriptionVM->CmdManageSubURL");
            try
            {
                var si = ServiceProvider.GetInstance();
                var ss = si.GetSubscriptionService();
                var uuid = AppSettingsProvider.GetInstance().CommonSettings.GUID;

                var url = await ss.GetManagementURL(uuid);
                if (string.IsNullOrEmpty(url))
                {
                    HelperIO.HelperLog.LogWithConsole($"ManageSubscriptionVM->CmdManageSubURL error: empty URL");
                    errorUI?.Invoke(Lang.Instance.EmptyManageSubURLError.Trans);
                    return;
                }
                Tools.SafeOpenUrl(url, true);
                // Here the check starts after the URL is opened, which is the reverse of the
                // purchase flow's order.
                ss.StartCheckingSubStatusTask(); // No awaiting
            }
            catch (Exception e)
            {
                HelperIO.HelperLog.LogWithConsole($"ManageSubscriptionVM->CmdManageSubURL error: {e}");
                errorUI?.Invoke(Lang.Instance.OpenSubURLError.Trans);
            }
        });
    }
}
