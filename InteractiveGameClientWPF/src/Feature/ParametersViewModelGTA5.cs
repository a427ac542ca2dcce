/*
 * Keeps three GTA5 on/off options as bool dependency properties, in step with a settings.txt file
 * in the game's scripts folder. OnMenuParametersSelected loads the file and pushes its values into
 * the properties under the isParametersLoading guard. After that, each property change runs
 * OnChangeParameters, which copies all three values into the model, saves the file and sends an
 * update command through IGameInfo.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelGTA5 : GameParametersVM
    {
        // IsStopEventsOnDie property
        public static readonly DependencyProperty IsStopEventsOnDieProperty =
            DependencyProperty.Register(nameof(IsStopEventsOnDie), typeof(bool), typeof(ParametersViewModelGTA5),
                new PropertyMetadata(true, OnPropertyChanged));

        // IsStopEventsOnFail property
        public static readonly DependencyProperty IsStopEventsOnFailProperty =
            DependencyProperty.Register(nameof(IsStopEventsOnFail), typeof(bool), typeof(ParametersViewModelGTA5),
                new PropertyMetadata(true, OnPropertyChanged));

        // IsAlwaysShowTimers property
        public static readonly DependencyProperty IsAlwaysShowTimersProperty =
            DependencyProperty.Register(nameof(IsAlwaysShowTimers), typeof(bool), typeof(ParametersViewModelGTA5),
                new PropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// The registered defaults (stop on die and on fail on, timers off) stay in place until a
        /// load yields a non-null Parameters.
        /// </summary>
        private readonly IGameInfo gameInfo;
        private readonly GameParametersModel<ParametersModelGTA5> model = new GameParametersModel<ParametersModelGTA5>();

        /// <summary>
        /// Set only during OnMenuParametersSelected, so the property changes made while loading do
        /// not save or send anything.
        /// </summary>
        private bool isParametersLoading = false;

        public ParametersViewModelGTA5(IGameInfo info) : base(GameNames.gta5.ToString())
        {
            gameInfo = info;
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterIsStopEventsOnDieText => Lang.Instance.IsStopEventsOnDieTextParameterGTA5.Trans;

        public string ParametersIsStopEventsOnFailText => Lang.Instance.IsStopEventsOnFailTextParameterGTA5.Trans;

        public string ParametersIsAlwaysShowTimersText => Lang.Instance.IsAlwaysShowTimersTextParameterGTA5.Trans;

        public string ParametersHotkeysBlockDescription =>
            Lang.Instance.ParametersHotkeysBlockDescription.Trans;

        public string ParametersHotkeyShowTimersText =>
            Lang.Instance.HotkeyShowTimersTextGTA5.Trans;

        public string ParametersHotkeyStopEvents =>
            Lang.Instance.HotkeyStopEventsGTA5.Trans;

        public string ParametersHotkeyDeleteSpawns =>
            Lang.Instance.HotkeyDeleteSpawnsGTA5.Trans;

        /////////////////////////////////////////////////////////////
        /// Parameters
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every effective value change of any of the three properties and forwards to
            // the changed instance.
            if (depObj is ParametersViewModelGTA5 model) model.OnChangeParameters();
        }

        public bool IsStopEventsOnDie
        {
            get => (bool)GetValue(IsStopEventsOnDieProperty);
            set => SetValue(IsStopEventsOnDieProperty, value);
        }

        public bool IsStopEventsOnFail
        {
            get => (bool)GetValue(IsStopEventsOnFailProperty);
            set => SetValue(IsStopEventsOnFailProperty, value);
        }

        public bool IsAlwaysShowTimers
        {
            get => (bool)GetValue(IsAlwaysShowTimersProperty);
            set => SetValue(IsAlwaysShowTimersProperty, value);
        }
        ////
        /// Parameters
        /////////////////////////////////////////////////////////////

        private string GetSettingPath()
        {
            // The settings file sits under the game's install path in its scripts folder, not in
            // the local settings folder.
            var settingsFilePath = Path.Combine(gameInfo.GetCommonGameSettings().InstallPath, "scripts",
                "settings.txt");

            return settingsFilePath;
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
                return;

            // When Parameters is null the copy is skipped, but the save and the update command
            // still run.
            if (model.Parameters != null)
            {
                // All three values are copied on every change, not only the one that changed, so
                // the saved file holds the full current set.
                model.Parameters.IsStopEventsOnFail = IsStopEventsOnFail;
                model.Parameters.IsStopEventsOnDie = IsStopEventsOnDie;
                model.Parameters.IsAlwaysShowTimers = IsAlwaysShowTimers;
            }

            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                // Each assignment that changes a value fires OnPropertyChanged, which returns
                // early because of the flag set above.
                IsStopEventsOnDie = model.Parameters.IsStopEventsOnDie;
                IsStopEventsOnFail = model.Parameters.IsStopEventsOnFail;
                IsAlwaysShowTimers = model.Parameters.IsAlwaysShowTimers;
            }

            // The flag is cleared last, so edits made from the UI afterwards are saved and sent
            // again.
            isParametersLoading = false;
        }
    }
}
