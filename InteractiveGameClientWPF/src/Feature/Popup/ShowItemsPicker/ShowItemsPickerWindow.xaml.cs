/*
 * Hosts the picker's view model: the window uses it as data context, closes when the model reports
 * a choice, and asks it whether a close may go ahead. After loading its layout, it preselects the
 * model's initial items in the list; those selections pass through the selection handler into the
 * footer. It also gives the model a callback that deselects items. When dimming is requested, the
 * main background is dimmed while the window is open and restored when it closes.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data;
using InteractiveGameClientWPF.Service;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker
{
    public partial class ShowItemsPickerWindow : Window
    {
        private readonly ShowItemsPickerVM<SelectedTriggerResult> vm;

        public ShowItemsPickerWindow(ShowItemsPickerVM<SelectedTriggerResult> vm, bool isNeedDimBackground = true)
        {
            this.vm = vm;
            // OK and Cancel close the window through this callback, and that close still passes
            // through the Closing handler below.
            vm.OnChooseDone = () =>
            {
                Close();
            };

            // This call must come before the loop below, which uses listBoxTriggers.
            InitializeComponent();
            this.DataContext = vm;

            if (isNeedDimBackground)
            {
                HelperSafe.RunAndLog(AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.ActivateDimBackground);
                this.Closed += (object sender, EventArgs e) =>
                {
                    if (isNeedDimBackground)
                    {
                        HelperSafe.RunAndLog(AppSettingsProvider.GetInstance().ComplexVM.DimBackgroundVM.DeactivateDimBackground);
                    }
                };
            }

            Closing += ShowItemsPickerWindow_Closing;

            PopupHelper.InitSystemCloseCommand(this, ShowItemsPickerVM<SelectedTriggerResult>.CmdPopupExit);
            Owner = Application.Current.MainWindow;

            // Each item added to the list's selection raises SelectionChanged, which adds it to
            // the model's footer.
            foreach (var trigger in vm.DefaultSelectedItems)
            {
                listBoxTriggers.SelectedItems.Add(trigger);
            }
            vm.RemoveItemSelection = (object o) =>
            {
                listBoxTriggers.SelectedItems.Remove(o);
            };
        }

        private void ShowItemsPickerWindow_Closing(object sender, CancelEventArgs e)
        {
            // When the model returns false, the close is cancelled and the window stays open.
            e.Cancel = vm.OnClosing() == false;
        }

        private void ListBoxTriggers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vm.Triggers_SelectionChanged(sender, e);
        }
    }
}
