/*
 * Animates a popup's text. AnimatedMainText is a dependency property the view can bind to.
 * StartAnimation runs a background loop that rewrites it through the Dispatcher every 400 ms as
 * MainText followed by zero to three dots. StopAnimation, or a new StartAnimation, cancels the
 * current loop's token, and the loop also ends once isAnimationStarted is false.
 */
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using HelperIO;


namespace InteractiveGameClientWPF.Feature.Popup.ShowTextAnimation
{
    public class ShowTextAnimationVM : DependencyObject
    {
        public static readonly DependencyProperty AnimatedMainTextProperty = DependencyProperty.Register(
            nameof(AnimatedMainText),
            typeof(string),
            typeof(ShowTextAnimationVM),
            new PropertyMetadata(string.Empty, null)
        );

        public static RoutedCommand CmdPopupExit { get; } = new RoutedCommand(
            "Exit",
            typeof(ShowTextAnimationVM)
        );

        private readonly Text mainText;

        private readonly Text title;

        private bool isAnimationStarted;

        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Supplies fixed sample title and text so the view model can be built without arguments.
        /// </summary>
        public ShowTextAnimationVM() : this(
            Text.GenerateTextFrom("test title", "тестовое имя окна", ""),
            Text.GenerateTextFrom("test text", "тестовый текст", "") 
        ) {}

        public ShowTextAnimationVM(Text title, Text mainText)
        {
            this.title = title;
            this.mainText = mainText;
        }

        /// <summary>
        /// ShowTextAnimationWindow reads this only in its constructor, so it must be set before the
        /// window is created.
        /// </summary>
        public bool IsExitCommandEnabled { get; set; }

        public string MainText => mainText.Trans;

        public string PopupTitle => title.Trans;

        public string AnimatedMainText
        {
            get => (string)GetValue(AnimatedMainTextProperty);

            set => SetValue(AnimatedMainTextProperty, value);
        }

        public void StartAnimation()
        {
            // Cancels any loop already running so two loops never write the text at once; the new
            // token below belongs to this run only.
            StopExistTask();
            isAnimationStarted = true;
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            // Shows the text without dots at once; this is a SetValue call, so it must run on the
            // thread that owns this object.
            AnimatedMainText = MainText;

            Task.Run(async () =>
            {
                try
                {
                    string suffix = "";
                    while (isAnimationStarted && !token.IsCancellationRequested)
                    {
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // Checked again on the UI thread because StopAnimation may run between
                            // the loop check and this callback, which would otherwise put dots
                            // back after stopping.
                            if (isAnimationStarted && !token.IsCancellationRequested)
                            {
                                AnimatedMainText = MainText + suffix;
                            }
                        });
                        // Cycles the suffix from empty to one, two and three dots, then back to
                        // empty once its length reaches 3.
                        suffix = suffix.Length >= 3 ? "" : suffix + ".";
                        await Task.Delay(400);
                    }
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"path animation error: {e}");
                }
            }, token);
        }

        public void StopAnimation()
        {
            isAnimationStarted = false;
            StopExistTask();
        }

        private void StopExistTask()
        {
            try
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource = null;
                }
            }
            catch (Exception e)
            {
                cancellationTokenSource = null;
                HelperLog.Log($"StopExistTask error: {e}");
            }
        }
    }
}
