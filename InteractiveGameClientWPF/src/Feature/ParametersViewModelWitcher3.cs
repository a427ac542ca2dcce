/*
 * Holds two Witcher 3 options: whether to save after an event, and an events power level picked
 * from the strings "1" to "5". They are stored as JSON in the local settings folder. The view
 * model takes no IGameInfo, so a change is only written to the file: OnChangeParameters copies
 * both values into the model, makes sure the folder exists and saves, with no update command.
 * Loading on menu open runs under the isParametersLoading guard.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelWitcher3 : GameParametersVM
    {
        // IsSaveAfterEvent property
        public static readonly DependencyProperty IsSaveAfterEventProperty =
            DependencyProperty.Register(nameof(IsSaveAfterEvent), typeof(bool), typeof(ParametersViewModelWitcher3),
                new PropertyMetadata(true, OnPropertyChanged));

        // EventsPower property
        public static readonly DependencyProperty EventsPowerProperty =
            DependencyProperty.Register(nameof(EventsPower), typeof(string), typeof(ParametersViewModelWitcher3),
                new PropertyMetadata("3", OnPropertyChanged));

        /// <summary>
        /// The five choices for EventsPower; its registered default "3" is one of them, and the
        /// value stays a string all the way to the model.
        /// </summary>
        private static readonly List<string> PowersListData = new List<string>{ "1", "2", "3", "4", "5" };

        private readonly GameParametersModel<ParametersModelWitcher3> model = new GameParametersModel<ParametersModelWitcher3>();

        /// <summary>
        /// Keeps the two property sets in OnMenuParametersSelected from writing the file back while
        /// it is being read.
        /// </summary>
        private bool isParametersLoading = false;

        public ParametersViewModelWitcher3() : base(GameNames.witcher3.ToString())
        {
        }

        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterIsSaveAfterEventText => Lang.Instance.IsSaveAfterEventParameterWitcher3.Trans;
        public string ParameterEventsPowerText => Lang.Instance.EventsPowerTextParameterWitcher3.Trans;

        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Called for changes to either IsSaveAfterEvent or EventsPower.
            if (depObj is ParametersViewModelWitcher3 model) model.OnChangeParameters();
        }

        public bool IsSaveAfterEvent
        {
            get => (bool)GetValue(IsSaveAfterEventProperty);
            set => SetValue(IsSaveAfterEventProperty, value);
        }

        public string EventsPower
        {
            get => (string)GetValue(EventsPowerProperty);
            set => SetValue(EventsPowerProperty, value);
        }

        public static List<string> PowersList => PowersListData;

        // Local file
        private string GetSettingPath()
        {
            var parameterFilePath = Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
            return parameterFilePath;
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
                return;

            if (model.Parameters != null)
            {
                model.Parameters.EventsPower = EventsPower;
                // The view model's IsSaveAfterEvent is stored in the model's IsSaveOnTriggerEvent
                // field.
                model.Parameters.IsSaveOnTriggerEvent = IsSaveAfterEvent;
            }

            // Creates the local settings folder first, with any error logged, so the save has a
            // directory to write into.
            CreateLocalDirectoryIfNoExist(GameName);
            model.SaveParameters(GetSettingPath());
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                IsSaveAfterEvent = model.Parameters.IsSaveOnTriggerEvent;
                // The stored string is assigned as is, without checking it against PowersList.
                EventsPower = model.Parameters.EventsPower;
            }

            isParametersLoading = false;
        }
    }
}
