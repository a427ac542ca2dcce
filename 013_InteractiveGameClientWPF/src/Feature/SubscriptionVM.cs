using System;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// The subscription block of the account settings page. TikTok's events are read only while it
    /// is shown.
    /// </summary>
    public class SubscriptionVM
    {
        private readonly Action<string> errorUI;

        public SubscriptionVM(Action<string> errorUI)
        {
            this.errorUI = errorUI;
        }

        public bool IsSubBlockShown { get; } = true;
    }
}
