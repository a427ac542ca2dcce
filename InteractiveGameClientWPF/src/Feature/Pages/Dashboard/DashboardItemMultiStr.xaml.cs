/*
 * A dashboard tile like DashboardItem, but with a title and two stats lines. Its four dependency
 * properties share one static callback that redraws the whole tile through the instance
 * OnPropertyChanged. Each line is shown only when stats are on and its text is not empty. A click
 * flips ShowStats and passes the new state, tagged with StatType, to the dashboard view model
 * taken from AppSettingsProvider.
 */
using System.Windows;
using System.Windows.Controls;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature.Pages.Dashboard
{
    /// <summary>
    /// Логика взаимодействия для DashboardItemMultiStr.xaml
    /// </summary>
    public partial class DashboardItemMultiStr : UserControl
    {
        #region StaticProperties

        /// <summary>
        /// Defaults reach the child elements only after some property changes, because the callback
        /// is not raised for default values.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(nameof(TitleText),
                                        typeof(string),
                                        typeof(DashboardItemMultiStr),
                                        new(defaultValue: "title",
                                           OnPropertyChanged));

        public static readonly DependencyProperty MainTextFirstLineProperty =
            DependencyProperty.Register(nameof(MainTextFirstLine),
                                        typeof(string),
                                        typeof(DashboardItemMultiStr),
                                        new(defaultValue: "text",
                                           OnPropertyChanged));

        public static readonly DependencyProperty MainTextSecondLineProperty =
            DependencyProperty.Register(nameof(MainTextSecondLine),
                                        typeof(string),
                                        typeof(DashboardItemMultiStr),
                                        new(defaultValue: "text",
                                           OnPropertyChanged));

        public static readonly DependencyProperty ShowStatsProperty =
            DependencyProperty.Register(nameof(ShowStats),
                                        typeof(bool),
                                        typeof(DashboardItemMultiStr),
                                        new(defaultValue: true,
                                           OnPropertyChanged));

        #endregion StaticProperties

        public DashboardItemMultiStr()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The setter raises the property callback, so the tile is redrawn before SetShowStats
            // is called.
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
            if (d is DashboardItemMultiStr dashboardItem)
            {
                HelperLog.LogConsole("DashboardItemMultiStr->OnPropertyChanged " + e.Property.Name);
                // Every property leads to one full redraw, so the order in which properties are
                // set does not matter.
                dashboardItem.OnPropertyChanged();
            }
        }

        public void OnPropertyChanged()
        {
            // The getters return uppercased copies, so the text blocks show uppercase even when
            // lowercase text is bound.
            string mainTextFirstLineStr = this.MainTextFirstLine;
            string mainTextSecondLineStr = this.MainTextSecondLine;
            this.mainTextFirstLine.Text = mainTextFirstLineStr;
            this.mainTextSecondLine.Text = mainTextSecondLineStr;
            titleText.Text = TitleText;

            bool showStats = ShowStats;
            // Example: with ShowStats true, a first line of "12" and an empty second line,
            // showMainText1 is true and showMainText2 is false. With ShowStats false, both are
            // false whatever the text.
            bool showMainText1 = showStats && !string.IsNullOrEmpty(mainTextFirstLineStr);
            bool showMainText2 = showStats && !string.IsNullOrEmpty(mainTextSecondLineStr);
            mainTextFirstLine.Visibility = showMainText1.ToVisibilityUI();
            mainTextSecondLine.Visibility = showMainText2.ToVisibilityUI();
            // The placeholder takes the inverse of showStats, and bottomRect is enabled only while
            // stats are shown.
            placeholderText.Visibility = showStats.ToInverseVisibilityUI();
            bottomRect.IsEnabled = showStats;
        }

        #region Properties

        public string? TitleText
        {
            get => GetValue(TitleTextProperty) as string;
            set => SetValue(TitleTextProperty, value);
        }

        public string? MainTextFirstLine
        {
            // ToUpper uses the current culture. A null value stays null, and IsNullOrEmpty then
            // hides the line.
            get => (GetValue(MainTextFirstLineProperty) as string)?.ToUpper();
            set => SetValue(MainTextFirstLineProperty, value);
        }

        public string? MainTextSecondLine
        {
            get => (GetValue(MainTextSecondLineProperty) as string)?.ToUpper();
            set => SetValue(MainTextSecondLineProperty, value);
        }

        public bool ShowStats
        {
            get => (bool)GetValue(ShowStatsProperty);
            set => SetValue(ShowStatsProperty, value);
        }

        /// <summary>
        /// Set directly rather than through a dependency property; it only labels the SetShowStats
        /// call in OnClick.
        /// </summary>
        public ShowStatsChanged StatType { get; set; }

        #endregion Properties
    }
}
