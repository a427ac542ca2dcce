/*
 * View-models for extra mod install buttons. Each pairs a label text with an ITriggerAction that
 * its command runs. The two concrete subclasses add only constructors that forward to the base.
 */
namespace InteractiveGameClientWPF.Feature
{
    using Command;
    using System;
    using Service;
    using HelperUI;
    using HelperIO;
    using Pages.Settings.Menu.InstallMenu;

    public abstract class BaseModExtraInstallButtonVM
    {
        private readonly ITriggerAction trigger;
        private readonly Text buttonText;

        public BaseModExtraInstallButtonVM(Text buttonText, ITriggerAction trigger)
        {
            this.trigger = trigger;
            this.buttonText = buttonText;
        }

        public BaseModExtraInstallButtonVM(string buttonTextId, ITriggerAction trigger)
        {
            this.trigger = trigger;
            // The id is resolved to a Text through Lang once, at construction.
            this.buttonText = Lang.Instance.SafeGetExtraModButtonText(buttonTextId);
        }

        public IAsyncRelayCommand TriggerCommand
        {
            get
            {
                // A new AsyncRelayCommand is built on every get. Exceptions from the trigger are
                // logged and not rethrown.
                return new AsyncRelayCommand(
                async () =>
                {
                    HelperLog.LogConsole("TriggerCommand start");

                    try
                    {
                        await this.trigger.TriggerFromCommand();
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"BaseModExtraInstallButtonVM->TriggerCommand error: {ex}");
                    }
                });
            }
        }

        /// <summary>
        /// Trans is read on every get rather than stored.
        /// </summary>
        public string Text => buttonText.Trans;
    }

    public class ModInstallButtonWithImageVM : BaseModExtraInstallButtonVM
    {
        public ModInstallButtonWithImageVM(Text buttonText, ITriggerAction trigger) : base(buttonText, trigger)
        {
        }

        public ModInstallButtonWithImageVM(string buttonTextId, ITriggerAction trigger) : base(buttonTextId, trigger)
        {

        }
    }

    public class ModInstallButtonVM : BaseModExtraInstallButtonVM
    {
        public ModInstallButtonVM(Text buttonText, ITriggerAction trigger) : base(buttonText, trigger)
        {
        }

        public ModInstallButtonVM(string buttonTextId, ITriggerAction trigger) : base(buttonTextId, trigger)
        {

        }
    }
}
