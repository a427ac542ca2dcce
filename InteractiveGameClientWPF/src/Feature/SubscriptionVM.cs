using System;
using System.ComponentModel;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Popup.GetSubscription;
using InteractiveGameClientWPF.Feature.Popup.ManageSubscription;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// The subscription block of the account settings page. TikTok's events are read only while it
    /// is shown. It shows the subscription state and opens the window to get the subscription, or,
    /// once subscribed, the one to manage it.
    /// </summary>
    public class SubscriptionVM : INotifyPropertyChanged
    {
        private readonly Action<string> errorUI;

        public event PropertyChangedEventHandler PropertyChanged;

        public SubscriptionVM(Action<string> errorUI)
        {
            this.errorUI = errorUI;
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnSubChanged((s, isSub) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSub))));
        }

        public bool IsSubBlockShown { get; } = true;

        public bool IsSub => ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;

        public ICommand CmdShowSubscriptionWindow => new RelayCommand(o =>
        {
            if (IsSub)
                new ManageSubscriptionWindow(new ManageSubscriptionVM(errorUI)).ShowDialog();
            else
                new GetSubscriptionWindow(new GetSubscriptionVM(errorUI)).ShowDialog();
        });
    }
}
