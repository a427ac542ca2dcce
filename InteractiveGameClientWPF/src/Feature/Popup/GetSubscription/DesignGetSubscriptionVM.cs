/*
 * Returns fixed literal strings for the title and purchase button text, using the same two
 * property names as the localized purchase view model, so a view can bind either one.
 */
using System.Windows;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Feature.Popup.Notify;

namespace InteractiveGameClientWPF.Feature.Popup.GetSubscription
{
    public class DesignGetSubscriptionVM
    {
        public string PopupTitle => "test title";
        public string BtnGetSubText => "get sub";
    }
}
