/*
 * Returns fixed literal strings for the title, description and both buttons, using the same
 * property names as the localized manage-subscription view model so a view can bind either one.
 */
using System.Windows;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature.Popup.ManageSubscription
{
    public class DesignManageSubscriptionVM
    {
        public string PopupTitle => "test title";

        public string SubscriptionDescription => "Subscription extends TikTik integration. It gives random events feature and more slots for custom events.";
        public string BtnCancelSubText => "manage sub";
        public string BtnGetSubText => "get sub";
    }
}
