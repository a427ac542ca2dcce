/*
 * Shows a GetResultVM as a popup owned by the main window, closes itself when the view model
 * reports a choice, and dims the background while it is open when asked to.
 */
using System.Windows;
using System.Windows.Controls;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Service;
using HelperIO;

namespace InteractiveGameClientWPF.Feature.Popup.GetResult
{
    /// <summary>
    /// Логика взаимодействия для GetResultWindow.xaml
    /// </summary>
    public partial class GetResultWindow : Window
    {
        public GetResultWindow(GetResultVM vm, bool needDimBackground = true)
        {
            // Overwrites any earlier OnChooseDone, so a choice made through either select command
            // closes this window.
            vm.OnChooseDone = Close;

            InitializeComponent();
            this.DataContext = vm;

            if (needDimBackground)
                HelperSafe.RunAndLog(AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.ActivateDimBackground);

            PopupHelper.InitSystemCloseCommand(this, GetResultVM.CmdPopupExit);
            Owner = Application.Current.MainWindow;

            Closed += (sender, e) => 
            { 
                // Checks the same flag used for activation, so dimming is undone only when this
                // window turned it on.
                if (needDimBackground)
                    HelperSafe.RunAndLog(AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.DeactivateDimBackground); 
            };

            
            // Runs again on every size change. A custom size of zero or less leaves the container
            // as laid out.
            this.SizeChanged += (sender, e) => 
            {
                if (vm.CustomWindowWidth > 0)
                    MainContainer.Width = vm.CustomWindowWidth;
                if (vm.CustomWindowHeight > 0)
                    MainContainer.Height = vm.CustomWindowHeight;

            };
        }
    }
}
