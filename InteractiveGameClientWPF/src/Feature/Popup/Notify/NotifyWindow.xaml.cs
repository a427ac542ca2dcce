/*
 * Shows a short-lived message window pinned to the bottom-right corner of the main window and
 * closes it after a delay. The static creator closes the instance it created before, so it keeps
 * at most one popup open. The position is recomputed when the owner moves or resizes and when the
 * popup itself resizes. The close timer starts at the first activation.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System.Threading.Tasks;
using System.Windows;

namespace InteractiveGameClientWPF.Feature.Popup.Notify
{
    public partial class NotifyWindow : Window
    {
        private const int BORDER_OFFSET = 10;

        private readonly string text;
        private readonly int durationInMs;
        private bool isTimerStarted;

        // Static reference to store the last created instance
        private static NotifyWindow lastCreatedInstance;

        public NotifyWindow(string text, int durationInMs)
        {
            this.text = text;
            this.durationInMs = durationInMs;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // These owner handlers are removed in NotifyWindow_Closed, so a closed popup is no
            // longer repositioned by the main window.
            Owner.LocationChanged += Owner_LocationChanged;
            Owner.SizeChanged += Owner_SizeChanged;
            SizeChanged += NotifyWindow_SizeChanged;
            Activated += NotifyWindow_Activated;
            Closed += NotifyWindow_Closed;
        }

        private void NotifyWindow_Closed(object sender, System.EventArgs e)
        {
            Owner.LocationChanged -= Owner_LocationChanged;
            Owner.SizeChanged -= Owner_SizeChanged;
        }

        private void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if ((sender as Window) is Window window) 
                UpdatePosition(window.Left, window.Top, e.NewSize.Width, e.NewSize.Height, this.Width, this.Height);
        }

        private void Owner_LocationChanged(object sender, System.EventArgs e)
        {
            if ((sender as Window) is Window window)
                UpdatePosition(window.Left, window.Top, window.Width, window.Height, this.Width, this.Height);
        }

        public static void CreateAndShow_CopyToClipboardPopup(string msg, int durationInMs = 5000)
        {
            var txt = Lang.Instance.CopyToClipboard.Trans + ": " + msg;

            // Closing the previous popup first means repeated calls replace it rather than
            // stacking popups. The static field then points to the new window.
            lastCreatedInstance?.Close();
            lastCreatedInstance = new NotifyWindow(txt, durationInMs);
            lastCreatedInstance.Show();
        }

        private void NotifyWindow_Activated(object sender, System.EventArgs e)
        {
            // Activation can fire several times. The flag makes the delay start only once, from
            // the first activation.
            if (isTimerStarted)
                return;

            isTimerStarted = true;
            Task.Run(async () => 
            { 
                await Task.Delay(durationInMs);
                // Close must run on the UI thread, so the background task marshals it through the
                // window's dispatcher.
                this.Dispatcher.Invoke(Close);
            }).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
        }

        public string MainText => text;

        private void NotifyWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window owner = Owner;
            // The popup's new size comes from the event, and the owner's current geometry is read
            // directly.
            UpdatePosition(owner.Left, owner.Top, owner.Width, owner.Height, e.NewSize.Width, e.NewSize.Height);
        }

        private void UpdatePosition(double mainLeft, double mainTop, double mainWidth, double mainHeight, double width, double height)
        {
            // Example: an owner with Left 100 and Width 800 and a popup with Width 300 gives Left
            // = 100 + 800 - 300 - 10 = 590, so the popup's right edge sits 10 units inside the
            // owner's right edge.
            this.Left = mainLeft + mainWidth - width - BORDER_OFFSET;
            this.Top = mainTop + mainHeight - height - BORDER_OFFSET;
        }
    }
}
