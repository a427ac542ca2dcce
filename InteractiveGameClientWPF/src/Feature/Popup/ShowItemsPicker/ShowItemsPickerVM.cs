/*
 * Backs a popup where the user picks items from a list; the chosen items are mirrored in a footer
 * and returned converted to results. The window forwards list selection changes to
 * Triggers_SelectionChanged, which keeps the footer collection and a selection counter in step and
 * turns edit mode on or off for trigger items. OK builds Result from the list's selected items and
 * sets a flag so that closing goes through without a question; Cancel stores a null result. In
 * every other case, closing compares the footer with the initial selection and shows a yes/no
 * dialog when they differ.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Popup.GetResult;
using InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker
{
    public class ShowItemsPickerVM<T> : DependencyObject
    {
        /// <summary>
        /// This limit caps both the initial selection copied in the constructor and how far the
        /// footer grows in Triggers_SelectionChanged.
        /// </summary>
        private const int MAX_FOOTER_ITEMS = 36;
        /// <summary>
        /// Set by OK so that OnClosing lets the window close without showing the confirmation
        /// dialog.
        /// </summary>
        private bool ignoreClosingPopup = false;

        public IItemWithImage<T>[] Items { get; set; }
        public ObservableCollection<IItemWithImage<SelectedTriggerResult>> SelectedItems { get; set; }
        public List<IItemWithImage<SelectedTriggerResult>> DefaultSelectedItems { get; set; }
        public string PopupTitle { get; set; }
        public string SaveBtnText => Lang.Instance.CommonSaveBtn.Trans;
        public string CancelBtnText => Lang.Instance.CommonCancelBtn.Trans;
        public string SelectedItemsText => Lang.Instance.TikTokPickerSelectedItemsText.Trans;

        protected int selectedCount = 0;
        /// <summary>
        /// Starts as a result holding null, the same value Cancel stores, so closing the window
        /// without OK leaves a null payload.
        /// </summary>
        public IPopupResult<T[]> Result { get; private set; } = new PopupResult<T[]>(null);

        public ShowItemsPickerVM(string title, ICollection<IItemWithImage<SelectedTriggerResult>> selectedItems)
        {
            PopupTitle = title;
            SelectedItems = new ObservableCollection<IItemWithImage<SelectedTriggerResult>>();
            // Only the first 36 of the given items are kept. The window then selects these in the
            // list, and the resulting selection-change events fill the footer, which starts empty
            // here.
            DefaultSelectedItems = selectedItems == null ? new List<IItemWithImage<SelectedTriggerResult>>() : new List<IItemWithImage<SelectedTriggerResult>>(selectedItems.Take(MAX_FOOTER_ITEMS));
            UpdateCounter(0);
        }

        private void UpdateCounter(int count)
        {
            selectedCount = count;
        }

        public void Triggers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the event does not come from a ListBox, the footer and the counter are both
            // reset to empty.
            if(e?.OriginalSource is ListBox temp)
            {
                UpdateCounter(temp.SelectedItems?.Count ?? 0);
                // New items are mirrored in the footer only while it has fewer than 36 entries,
                // but the counter above still counts every item selected in the list.
                if(e.AddedItems != null && SelectedItems.Count < MAX_FOOTER_ITEMS)
                {
                    foreach (var item in e.AddedItems)
                    {
                        if (item is IItemWithImage<SelectedTriggerResult> asTriggerResult)
                        {
                            SelectedItems.Add(asTriggerResult);
                            if (asTriggerResult is TikTokTriggerWithImage triggerWithImage)
                            {
                                // Selecting a trigger turns on its count editor; the setter
                                // ignores this for triggers that are not editable.
                                triggerWithImage.EnableEditMode = true;
                            }
                        }
                    }
                }
                if(e.RemovedItems != null)
                {
                    foreach (var item in e.RemovedItems)
                    {
                        if (item is IItemWithImage<SelectedTriggerResult> asTriggerResult)
                        {
                            // Removal runs even when the cap skipped the additions, and Remove
                            // does nothing for an item that is not in the footer.
                            SelectedItems.Remove(asTriggerResult);
                            if(asTriggerResult is TikTokTriggerWithImage triggerWithImage)
                            {
                                triggerWithImage.EnableEditMode = false;
                            }
                        }
                    }
                }
            }
            else
            {
                UpdateCounter(0);
                SelectedItems.Clear();
            }
        }

        public Action OnChooseDone { get; set; }
        public Action<object> RemoveItemSelection { get; set; }

        /// <summary>
        /// A single static command shared by all instances, which the window passes to
        /// PopupHelper.InitSystemCloseCommand.
        /// </summary>
        public static RoutedCommand CmdPopupExit { get; } = new RoutedCommand("Exit", typeof(ShowItemsPickerVM<T>));

        /// <summary>
        /// Each read builds a new command. OK is enabled only while the counter shows at least one
        /// item selected in the list.
        /// </summary>
        public RelayCommand CmdOk
        {
            get
            {
                return new RelayCommand(
                   delegate (object o)
                   {
                       HelperLog.LogWithConsole("ShowItemsPickerVM->CmdOk is triggered");
                       try
                       {
                           // The flag is set before the conversion, so the window closes without
                           // the question even if the conversion throws; in that case Result keeps
                           // its earlier value.
                           ignoreClosingPopup = true;
                           if (o is ListBox listBox)
                           {
                               // The command parameter must be the ListBox itself; any other
                               // parameter leaves Result unchanged but still closes the window.
                               Result = GetResultFromList(listBox.SelectedItems);
                           }
                       }
                       catch(Exception ex)
                       {
                           HelperLog.LogWithConsole($"ShowItemsPickerVM->CmdOk error: {ex}");
                       }
                       OnChooseDone?.Invoke();
                   },
                    (object o) => selectedCount > 0
                );
            }
        }

        /// <summary>
        /// Items that are not IItemWithImage&lt;T&gt; are logged and skipped, so the array can be
        /// shorter than the selection. A null list gives an empty array rather than null.
        /// </summary>
        private IPopupResult<T[]> GetResultFromList(IList selectedItems)
        {
            if (selectedItems == null)
            {
                return new PopupResult<T[]>(new T[0]);
            }
            var list = new List<T>();
            foreach (var item in selectedItems)
            {
                if (item is IItemWithImage<T> triggerSelect)
                {
                    list.Add(triggerSelect.ConvertToResult());
                }
                else
                {
                    HelperLog.LogWithConsole($"ShowItemsPickerVM->CmdOk invalid item type: found {item?.GetType()}");
                }
            }
            return new PopupResult<T[]>(list.ToArray());
        }

        public RelayCommand CmdCancel
        {
            get
            {
                return new RelayCommand(
                   delegate (object o)
                   {
                       HelperLog.LogWithConsole("ShowItemsPickerVM->CmdCancel is triggered");
                       Result = new PopupResult<T[]>(null);
                       OnChooseDone?.Invoke();
                   }
                );
            }
        }

        /// <summary>
        /// The parameter is the item to deselect. RemoveItemSelection, set by the window, removes
        /// it from the list's selection, and the selection-change event that follows drops it from
        /// the footer.
        /// </summary>
        public RelayCommand CmdRemoveTriggerFromFooter
        {
            get
            {
                return new RelayCommand(
                   delegate (object o)
                   {
                       HelperLog.LogWithConsole("ShowItemsPickerVM->CmdRemoveTriggerFromFooter is triggered");
                       if(o != null)
                       {
                           RemoveItemSelection?.Invoke(o);
                       }
                   }
                );
            }
        }

        /// <summary>
        /// Order does not matter in this comparison. Trace: an initial selection [A, B] against a
        /// footer [B, A] has equal counts and every initial item is found, so the result is false.
        /// An initial [A] against an empty footer has counts that differ, so the result is true.
        /// </summary>
        private bool IsTriggerChanged()
        {
            var trlsViewCheck = DefaultSelectedItems == null || DefaultSelectedItems.Count == 0;
            var footerCheck = SelectedItems == null || SelectedItems.Count == 0;

            if(trlsViewCheck && footerCheck)
            {
                return false;
            }

            if (DefaultSelectedItems.Count != SelectedItems.Count)
            {
                return true;
            }

            foreach (var item in DefaultSelectedItems)
            {
                if (!SelectedItems.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The return value tells the window whether the close may go ahead: true lets it close,
        /// false cancels it.
        /// </summary>
        public bool OnClosing()
        {
            if (ignoreClosingPopup)
            {
                return true;
            }

            if (IsTriggerChanged() == false)
            {
                return true;
            }

            var res = ShowClosingConfirmation();
            HelperLog.LogWithConsole($"ShowItemsPickerVM: chosen answer {res}");
            return res;
        }

        private bool ShowClosingConfirmation()
        {
            var resultVM = new GetResultVM(
                Lang.Instance.CommonYesBtn,
                Lang.Instance.CommonNoBtn,
                Lang.Instance.TikTokIgnoreChangesQuestion,
                Lang.Instance.TikTokIgnoreChangesTitle,
                "yes", "no"
            );
            resultVM.UseRedLeftButton = true;
            resultVM.CustomWindowWidth = 380;
            var wnd = new GetResultWindow(resultVM, false);
            wnd.ShowDialog();
            // Dismissing the dialog without choosing keeps the picker open, just as answering no
            // does.
            if (resultVM.Result.HasValue == false)
            { 
                HelperLog.LogWithConsole($"ShowItemsPickerVM->ShowClosingConfirmation: ended without choice");
                return false;
            }
            // The answer is compared with the "yes" value passed to the dialog above, so yes
            // discards the changes and lets the close go ahead.
            return resultVM.Result.GetResult() == "yes";
        }

        public RelayCommand CmdIncreaseCount
        {
            get
            {
                return new RelayCommand(
                   delegate (object o)
                   {
                       HelperLog.LogWithConsole("ShowItemsPickerVM->CmdIncreaseCount is triggered");
                       if (o is TikTokTriggerWithImage trigger)
                       {
                           // Count raises no notification by itself, so the notify call that
                           // follows is what refreshes the displayed number.
                           trigger.Count = GetNewValidCount(trigger.Count, 5);
                           trigger.RaiseCountChangedNotify();
                       }
                   }
                );
            }
        }

        public RelayCommand CmdDecreaseCount
        {
            get
            {
                return new RelayCommand(
                   delegate (object o)
                   {
                       HelperLog.LogWithConsole("ShowItemsPickerVM->CmdDecreaseCount is triggered");
                       if (o is TikTokTriggerWithImage trigger)
                       {
                           trigger.Count = GetNewValidCount(trigger.Count, -5);
                           trigger.RaiseCountChangedNotify();
                       }
                   }
                );
            }
        }

        /// <summary>
        /// Steps by dx and keeps the result within 1 to 999. Traces: 1 + 5 gives 5 and then 10; 999
        /// - 5 gives 995; 3 - 5 gives 1; 997 + 5 gives 999.
        /// </summary>
        private int GetNewValidCount(int val, int dx)
        {
            var res = val + dx;
            if (res <= 0)
            {
                return 1;
            }
            if (res >= 999)
            {
                return 999;
            }
            // Stepping up from 1 jumps to dx instead of 1 + dx, so the counts fall on multiples of
            // the step: 5, 10 and so on.
            if (val == 1 && dx > 0)
            {
                return dx;
            }
            // Stepping down from 999 goes to 1000 + dx, for example 995, so the counts fall back
            // on multiples of five.
            if (val == 999 && dx < 0)
            {
                return 1000 + dx;
            }
            return res;
        }
    }
}
