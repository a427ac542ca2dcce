/*
 * Shows a ShowTextAnimationVM in a window owned by the main window. It can dim the app background
 * while the window is open and undims it when the window closes. The exit command is wired only
 * when the view model enables it.
 */
using System.Windows;
using System.Windows.Controls;
using AppSettingsProvider = InteractiveGameClientWPF.Service.AppSettingsProvider;


namespace InteractiveGameClientWPF.Feature.Popup.ShowTextAnimation
{
    public partial class ShowTextAnimationWindow : Window
    {
        public ShowTextAnimationWindow(ShowTextAnimationVM vm, bool needDimBackground = true)
        {
            InitializeComponent();
            DataContext = vm;
            if (needDimBackground)
            {
                HelperIO.HelperSafe.RunAndLog(
                    AppSettingsProvider
                        .GetInstance()
                        .ComplexVM
                        .DimBackgroundVM
                        .ActivateDimBackground
                );
            }
            // IsExitCommandEnabled is read once here, so later changes to it have no effect on
            // this window.
            if (vm.IsExitCommandEnabled)
            {
                PopupHelper.InitSystemCloseCommand(
                    this,
                    ShowTextAnimationVM.CmdPopupExit,
                    null
                );
            }
            Owner = Application.Current.MainWindow;
            // Uses the constructor's flag so deactivation is paired with the activation above.
            Closed += (sender, e) =>
            {
                if (needDimBackground)
                {
                    HelperIO.HelperSafe.RunAndLog(
                        AppSettingsProvider
                            .GetInstance()
                            .ComplexVM
                            .DimBackgroundVM
                            .DeactivateDimBackground
                    );
                }
            };
        }
    }
}
