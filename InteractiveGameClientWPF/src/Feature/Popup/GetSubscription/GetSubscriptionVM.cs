/*
 * Backs the subscription purchase popup. Its display strings are read from the localized Lang
 * instance each time a property is read. Its command asks the subscription service for a payment
 * URL for the stored GUID. On success it starts the status check without awaiting it, opens the
 * URL and shows a notification popup. An empty URL or a thrown exception is logged and passed as
 * localized text to the error callback given to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.Notify;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature.Popup.GetSubscription
{
    public class GetSubscriptionVM
    {
        public string PopupTitle => Lang.Instance.ManageSubWindowTitle.Trans;
        public string SubscriptionDescription => Lang.Instance.SubscriptionDescription.Trans;
        public string BtnGetSubText 
        {
            get 
            {
                var action = Lang.Instance.GetSubButtonText.Trans;
                var price = Lang.Instance.SubPriceText.Trans;
                // Only the action text goes inside <B> tags. For example, action "Get" and price
                // "$5" give "<B>Get</B> $5".
                var formatted = $"<B>{action}</B> {price}";
                return formatted;
            }
        }

        public static RoutedCommand CmdPopupExit { get; } = new RoutedCommand("Exit", typeof(GetSubscriptionVM));

        private readonly Action<string> errorUI;
        public GetSubscriptionVM(Action<string> errorUI) 
        {
            this.errorUI = errorUI;
        }

        /// <summary>
        /// The expression-bodied getter builds a new command on every read, so each binding access
        /// gets a separate instance.
        /// </summary>
        public IAsyncRelayCommand CmdGetSubURL => new AsyncRelayCommand(async () => 
        {
            HelperIO.HelperLog.LogWithConsole($"GetSubscriptionVM->CmdManageSubURL");
            try
            {
                var si = ServiceProvider.GetInstance();
                var ss = si.GetSubscriptionService();
                var uuid = AppSettingsProvider.GetInstance().CommonSettings.GUID;

                var url = await ss.GetPaymentURL(uuid);
                if (string.IsNullOrEmpty(url))
                {
                    HelperIO.HelperLog.LogWithConsole($"GetSubscriptionVM->CmdOpenSubURL error: empty URL");
                    errorUI?.Invoke(Lang.Instance.EmptyBuySubURLError.Trans);
                    return;
                }
                // The check starts only after a non-empty URL has been obtained, and before the
                // browser is opened.
                ss.StartCheckingSubStatusTask(); // No awaiting
                Tools.SafeOpenUrl(url, true);
                NotifyWindow.CreateAndShow_CopyToClipboardPopup(Lang.Instance.OpenSubURLMessage.Trans);
            }
            catch (Exception e)
            {
                HelperIO.HelperLog.LogWithConsole($"GetSubscriptionVM->CmdManageSubURL error: {e}");
                errorUI?.Invoke(Lang.Instance.OpenSubURLError.Trans);
            }
        });
    }
}
