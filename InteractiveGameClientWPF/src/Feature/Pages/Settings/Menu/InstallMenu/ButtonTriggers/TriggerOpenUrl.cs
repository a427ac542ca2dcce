/*
 * Button action that opens a URL, fixed at construction or produced by a delegate each time, and
 * then shows the copy-to-clipboard popup with that URL.
 */
using InteractiveGameClientWPF.Feature.Popup.Notify;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Menu.InstallMenu.ButtonTriggers
{
    class TriggerOpenUrl : ITriggerAction
    {
        private readonly string url;
        private readonly Func<string> dynamicUrl;

        public TriggerOpenUrl(string url)
        {
            this.url = url;
        }

        public TriggerOpenUrl(Func<string> dynamicUrl)
        {
            this.dynamicUrl = dynamicUrl;
        }

        /// <summary>
        /// The fixed url wins; otherwise the delegate runs on each read; with neither, the result
        /// is "".
        /// </summary>
        public string Url => url ?? dynamicUrl?.Invoke() ?? "";

        public Task TriggerFromCommand()
        {
            // Url is read twice in this method, so a delegate is called twice per trigger and both
            // calls feed different steps.
            string clipboardCopyText = Url;
            Tools.SafeOpenUrl(Url, true);
            NotifyWindow.CreateAndShow_CopyToClipboardPopup(clipboardCopyText);
            return Task.CompletedTask;
        }
    }
}
