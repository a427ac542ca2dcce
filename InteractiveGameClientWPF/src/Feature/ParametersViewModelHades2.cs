/*
 * WPF view model that mirrors a game's spawn parameters as dependency properties and saves them to
 * a JSON file. Any change to one of the five properties fires OnPropertyChanged, which copies all
 * five into the model and writes the file. OnMenuParametersSelected goes the other way: it loads
 * the file and pushes values into the properties while isParametersLoading suppresses the saves.
 * The static lists supply the combo-box choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelHades2 : GameParametersVM
    {
        /// <summary>
        /// Each default equals the model default and all five share one change callback, which WPF
        /// invokes only when the effective value changes, so setting an equal value triggers no
        /// save.
        /// </summary>
        public static readonly DependencyProperty SpawnPowerProperty = DependencyProperty.Register(
            nameof(SpawnPower), typeof(string), typeof(ParametersViewModelHades2),
            new PropertyMetadata(ParametersModelHades2.DefaultSpawnPower, OnPropertyChanged));
        public static readonly DependencyProperty SpawnMaxCountProperty = DependencyProperty.Register(
            nameof(SpawnMaxCount), typeof(int), typeof(ParametersViewModelHades2),
            new PropertyMetadata(ParametersModelHades2.DefaultSpawnMaxCount, OnPropertyChanged));
        public static readonly DependencyProperty IsSpawnBalanceEnabledProperty = DependencyProperty.Register(
            nameof(IsSpawnBalanceEnabled), typeof(bool), typeof(ParametersViewModelHades2),
            new PropertyMetadata(ParametersModelHades2.DefaultIsSpawnBalanceEnabled, OnPropertyChanged));
        public static readonly DependencyProperty IsEliteChanceEnabledProperty = DependencyProperty.Register(
            nameof(IsEliteChanceEnabled), typeof(bool), typeof(ParametersViewModelHades2),
            new PropertyMetadata(ParametersModelHades2.DefaultIsEliteChanceEnabled, OnPropertyChanged));
        public static readonly DependencyProperty EliteMaxChanceProperty = DependencyProperty.Register(
            nameof(EliteMaxChance), typeof(int), typeof(ParametersViewModelHades2),
            new PropertyMetadata(ParametersModelHades2.DefaultEliteMaxChance, OnPropertyChanged));

        /// <summary>
        /// Owns the parameter object that FactoryModParameters hands out and that is saved and
        /// loaded.
        /// </summary>
        private readonly GameParametersModel<ParametersModelHades2> model = new GameParametersModel<ParametersModelHades2>();

        /// <summary>
        /// True only while OnMenuParametersSelected copies loaded values into the properties.
        /// </summary>
        private bool isParametersLoading;

        public ParametersViewModelHades2() : base(GameNames.hades2.ToString())
        {
        }

        /// <summary>
        /// Returns a factory, so callers read model.Parameters at call time, including after a
        /// later load.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;
        public string SpawnPowerText => Lang.Instance.Hades2SpawnPowerTextParameter.Trans;
        public string SpawnMaxCountText => Lang.Instance.Hades2SpawnMaxCountTextParameter.Trans;
        public string IsSpawnBalanceEnabledText => Lang.Instance.Hades2IsSpawnBalanceEnabledTextParameter.Trans;
        public string IsEliteChanceEnabledText => Lang.Instance.Hades2IsEliteChanceEnabledTextParameter.Trans;
        public string EliteMaxChanceText => Lang.Instance.Hades2EliteMaxChanceTextParameter.Trans;

        private string GetSettingPath()
        {
            // The same path serves load and save.
            return System.IO.Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
        }

        /// <summary>
        /// Static because PropertyMetadata takes a static callback; it forwards to the instance
        /// whose property changed.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersViewModelHades2 vm)
            {
                vm.OnChangeParameters();
            }
        }

        public string SpawnPower
        {
            get => (string)GetValue(SpawnPowerProperty);
            set => SetValue(SpawnPowerProperty, value);
        }

        public static List<string> SpawnPowerList => ComboBoxDifficultyConverterNatural.DifficultiesList;

        public int SpawnMaxCount
        {
            get => (int)GetValue(SpawnMaxCountProperty);
            set => SetValue(SpawnMaxCountProperty, value);
        }

        /// <summary>
        /// Six choices from 20 to 70 in steps of 10, each passed through the converter's
        /// display-text function; a new list is built on every read.
        /// </summary>
        public static List<string> SpawnMaxCountList => new List<string>()
        {
            "20", "30", "40", "50", "60", "70"
        }.Select(s => ComboBoxHades2SpawnCountConverter.ValueToComponentText(s)).ToList();

        public bool IsSpawnBalanceEnabled
        {
            get => (bool)GetValue(IsSpawnBalanceEnabledProperty);
            set => SetValue(IsSpawnBalanceEnabledProperty, value);
        }

        public bool IsEliteChanceEnabled
        {
            get => (bool)GetValue(IsEliteChanceEnabledProperty);
            set => SetValue(IsEliteChanceEnabledProperty, value);
        }
        
        public int EliteMaxChance
        {
            get => (int)GetValue(EliteMaxChanceProperty);
            set => SetValue(EliteMaxChanceProperty, value);
        }

        public static List<string> EliteMaxChanceList
        {
            get
            {
                List<string> res = new List<string>();
                // Yields 19 entries: 10, 15, up to 100.
                for (int i = 10; i <= 100; i += 5) res.Add(i.ToString());
                return res;
            }
        }

        public void OnChangeParameters()
        {
            // Skipped during loading; otherwise every change rewrites the whole file.
            if (!isParametersLoading)
            {
                // All five values are copied, not just the changed one; with a null Parameters the
                // copy is skipped but SaveParameters still runs.
                if (model.Parameters != null)
                {
                    model.Parameters.SpawnPower = SpawnPower;
                    model.Parameters.SpawnMaxCount = SpawnMaxCount;
                    model.Parameters.IsSpawnBalanceEnabled = IsSpawnBalanceEnabled;
                    model.Parameters.IsEliteChanceEnabled = IsEliteChanceEnabled; 
                    model.Parameters.EliteMaxChance = EliteMaxChance;
                }

                // Makes sure the settings folder exists before writing.
                CreateLocalDirectoryIfNoExist(GameName);
                model.SaveParameters(GetSettingPath());
            }
        }

        public override void OnMenuParametersSelected()
        {
            // set isParametersLoading flag, because this DP's properties depends on other DP, that's must be updated too
            isParametersLoading = true;

            // If loading leaves Parameters null, the properties keep their current values.
            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                SpawnPower = model.Parameters.SpawnPower;
                SpawnMaxCount = model.Parameters.SpawnMaxCount;
                IsSpawnBalanceEnabled = model.Parameters.IsSpawnBalanceEnabled;
                IsEliteChanceEnabled = model.Parameters.IsEliteChanceEnabled;
                EliteMaxChance = model.Parameters.EliteMaxChance;
            }

            // Cleared only after all five assignments, so later user edits are saved again.
            isParametersLoading = false;
        }
    }
}
