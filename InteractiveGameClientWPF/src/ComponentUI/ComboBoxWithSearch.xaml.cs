/*
 * UserControl that opens its popup when the select button is clicked or when a mouse button event
 * reaches the trigger handler, and closes it when CmdSelectEventItem_InnerComboBox runs.
 * ItemsSource and SelectedComboBoxItemName are dependency properties, so the XAML can bind the
 * list and the chosen name through them.
 */
using InteractiveGameClientWPF.Command;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InteractiveGameClientWPF.ComponentUI
{
    /// <summary>
    /// Логика взаимодействия для ComboBoxWithSearch.xaml
    /// </summary>
    public partial class ComboBoxWithSearch : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxWithSearch));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedComboBoxItemNameProperty =
        DependencyProperty.Register(nameof(SelectedComboBoxItemName), typeof(string), typeof(ComboBoxWithSearch));

        public string SelectedComboBoxItemName
        {
            get { return (string)GetValue(SelectedComboBoxItemNameProperty); }
            set { SetValue(SelectedComboBoxItemNameProperty, value); }
        }

        public string SelectButtonText
        {
            // Read-only localized text that is read from HelperUI.Lang on each get; no change
            // notification is raised for it.
            get { return HelperUI.Lang.Instance.TikTokPicker_EventsTabSelectEvent.Trans; }
        }

        public ComboBoxWithSearch()
        {
            InitializeComponent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = true;
        }

        private void TriggerPopupMouse(object sender, MouseButtonEventArgs e)
        {
            popup.IsOpen = true;
            // Marking the event handled stops it from routing any further once the popup is open.
            e.Handled = true;
        }

        public RelayCommand CmdSelectEventItem_InnerComboBox
        {
            get
            {
                // A new RelayCommand is built on every get; it ignores its parameter and only
                // closes the popup.
                return new RelayCommand((o) =>
                {
                    popup.IsOpen = false;
                }, null);
            }
        }
    }
}
