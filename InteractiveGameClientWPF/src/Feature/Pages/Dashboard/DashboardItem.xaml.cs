/*
 * A clickable dashboard tile that shows a title and a stats text. Its three dependency properties
 * share one static callback, which calls the instance OnPropertyChanged to copy every value into
 * the named child elements and to switch between the stats text and a placeholder. A click flips
 * ShowStats and reports the new state, with StatType, to the dashboard view model taken from
 * AppSettingsProvider.
 */
using System.Windows;
using System.Windows.Controls;
using HelperIO;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature.Pages.Dashboard
{
    /// <summary>
    /// Логика взаимодействия для DashboardItem.xaml
    /// </summary>
    public partial class DashboardItem : UserControl
    {
        #region StaticProperties

        /// <summary>
        /// The callback fires only when a value changes, so these defaults are not copied into the
        /// child elements until some property is set.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(nameof(TitleText),
                                        typeof(string),
                                        typeof(DashboardItem),
                                        new( defaultValue: "title",
                                            OnPropertyChanged));

        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register(nameof(MainText),
                                        typeof(string),
                                        typeof(DashboardItem),
                                        new(defaultValue: "text",
                                            OnPropertyChanged));

        public static readonly DependencyProperty ShowStatsProperty =
            DependencyProperty.Register(nameof(ShowStats),
                                        typeof(bool),
                                        typeof(DashboardItem),
                                        new(defaultValue: true,
                                            OnPropertyChanged));

        #endregion StaticProperties

        public DashboardItem()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Setting ShowStats runs the property callback first, so the tile is redrawn before
            // the view model is told.
            ShowStats = !ShowStats;
            AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.SetShowStats(
                                new ShowStatsData
                                {
                                    EventType = StatType,
                                    Show = ShowStats
                                });
        }

        protected static void OnPropertyChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            if (d is DashboardItem dashboardItem)
            {
                HelperLog.LogConsole("DashboardItem->OnPropertyChanged " + e.Property.Name);
                // Redraws every field whichever property changed, so one handler serves all three.
                dashboardItem.OnPropertyChanged();
            }
        }

        public void OnPropertyChanged()
        {
            mainText.Text = MainText;
            titleText.Text = TitleText;

            bool showStats = ShowStats;
            // Example: when ShowStats is false, the stats text collapses, the placeholder appears
            // and bottomRect is disabled.
            mainText.Visibility = showStats ? Visibility.Visible : Visibility.Collapsed;
            placeholderText.Visibility = showStats ? Visibility.Collapsed : Visibility.Visible;
            bottomRect.IsEnabled = showStats;
        }

        #region Properties

        public string? TitleText
        {
            get => GetValue(TitleTextProperty) as string;
            set => SetValue(TitleTextProperty, value);
        }

        public string? MainText
        {
            // Returns the stored text uppercased with the current culture, and a null value stays
            // null. For example, a stored "kills" reads as "KILLS".
            get => (GetValue(MainTextProperty) as string)?.ToUpper();
            set => SetValue(MainTextProperty, value);
        }

        public bool ShowStats
        {
            get => (bool)GetValue(ShowStatsProperty);
            set => SetValue(ShowStatsProperty, value);
        }

        /// <summary>
        /// A plain CLR property, not a dependency property: changing it causes no redraw, and it is
        /// read only when the tile is clicked.
        /// </summary>
        public ShowStatsChanged StatType { get; set; }

        #endregion Properties
    }
}
