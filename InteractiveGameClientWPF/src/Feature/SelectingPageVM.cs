/*
 * Holds the state of a two-tab page, event history and settings, for WPF bindings. The two button
 * labels are refreshed from Lang whenever the language-changed event fires. The select commands
 * set the two flags and SelectedMenuIndex: 1 for history, 2 for settings. The defaults, settings
 * selected with index 2, make settings the starting tab. For the history tab it finds the ListBox
 * named EventHistoryList in the window, and the ScrollViewer inside it, caching both. Any
 * exception clears both caches so the next call searches again.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InteractiveGameClientWPF.Feature
{
    public class SelectingPageVM : DependencyObject
    {
        static public readonly DependencyProperty SettingsBtnTextProperty =
            DependencyProperty.Register(nameof(SettingsBtnText), typeof(string), typeof(SelectingPageVM));
        static public readonly DependencyProperty HistoryListBtnTextProperty =
            DependencyProperty.Register(nameof(HistoryListBtnText), typeof(string), typeof(SelectingPageVM));

        static public readonly DependencyProperty IsHistoryMenuSelectedProperty =
            DependencyProperty.Register(nameof(IsHistoryMenuSelected), typeof(bool), typeof(SelectingPageVM), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true so the initial state matches SelectedMenuIndex's default of 2.
        /// </summary>
        static public readonly DependencyProperty IsSettingsMenuSelectedProperty =
            DependencyProperty.Register(nameof(IsSettingsMenuSelected), typeof(bool), typeof(SelectingPageVM), new PropertyMetadata(true));
        static public readonly DependencyProperty SelectedMenuIndexProperty =
            DependencyProperty.Register(nameof(SelectedMenuIndex), typeof(int), typeof(SelectingPageVM), new PropertyMetadata(2));

        public SelectingPageVM()
        {
            InitTranslations();
            // Labels are dependency properties, so the refresh is queued on this object's
            // Dispatcher.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnLangChanged((s, langData) =>
            {
                Dispatcher.InvokeAsync(InitTranslations);
            });
        }

        /// <summary>
        /// Only the two flags are cleared; SelectedMenuIndex is set by the calling command.
        /// </summary>
        void SetUnselectAll()
        {
            IsHistoryMenuSelected = false;
            IsSettingsMenuSelected = false;
        }

        void InitTranslations()
        {
            SettingsBtnText = Lang.Instance.BtnSettings.Trans;
            HistoryListBtnText = Lang.Instance.BtnEventList.Trans;
        }

        public string SettingsBtnText
        {
            get { return (string)GetValue(SettingsBtnTextProperty); }
            private set { SetValue(SettingsBtnTextProperty, value); }
        }
        public string HistoryListBtnText
        {
            get { return (string)GetValue(HistoryListBtnTextProperty); }
            private set { SetValue(HistoryListBtnTextProperty, value); }
        }
        public bool IsHistoryMenuSelected
        {
            get { return (bool)GetValue(IsHistoryMenuSelectedProperty); }
            set { SetValue(IsHistoryMenuSelectedProperty, value); }
        }
        public bool IsSettingsMenuSelected
        {
            get { return (bool)GetValue(IsSettingsMenuSelectedProperty); }
            set { SetValue(IsSettingsMenuSelectedProperty, value); }
        }
        public int SelectedMenuIndex
        {
            get { return (int)GetValue(SelectedMenuIndexProperty); }
            set { SetValue(SelectedMenuIndexProperty, value); }
        }


        private ListBox eventHistoryListBox;
        protected ListBox EventHistoryListBox
        {
            get
            {
                // The as-cast yields null if the name is missing or is not a ListBox. A null
                // result is not cached, so ??= tries the lookup again on the next read.
                return eventHistoryListBox ??= HookHotReload.window.FindName("EventHistoryList") as ListBox;
            }
            set
            {
                eventHistoryListBox = value;
            }
        }

        /// <summary>
        /// это по сути хак, но он работает:
        /// 1) при каждом открытии истории рекомендуется вызывать прокрут к началу
        /// 2) UI подтягивается и работает ванильная прокрутка колесиком
        /// </summary>
        public void ScrollHistoryListBoxToTop()
        {
            try
            {
                var eventHistoryList = EventHistoryListBox;
                // A null list throws here. The catch logs the error and drops both cached controls
                // so they are found again next time.
                if (eventHistoryList.Items.Count > 0)
                {
                    eventHistoryList.ScrollIntoView(eventHistoryList.Items[0]);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ScrollHistoryListBoxToTop error: {e}");
                eventHistoryScroll = null;
                eventHistoryListBox = null;
            }
        }
        private ScrollViewer eventHistoryScroll;
        protected ScrollViewer EventHistoryScroll
        {
            get
            {
                return eventHistoryScroll ??= FindEventHistoryScroll();
            }
            set
            {
                eventHistoryScroll = value;
            }
        }
        protected ScrollViewer FindEventHistoryScroll()
        {
            var eventHistoryList = EventHistoryListBox;
            // Walks down the first-child chain until it reaches a Border, then takes that Border's
            // Child as the ScrollViewer. A null list or a node with no children throws, and that
            // exception reaches the caller's catch.
            DependencyObject border = eventHistoryList;

            // Выполняем обход в цикле
            do
            {
                border = VisualTreeHelper.GetChild(border, 0);
            }
            while (border != null && !(border is Border));

            // Приводим результат к типу Border, если он найден
            Border castedBorder = border as Border;

            // Получаем ScrollViewer из свойства Child
            return castedBorder?.Child as ScrollViewer;
        }
        public bool IsHistoryScrollAtTop()
        {
            try
            {
                // Short-circuits, so the scroll viewer is only looked up while history is
                // selected. Only an offset of exactly 0 counts as the top.
                return IsHistoryMenuSelected && EventHistoryScroll.VerticalOffset == 0;
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"IsHistoryScrollAtTop error: {e}");
                eventHistoryScroll = null;
                eventHistoryListBox = null;
                return false;
            }
        }

        /// <summary>
        /// Each read creates a new command. Flags are cleared, then history is marked, the index is
        /// set to 1, and the list is scrolled to its first item.
        /// </summary>
        public RelayCommand CmdSelectHistory => new RelayCommand((o) =>
        {
            HelperLog.LogConsole("CmdSelectHistory");
            SetUnselectAll();
            IsHistoryMenuSelected = true;
            SelectedMenuIndex = 1;
            ScrollHistoryListBoxToTop();
        }, (o) => !IsHistoryMenuSelected);
        /// <summary>
        /// Clears both flags, marks settings and sets the index to 2, without touching the history
        /// list.
        /// </summary>
        public RelayCommand CmdSelectSettings => new RelayCommand((o) =>
        {
            HelperLog.LogConsole("CmdSelectSettings");
            SetUnselectAll();
            IsSettingsMenuSelected = true;
            SelectedMenuIndex = 2;
        }, (o) => !IsSettingsMenuSelected);
    }
}
