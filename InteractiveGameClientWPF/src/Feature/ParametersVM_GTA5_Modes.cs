/*
 * Backs a WPF settings page for the gta5_modes game. Every editable value is a dependency
 * property, and all of them are registered with the same change callback. Editing any one copies
 * every value into the model's Parameters, saves them to the parameters path and sends an update
 * command to the game. OnMenuParametersSelected goes the other way: it loads the saved parameters
 * and pushes them into the properties, while the isParametersLoading flag suppresses the
 * save-and-send path. Floating-point model fields appear as integers scaled by 10 or 100, and goal
 * timers appear in minutes while the model keeps seconds. A list of per-event spawn counts is
 * rebuilt from the average cost preset of the selected mode, and each row reports edits back
 * through OnChangeParameters.
 */
using HelperIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.GTA5_Challenge.Data;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using ComboBoxItem_IntValue = InteractiveGameClientWPF.HelperUI.ComboBoxItem_IntValue;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Extends GameParametersVM and passes gta5_modes to its constructor. GameName,
    /// GetParametersPath and CreateLocalDirectoryIfNoExist are not declared here, so they come from
    /// the base and its ancestors.
    /// </summary>
    public class ParametersVM_GTA5_Modes : GameParametersVM
    {
        /// <summary>
        /// Owns the Parameters object that both directions work on. OnMenuParametersSelected fills
        /// it through LoadParameters and OnChangeParameters writes into it, and each checks
        /// Parameters for null before touching its fields.
        /// </summary>
        private readonly GameParametersModel<Parameters_GTA5_Modes> model;

        /// <summary>
        /// Supplies the selected mode id when spawn count rows are built, and is the target passed
        /// to SendCommandUpdateParametersInGame after each save.
        /// </summary>
        private readonly IGameInfo gameInfo;

        /// <summary>
        /// Rows of the spawn count block, one per spawn_cars event of the current preset. The list
        /// is cleared and refilled on each menu selection and read by OnChangeParameters to rebuild
        /// the spawnCount dictionary.
        /// </summary>
        public ObservableCollection<EventSpawnCountData> EventSpawnCountList { get; } = new ObservableCollection<EventSpawnCountData>();

        /// <summary>
        /// True only while OnMenuParametersSelected writes loaded values into the properties. Each
        /// of those writes fires the change callback, and without this flag every one would save
        /// and send a half-copied state.
        /// </summary>
        bool isParametersLoading = false;

        /// <summary>
        /// Only creates the concrete gta5_modes model and keeps the game info; loading happens
        /// later in OnMenuParametersSelected, not here.
        /// </summary>
        public ParametersVM_GTA5_Modes(IGameInfo info) : base(GameNames.gta5_modes.ToString())
        {
            model = new ParametersModel_GTA5_Modes();
            gameInfo = info;
        }

        /// <summary>
        /// Returns a delegate rather than the object, so callers read model.Parameters at call time
        /// and get whatever instance the latest load produced, which may be null.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters { get { return () => model.Parameters; } }

        /// <summary>
        /// Shared PropertyChangedCallback for every dependency property below. WPF calls it only
        /// when a value actually changes, so setting a property to its current value neither saves
        /// nor sends.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is ParametersVM_GTA5_Modes vm)
            {
                vm.OnChangeParameters();
            }
        }

        /// <summary>
        /// A registration with no default in PropertyMetadata starts at the type default (0 for
        /// int, false for bool, null for string) until loaded values arrive.
        /// </summary>
        public static readonly DependencyProperty Point_TextScaleProperty = DependencyProperty.Register("Point_TextScale", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Point_TargetCircleColorProperty = DependencyProperty.Register("Point_TargetCircleColor", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        
        public static readonly DependencyProperty Stats_ShowGoalProperty = DependencyProperty.Register("Stats_ShowGoal", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_ShowWinProperty = DependencyProperty.Register("Stats_ShowWin", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_ShowLoseProperty = DependencyProperty.Register("Stats_ShowLose", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_ShowTotalProperty = DependencyProperty.Register("Stats_ShowTotal", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_TextGoalProperty = DependencyProperty.Register("Stats_TextGoal", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_TextWinProperty = DependencyProperty.Register("Stats_TextWin", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_TextLoseProperty = DependencyProperty.Register("Stats_TextLose", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_TextTotalProperty = DependencyProperty.Register("Stats_TextTotal", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Stats_BlockPosYProperty = DependencyProperty.Register("Stats_BlockPosY", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        
        public static readonly DependencyProperty Zone_StayInZoneTimerInSecProperty = DependencyProperty.Register("Zone_StayInZoneTimerInSec", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Zone_TextStayInZoneProperty = DependencyProperty.Register("Zone_TextStayInZone", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Zone_TextWinnerProperty = DependencyProperty.Register("Zone_TextWinner", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Zone_BlockPosYProperty = DependencyProperty.Register("Zone_BlockPosY", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        
        public static readonly DependencyProperty Goal_GoalCountProperty = DependencyProperty.Register("Goal_GoalCount", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Goal_GoToTargetTimerInMinProperty = DependencyProperty.Register("Goal_GoToTargetTimerInMin", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Goal_TextSpeedTooLowProperty = DependencyProperty.Register("Goal_TextSpeedTooLow", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Goal_TextGoToTargetProperty = DependencyProperty.Register("Goal_TextGoToTarget", typeof(string), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty Goal_BlockPosYProperty = DependencyProperty.Register("Goal_BlockPosY", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty RoadWidthProperty = DependencyProperty.Register("RoadWidth", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty RoadLengthProperty = DependencyProperty.Register("RoadLength", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty SpawnLocationProperty = DependencyProperty.Register("SpawnLocation", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty RoadTextureProperty = DependencyProperty.Register("RoadTexture", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty WeatherProperty = DependencyProperty.Register("Weather", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty WinTimerInSecProperty = DependencyProperty.Register("WinTimerInSec", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty PlayerSpeedCoeffProperty = DependencyProperty.Register("PlayerSpeedCoeff", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty SpawnLimitProperty = DependencyProperty.Register("SpawnLimit", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty MaxVehRotInDegProperty = DependencyProperty.Register("MaxVehRotInDeg", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty ForceCoeffProperty = DependencyProperty.Register("ForceCoeff", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty SpawnHeightProperty = DependencyProperty.Register("SpawnHeight", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty RainRateProperty = DependencyProperty.Register("RainRate", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty IsContainerType1EnabledProperty = DependencyProperty.Register("IsContainerType1Enabled", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty IsContainerType2EnabledProperty = DependencyProperty.Register("IsContainerType2Enabled", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));
        /// <summary>
        /// This one and IsExtraBarriersEnabled are the only registrations that default to true,
        /// which is what the page shows before a load sets them.
        /// </summary>
        public static readonly DependencyProperty IsContainerType3EnabledProperty = DependencyProperty.Register("IsContainerType3Enabled", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(true, OnPropertyChanged));
        public static readonly DependencyProperty IsExtraBarriersEnabledProperty = DependencyProperty.Register("IsExtraBarriersEnabled", typeof(bool), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(true, OnPropertyChanged));
        public static readonly DependencyProperty BarrierIntervalProperty = DependencyProperty.Register("BarrierInterval", typeof(int), typeof(ParametersVM_GTA5_Modes), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Label properties read Lang.Instance on every get and cache nothing, so a binding refresh
        /// picks up the current translation.
        /// </summary>
        public string Stats_TitleText => Lang.Instance.MenuBlockParameters_ModeStats.Trans;
        public string Point_TitleText => Lang.Instance.MenuBlockParameters_ModePoint.Trans;
        public string Zone_TitleText => Lang.Instance.MenuBlockParameters_ModeZone.Trans;
        public string Goal_TitleText => Lang.Instance.MenuBlockParameters_ModeGoal.Trans;
        public string KOTH_TitleText => Lang.Instance.MenuBlockParameters_ModeKOTH.Trans;
        public string Point_TextScaleText => Lang.Instance.Point_TextScale.Trans;
        public string Point_TargetCircleColorText => Lang.Instance.Point_TargetCircleColor.Trans;
        public string Stats_ShowGoalText => Lang.Instance.Stats_ShowGoal.Trans;
        public string Stats_ShowWinText => Lang.Instance.Stats_ShowWin.Trans;
        public string Stats_ShowLoseText => Lang.Instance.Stats_ShowLose.Trans;
        public string Stats_ShowTotalText => Lang.Instance.Stats_ShowTotal.Trans;
        public string Stats_TextGoalText => Lang.Instance.Stats_TextGoal.Trans;
        public string Stats_TextWinText => Lang.Instance.Stats_TextWin.Trans;
        public string Stats_TextLoseText => Lang.Instance.Stats_TextLose.Trans;
        public string Stats_TextTotalText => Lang.Instance.Stats_TextTotal.Trans;
        public string Stats_BlockPosYText => Lang.Instance.Stats_BlockPosY.Trans;
        public string Zone_StayInZoneTimerInSecText => Lang.Instance.Zone_StayInZoneTimerInSec.Trans;
        public string Zone_TextStayInZoneText => Lang.Instance.Zone_TextStayInZone.Trans;
        public string Zone_TextWinnerText => Lang.Instance.Zone_TextWinner.Trans;
        public string Zone_BlockPosYText => Lang.Instance.Zone_BlockPosY.Trans;
        public string Goal_GoalCountText => Lang.Instance.Goal_GoalCount.Trans;
        public string Goal_GoToTargetTimerInMinText => Lang.Instance.Goal_GoToTargetTimerInMin.Trans;
        public string Goal_TextSpeedTooLowText => Lang.Instance.Goal_SpeedTooLow.Trans;
        public string Goal_TextGoToTargetText => Lang.Instance.Goal_TextGoToTarget.Trans;
        public string Goal_BlockPosYText => Lang.Instance.Goal_BlockPosY.Trans;
        public string RoadWidthText => Lang.Instance.RoadWidthText_GTA5_Challenge.Trans;
        public string RoadLengthText => Lang.Instance.RoadLengthText_GTA5_Challenge.Trans;
        public string SpawnLocationText => Lang.Instance.SpawnLocationText_GTA5_Challenge.Trans;
        public string RoadTextureText => Lang.Instance.RoadTextureText_GTA5_Challenge.Trans;
        public string WeatherText => Lang.Instance.WeatherText_GTA5_Challenge.Trans;
        public string WinTimerText => Lang.Instance.WinTimerText_GTA5_Challenge.Trans;
        public string PlayerSpeedCoeffText => Lang.Instance.PlayerSpeedCoeffText_GTA5_Challenge.Trans;
        public string SpawnLimitText => Lang.Instance.SpawnLimitText_GTA5_Challenge.Trans;
        public string MaxVehRotInDegText => Lang.Instance.MaxVehRotInDegText_GTA5_Challenge.Trans;
        public string ForceCoeffText => Lang.Instance.ForceCoeffText_GTA5_Challenge.Trans;
        public string SpawnHeightText => Lang.Instance.SpawnHeightText_GTA5_Challenge.Trans;
        public string RainRateText => Lang.Instance.RainRateText_GTA5_Challenge.Trans;
        public string IsContainerType1EnabledText => Lang.Instance.IsContainerType1EnabledText_GTA5_Challenge.Trans;
        public string IsContainerType2EnabledText => Lang.Instance.IsContainerType2EnabledText_GTA5_Challenge.Trans;
        public string IsContainerType3EnabledText => Lang.Instance.IsContainerType3EnabledText_GTA5_Challenge.Trans;
        public string IsExtraBarriersEnabledText => Lang.Instance.IsExtraBarriersEnabledText_GTA5_Challenge.Trans;
        public string BarrierIntervalText => Lang.Instance.BarrierIntervalText_GTA5_Challenge.Trans;
        
        public string SpawnCountBlockDescription => Lang.Instance.KOTH_SpawnCount.Trans;

        /// <summary>
        /// Shown as the model's textScale times 10, truncated. For example 1.5 shows as 15 and is
        /// saved back as 15 / 10 = 1.5.
        /// </summary>
        public int Point_TextScale
        {
            get { return (int)GetValue(Point_TextScaleProperty); }
            set { SetValue(Point_TextScaleProperty, value); }
        }
        /// <summary>
        /// Holds an ARGB integer as produced by Color.ToArgb, matching the values in
        /// Point_TargetCircleColor_AvailableColorList.
        /// </summary>
        public int Point_TargetCircleColor
        {
            get { return (int)GetValue(Point_TargetCircleColorProperty); }
            set { SetValue(Point_TargetCircleColorProperty, value); }
        }
        /// <summary>
        /// Builds a new collection on every get, so bound combo boxes receive fresh item instances
        /// each time. The item value is the ARGB integer stored in Point_TargetCircleColor; the
        /// label comes from a color text lookup by the given id.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> Point_TargetCircleColor_AvailableColorList
        {
            get
            {
                return new ObservableCollection<ComboBoxItem_IntValue>
                {
                    new ComboBoxItem_IntValue(Color.Yellow.ToArgb(), GetColorText("ffffff00")),
                    new ComboBoxItem_IntValue(Color.White.ToArgb(), GetColorText("ffffffff"))
                };
            }
        }
        /// <summary>
        /// Thin wrapper so the color list labels go through Lang.Instance.SafeGetColorText.
        /// </summary>
        private string GetColorText(string colorId) { return Lang.Instance.SafeGetColorText(colorId); }

        /// <summary>
        /// The four show flags and four texts below are copied one to one to statsSettings, with no
        /// conversion in either direction.
        /// </summary>
        public bool Stats_ShowGoal
        {
            get { return (bool)GetValue(Stats_ShowGoalProperty); }
            set { SetValue(Stats_ShowGoalProperty, value); }
        }
        public bool Stats_ShowWin
        {
            get { return (bool)GetValue(Stats_ShowWinProperty); }
            set { SetValue(Stats_ShowWinProperty, value); }
        }
        public bool Stats_ShowLose
        {
            get { return (bool)GetValue(Stats_ShowLoseProperty); }
            set { SetValue(Stats_ShowLoseProperty, value); }
        }
        public bool Stats_ShowTotal
        {
            get { return (bool)GetValue(Stats_ShowTotalProperty); }
            set { SetValue(Stats_ShowTotalProperty, value); }
        }
        public string Stats_TextGoal
        {
            get { return (string)GetValue(Stats_TextGoalProperty); }
            set { SetValue(Stats_TextGoalProperty, value); }
        }
        public string Stats_TextWin
        {
            get { return (string)GetValue(Stats_TextWinProperty); }
            set { SetValue(Stats_TextWinProperty, value); }
        }
        public string Stats_TextLose
        {
            get { return (string)GetValue(Stats_TextLoseProperty); }
            set { SetValue(Stats_TextLoseProperty, value); }
        }
        public string Stats_TextTotal
        {
            get { return (string)GetValue(Stats_TextTotalProperty); }
            set { SetValue(Stats_TextTotalProperty, value); }
        }
        /// <summary>
        /// Shown as the model's blockPosY times 100, truncated, so 0.75 shows as 75. The Zone and
        /// Goal block positions use the same scale of 100, unlike the default 10.
        /// </summary>
        public int Stats_BlockPosY
        {
            get { return (int)GetValue(Stats_BlockPosYProperty); }
            set { SetValue(Stats_BlockPosYProperty, value); }
        }
        
        /// <summary>
        /// Kept as whole seconds. Loading casts the model value to int, so a fractional stored
        /// timer loses its fraction once any property change saves it back.
        /// </summary>
        public int Zone_StayInZoneTimerInSec
        {
            get { return (int)GetValue(Zone_StayInZoneTimerInSecProperty); }
            set { SetValue(Zone_StayInZoneTimerInSecProperty, value); }
        }
        public string Zone_TextStayInZone
        {
            get { return (string)GetValue(Zone_TextStayInZoneProperty); }
            set { SetValue(Zone_TextStayInZoneProperty, value); }
        }
        public string Zone_TextWinner
        {
            get { return (string)GetValue(Zone_TextWinnerProperty); }
            set { SetValue(Zone_TextWinnerProperty, value); }
        }
        public int Zone_BlockPosY
        {
            get { return (int)GetValue(Zone_BlockPosYProperty); }
            set { SetValue(Zone_BlockPosYProperty, value); }
        }
        
        /// <summary>
        /// Copied to goalSettings unchanged in both directions.
        /// </summary>
        public int Goal_GoalCount
        {
            get { return (int)GetValue(Goal_GoalCountProperty); }
            set { SetValue(Goal_GoalCountProperty, value); }
        }
        /// <summary>
        /// Edited in whole minutes while the model keeps seconds. Saving multiplies by 60, so 5
        /// becomes 300. Loading divides by 60 and truncates, so a stored 90 seconds shows as 1
        /// minute and is saved back as 60.
        /// </summary>
        public int Goal_GoToTargetTimerInMin
        {
            get { return (int)GetValue(Goal_GoToTargetTimerInMinProperty); }
            set { SetValue(Goal_GoToTargetTimerInMinProperty, value); }
        }
        public string Goal_TextSpeedTooLow
        {
            get { return (string)GetValue(Goal_TextSpeedTooLowProperty); }
            set { SetValue(Goal_TextSpeedTooLowProperty, value); }
        }
        public string Goal_TextGoToTarget
        {
            get { return (string)GetValue(Goal_TextGoToTargetProperty); }
            set { SetValue(Goal_TextGoToTargetProperty, value); }
        }
        public int Goal_BlockPosY
        {
            get { return (int)GetValue(Goal_BlockPosYProperty); }
            set { SetValue(Goal_BlockPosYProperty, value); }
        }
        
        
        /// <summary>
        /// The road and spawn settings from here on map to top-level fields of Parameters, set by
        /// KOTH_SetParametersFromModel and read back by OnChangeParameters, without scaling unless
        /// noted.
        /// </summary>
        public int RoadWidth
        {
            get { return (int)GetValue(RoadWidthProperty); }
            set { SetValue(RoadWidthProperty, value); }
        }
        public int RoadLength
        {
            get { return (int)GetValue(RoadLengthProperty); }
            set { SetValue(RoadLengthProperty, value); }
        }
        /// <summary>
        /// Stores the value of the chosen AvailableLocationList item, 0 or 1.
        /// </summary>
        public int SpawnLocation
        {
            get { return (int)GetValue(SpawnLocationProperty); }
            set { SetValue(SpawnLocationProperty, value); }
        }
        /// <summary>
        /// Each get creates a new list. Labels come from GetLocationText with the id plus the
        /// _location suffix.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> AvailableLocationList
        {
            get
            {
                return new ObservableCollection<ComboBoxItem_IntValue>
                {
                    new ComboBoxItem_IntValue(0, GetLocationText("water")),
                    new ComboBoxItem_IntValue(1, GetLocationText("city")),
                };
            }
        }
        /// <summary>
        /// Looks the key up under GameName first and, only when that returns Tools.Error, again
        /// under the gta5_modes name, so a game-specific text wins over the shared one. If the
        /// second lookup also yields Tools.Error, that value becomes the label.
        /// </summary>
        private string GetLocationText(string locationId)
        {
            var text = Lang.Instance.SafeGetGameParameterText(GameName, locationId + "_location");
            if (text == Tools.Error)
            {
                text = Lang.Instance.SafeGetGameParameterText(GameNames.gta5_modes.ToString(), locationId + "_location");
            }
            return text;
        }
        /// <summary>
        /// Stores the value of an AvailableRoadTextureList item, 0 to 3.
        /// </summary>
        public int RoadTexture
        {
            get { return (int)GetValue(RoadTextureProperty); }
            set { SetValue(RoadTextureProperty, value); }
        }
        public ObservableCollection<ComboBoxItem_IntValue> AvailableRoadTextureList
        {
            get
            {
                return new ObservableCollection<ComboBoxItem_IntValue>
                {
                    new ComboBoxItem_IntValue(0, GetRoadTextureText("chess")),
                    new ComboBoxItem_IntValue(1, GetRoadTextureText("lines")),
                    new ComboBoxItem_IntValue(2, GetRoadTextureText("only_green")),
                    new ComboBoxItem_IntValue(3, GetRoadTextureText("only_orange")),
                };
            }
        }

        /// <summary>
        /// Same two-step lookup as GetLocationText, with the _texture suffix instead.
        /// </summary>
        private string GetRoadTextureText(string textureId)
        {
            var text = Lang.Instance.SafeGetGameParameterText(GameName, textureId + "_texture");
            if (text == Tools.Error)
            {
                text = Lang.Instance.SafeGetGameParameterText(GameNames.gta5_modes.ToString(), textureId + "_texture");
            }
            return text;
        }
        /// <summary>
        /// Stores the value of the chosen AvailableWeatherList item, which is not its position in
        /// the list.
        /// </summary>
        public int Weather
        {
            get { return (int)GetValue(WeatherProperty); }
            set { SetValue(WeatherProperty, value); }
        }
        /// <summary>
        /// Values jump from 7 to 11, so the ninth item stores 11 and the tenth 12. Code that
        /// indexes this list by Weather would pick the wrong entry.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> AvailableWeatherList
        {
            get
            {
                return new ObservableCollection<ComboBoxItem_IntValue>
                {
                    new ComboBoxItem_IntValue(0, GetWeatherText("sunny")),
                    new ComboBoxItem_IntValue(1, GetWeatherText("clear")),
                    new ComboBoxItem_IntValue(2, GetWeatherText("clouds")),
                    new ComboBoxItem_IntValue(3, GetWeatherText("smog")),
                    new ComboBoxItem_IntValue(4, GetWeatherText("foggy")),
                    new ComboBoxItem_IntValue(5, GetWeatherText("overcast")),
                    new ComboBoxItem_IntValue(6, GetWeatherText("raining")),
                    new ComboBoxItem_IntValue(7, GetWeatherText("thunderstorm")),
                    new ComboBoxItem_IntValue(11, GetWeatherText("blizzard")),
                    new ComboBoxItem_IntValue(12, GetWeatherText("snowlight")),
                };
            }
        }
        /// <summary>
        /// Same two-step lookup as GetLocationText, with the _weather suffix.
        /// </summary>
        private string GetWeatherText(string weatherId)
        {
            var text = Lang.Instance.SafeGetGameParameterText(GameName, weatherId + "_weather");
            if (text == Tools.Error)
            {
                text = Lang.Instance.SafeGetGameParameterText(GameNames.gta5_modes.ToString(), weatherId + "_weather");
            }
            return text;
        }
        /// <summary>
        /// Loaded with an int cast of the model value, which drops any fraction.
        /// </summary>
        public int WinTimerInSec
        {
            get { return (int)GetValue(WinTimerInSecProperty); }
            set { SetValue(WinTimerInSecProperty, value); }
        }
        /// <summary>
        /// Shown as the model coefficient times 100, with 150 as the top value.
        /// KOTH_SetParametersFromModel and OnChangeParameters map the stored cap of 1.499 to and
        /// from 150.
        /// </summary>
        public int PlayerSpeedCoeff
        {
            get { return (int)GetValue(PlayerSpeedCoeffProperty); }
            set { SetValue(PlayerSpeedCoeffProperty, value); }
        }
        /// <summary>
        /// Copied to and from the model without conversion.
        /// </summary>
        public int SpawnLimit
        {
            get { return (int)GetValue(SpawnLimitProperty); }
            set { SetValue(SpawnLimitProperty, value); }
        }
        /// <summary>
        /// Loaded with an int cast, so a fractional stored angle is truncated.
        /// </summary>
        public int MaxVehRotInDeg
        {
            get { return (int)GetValue(MaxVehRotInDegProperty); }
            set { SetValue(MaxVehRotInDegProperty, value); }
        }
        /// <summary>
        /// Scaled by the default 10 like Point_TextScale, so 2.5 shows as 25. SpawnHeight and
        /// RainRate below use the same scale.
        /// </summary>
        public int ForceCoeff
        {
            get { return (int)GetValue(ForceCoeffProperty); }
            set { SetValue(ForceCoeffProperty, value); }
        }
        public int SpawnHeight
        {
            get { return (int)GetValue(SpawnHeightProperty); }
            set { SetValue(SpawnHeightProperty, value); }
        }
        public int RainRate
        {
            get { return (int)GetValue(RainRateProperty); }
            set { SetValue(RainRateProperty, value); }
        }
        public bool IsContainerType1Enabled
        {
            get { return (bool)GetValue(IsContainerType1EnabledProperty); }
            set { SetValue(IsContainerType1EnabledProperty, value); }

        }
        public bool IsContainerType2Enabled
        {
            get { return (bool)GetValue(IsContainerType2EnabledProperty); }
            set { SetValue(IsContainerType2EnabledProperty, value); }

        }
        public bool IsContainerType3Enabled
        {
            get { return (bool)GetValue(IsContainerType3EnabledProperty); }
            set { SetValue(IsContainerType3EnabledProperty, value); }
        }
        public bool IsExtraBarriersEnabled
        {
            get { return (bool)GetValue(IsExtraBarriersEnabledProperty); }
            set { SetValue(IsExtraBarriersEnabledProperty, value); }
        }

        /// <summary>
        /// Copied to and from the model without conversion.
        /// </summary>
        public int BarrierInterval
        {
            get { return (int)GetValue(BarrierIntervalProperty); }
            set { SetValue(BarrierIntervalProperty, value); }
        }

        /// <summary>
        /// Writes every property into model.Parameters, then saves and notifies the game. It runs
        /// in full on each single change, so one edit rewrites the whole parameters file. The
        /// directory creation, save and send also run when Parameters is null, even though nothing
        /// was copied.
        /// </summary>
        public void OnChangeParameters()
        {
            // Skipped while loading, because OnMenuParametersSelected raises the flag around its
            // own property writes.
            if (!isParametersLoading)
            {
                if (model.Parameters != null)
                {
                    // Any null sub-settings object is created before being written to, so the
                    // assignments below cannot hit a null reference.
                    if (model.Parameters.pointSettings == null) { model.Parameters.pointSettings = new ModeSettings_PointGeneral(); }
                    if (model.Parameters.statsSettings == null) { model.Parameters.statsSettings = new ModeSettings_Stats(); }
                    if (model.Parameters.zoneSettings == null) { model.Parameters.zoneSettings = new ModeSettings_Zone(); }
                    if (model.Parameters.goalSettings == null) { model.Parameters.goalSettings = new ModeSettings_Goal(); }
                    
                    // Scaled properties are divided back here: by 10 for textScale, and by 100 for
                    // the three block positions.
                    model.Parameters.pointSettings.textScale = IntParameterValueToFloat(Point_TextScale);
                    model.Parameters.pointSettings.targetCircleColor = Point_TargetCircleColor;
                    model.Parameters.statsSettings.showGoal = Stats_ShowGoal;
                    model.Parameters.statsSettings.showWin = Stats_ShowWin;
                    model.Parameters.statsSettings.showLose = Stats_ShowLose;
                    model.Parameters.statsSettings.showTotal = Stats_ShowTotal;
                    model.Parameters.statsSettings.textGoal = Stats_TextGoal;
                    model.Parameters.statsSettings.textWin = Stats_TextWin;
                    model.Parameters.statsSettings.textLose = Stats_TextLose;
                    model.Parameters.statsSettings.textTotal = Stats_TextTotal;
                    model.Parameters.statsSettings.blockPosY = IntParameterValueToFloat(Stats_BlockPosY, 100f);
                    model.Parameters.zoneSettings.stayInZoneTimerInSec = Zone_StayInZoneTimerInSec;
                    model.Parameters.zoneSettings.textStayInZone = Zone_TextStayInZone;
                    model.Parameters.zoneSettings.textWinner = Zone_TextWinner;
                    model.Parameters.zoneSettings.blockPosY = IntParameterValueToFloat(Zone_BlockPosY, 100f);
                    model.Parameters.goalSettings.goalCount = Goal_GoalCount;
                    // Minutes back to seconds, so 3 becomes 180.
                    model.Parameters.goalSettings.goToTargetTimerInSec = Goal_GoToTargetTimerInMin * 60;
                    model.Parameters.goalSettings.textSpeedTooLow = Goal_TextSpeedTooLow;
                    model.Parameters.goalSettings.textGoToTarget = Goal_TextGoToTarget;
                    model.Parameters.goalSettings.blockPosY = IntParameterValueToFloat(Goal_BlockPosY, 100f);

                    

                    model.Parameters.roadWidth = RoadWidth;
                    model.Parameters.roadLength = RoadLength;
                    model.Parameters.spawnLocation = SpawnLocation;
                    model.Parameters.roadTexture = RoadTexture;
                    model.Parameters.weather = Weather;
                    // The UI value is divided by 100 and capped at 1.499. So 150 gives 1.5, stored
                    // as 1.499, and 200 also gives 1.499. Loading maps any stored value of 1.499
                    // or more back to 150.
                    model.Parameters.playerSpeedCoeff = Math.Min(1.499f, IntParameterValueToFloat(PlayerSpeedCoeff, 100f));
                    model.Parameters.winTimerInSec = WinTimerInSec;
                    model.Parameters.spawnLimit = SpawnLimit;
                    model.Parameters.maxVehRotInDeg = MaxVehRotInDeg;
                    // ForceCoeff, SpawnHeight and RainRate use the default divisor 10, so 25
                    // becomes 2.5.
                    model.Parameters.forceCoeff = IntParameterValueToFloat(ForceCoeff);
                    model.Parameters.spawnHeight = IntParameterValueToFloat(SpawnHeight);
                    model.Parameters.rainRate = IntParameterValueToFloat(RainRate);
                    model.Parameters.isContainerType1Enabled = IsContainerType1Enabled;
                    model.Parameters.isContainerType2Enabled = IsContainerType2Enabled;
                    model.Parameters.isContainerType3Enabled = IsContainerType3Enabled;
                    model.Parameters.isExtraBarriersEnabled = IsExtraBarriersEnabled;
                    model.Parameters.barrierInterval = BarrierInterval;
                    
                    try
                    {
                        // The dictionary is replaced, not merged, so counts for events without a
                        // row in EventSpawnCountList are dropped. Keys are the event id plus
                        // _count, and if two rows share an event id the later row's count wins.
                        model.Parameters.spawnCount = new Dictionary<string, int>();
                        foreach (var eventSpawnCountData in EventSpawnCountList)
                        {
                            var parameterCountKey = GetParameterCountKeyByEventId(eventSpawnCountData.paramEventId);
                            model.Parameters.spawnCount[parameterCountKey] = eventSpawnCountData.Count;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while rebuilding counts is only logged. The save below still
                        // runs, possibly with a partly filled dictionary.
                        HelperLog.LogWithConsole(GameName + " OnChangeParameters process count error: " + ex);
                    }
                }
                // Makes sure the game's local folder exists before SaveParameters writes into it.
                CreateLocalDirectoryIfNoExist(GameName);
                model.SaveParameters(GetParametersPath());
                // Runs after the save on every accepted change, including those that come from
                // individual spawn count rows.
                model.SendCommandUpdateParametersInGame(gameInfo);
            }
        }
        /// <summary>
        /// Loads the saved parameters and copies them into the properties. The loading flag is
        /// raised first because each property set below fires OnPropertyChanged, and it is lowered
        /// at the end so later user edits save again.
        /// </summary>
        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            // Replaces model.Parameters from the file at GetParametersPath, the same path
            // OnChangeParameters saves to.
            model.LoadParameters(GetParametersPath());
            if (model.Parameters != null)
            {
                // Default counts are filled in before KOTH_SetParametersFromModel, which reads
                // them through GetSpawnCountParameterValue for each event row.
                model.Parameters.InitDefaultSpawnCount();
                // Can run before the sub-settings null checks because it reads only top-level
                // fields and the spawn counts.
                KOTH_SetParametersFromModel();
                
                // Same null guards as in OnChangeParameters, so the reads below cannot fail on a
                // missing sub-settings object.
                if (model.Parameters.pointSettings == null) { model.Parameters.pointSettings = new ModeSettings_PointGeneral(); }
                if (model.Parameters.statsSettings == null) { model.Parameters.statsSettings = new ModeSettings_Stats(); }
                if (model.Parameters.zoneSettings == null) { model.Parameters.zoneSettings = new ModeSettings_Zone(); }
                if (model.Parameters.goalSettings == null) { model.Parameters.goalSettings = new ModeSettings_Goal(); }
                // Float fields are scaled into integer properties and truncated. A textScale of
                // 1.25 becomes 12, losing the 0.05, and a blockPosY of 0.75 becomes 75.
                Point_TextScale = FloatParameterValueToInt(model.Parameters.pointSettings.textScale);
                Point_TargetCircleColor = model.Parameters.pointSettings.targetCircleColor;
                Stats_ShowGoal = model.Parameters.statsSettings.showGoal;
                Stats_ShowWin = model.Parameters.statsSettings.showWin;
                Stats_ShowLose = model.Parameters.statsSettings.showLose;
                Stats_ShowTotal = model.Parameters.statsSettings.showTotal;
                Stats_TextGoal = model.Parameters.statsSettings.textGoal;
                Stats_TextWin = model.Parameters.statsSettings.textWin;
                Stats_TextLose = model.Parameters.statsSettings.textLose;
                Stats_TextTotal = model.Parameters.statsSettings.textTotal;
                Stats_BlockPosY = FloatParameterValueToInt(model.Parameters.statsSettings.blockPosY, 100f);
                Zone_StayInZoneTimerInSec = (int)model.Parameters.zoneSettings.stayInZoneTimerInSec;
                Zone_TextStayInZone = model.Parameters.zoneSettings.textStayInZone;
                Zone_TextWinner = model.Parameters.zoneSettings.textWinner;
                Zone_BlockPosY = FloatParameterValueToInt(model.Parameters.zoneSettings.blockPosY, 100f);
                Goal_GoalCount = model.Parameters.goalSettings.goalCount;
                // Seconds to whole minutes by truncation: 150 seconds gives 2.5, shown as 2.
                Goal_GoToTargetTimerInMin = (int)(model.Parameters.goalSettings.goToTargetTimerInSec / 60f);
                Goal_TextGoToTarget = model.Parameters.goalSettings.textGoToTarget;
                Goal_TextSpeedTooLow = model.Parameters.goalSettings.textSpeedTooLow;
                Goal_BlockPosY = FloatParameterValueToInt(model.Parameters.goalSettings.blockPosY, 100f);
            }
            // Lowered only after every property has been set; from here on any change is saved and
            // sent.
            isParametersLoading = false;
        }

        /// <summary>
        /// Copies the top-level road and spawn fields from model.Parameters into the properties and
        /// rebuilds EventSpawnCountList. Every property set here fires the change callback, so
        /// callers must have Parameters non-null and isParametersLoading raised;
        /// OnMenuParametersSelected does both.
        /// </summary>
        private void KOTH_SetParametersFromModel()
        {
            RoadWidth = model.Parameters.roadWidth;
            RoadLength = model.Parameters.roadLength;
            SpawnLocation = model.Parameters.spawnLocation;
            RoadTexture = model.Parameters.roadTexture;
            Weather = model.Parameters.weather;
            var playerSpeedCoeff = model.Parameters.playerSpeedCoeff;
            // A stored coefficient of 1.499 or more shows as 150 instead of the truncated 149, so
            // the value capped by OnChangeParameters reads as the top of the range. Below that it
            // is scaled by 100, so 1.25 shows as 125.
            PlayerSpeedCoeff = playerSpeedCoeff >= 1.499f ? 150 : FloatParameterValueToInt(playerSpeedCoeff, 100f);
            WinTimerInSec = (int)model.Parameters.winTimerInSec;
            SpawnLimit = model.Parameters.spawnLimit;
            MaxVehRotInDeg = (int)model.Parameters.maxVehRotInDeg;
            ForceCoeff = FloatParameterValueToInt(model.Parameters.forceCoeff);
            SpawnHeight = FloatParameterValueToInt(model.Parameters.spawnHeight);
            RainRate = FloatParameterValueToInt(model.Parameters.rainRate);
            IsContainerType1Enabled = model.Parameters.isContainerType1Enabled;
            IsContainerType2Enabled = model.Parameters.isContainerType2Enabled;
            IsContainerType3Enabled = model.Parameters.isContainerType3Enabled;
            IsExtraBarriersEnabled = model.Parameters.isExtraBarriersEnabled;
            BarrierInterval = model.Parameters.barrierInterval;
            
            // Cleared before refilling, so repeated menu selections do not pile up rows.
            EventSpawnCountList.Clear();
            // Rows come from the average cost preset for this game and the currently selected
            // mode, so a different mode id can produce a different set of rows.
            var modeData = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(GameName, gameInfo.GetSelectedModeId());
            // Only events in the spawn_cars group get rows, and their dictionary keys serve as the
            // event ids.
            var spawnCarsEvents = modeData.GetEvents("spawn_cars");
            foreach (var eventId in spawnCarsEvents.Keys)
            {
                // The row's parameterId is GameName, an underscore and the event id, while its
                // count is looked up by the event id plus _count.
                var parameterId = GameName + "_" + eventId;
                // A stored count outside 1 to 9999 is reset to 1 both in the model and in the row.
                var count = GetSpawnCountParameterValue(eventId);
                // Passing OnSpawnCountChanged lets each row call back into OnChangeParameters.
                var spawnCountData = new EventSpawnCountData(count, parameterId, eventId, OnSpawnCountChanged);
                EventSpawnCountList.Add(spawnCountData);
            }
        }

        /// <summary>
        /// Ignores which row changed, because OnChangeParameters rebuilds the whole spawnCount
        /// dictionary from every row.
        /// </summary>
        private void OnSpawnCountChanged(EventSpawnCountData item)
        {
            OnChangeParameters();
        }

        /// <summary>
        /// Returns the stored count for the event when it lies in 1 to 9999. Anything else, such as
        /// 0 or 10000, is written back into spawnCount as 1 and 1 is returned. The model is
        /// corrected in memory without a save.
        /// </summary>
        private int GetSpawnCountParameterValue(string eventId)
        {
            var parameterCountKey = GetParameterCountKeyByEventId(eventId);
            var modCountValue = model.Parameters.GetSpawnCount(parameterCountKey);

            if (modCountValue < 1 || modCountValue > 9999)
            {
                model.Parameters.spawnCount[parameterCountKey] = 1;
                return 1;
            }
            return modCountValue;
        }

        /// <summary>
        /// The only place that forms spawnCount keys. Loading and saving both go through it, so
        /// changing the suffix here changes both together.
        /// </summary>
        private string GetParameterCountKeyByEventId(string eventId)
        {
            return eventId + "_count";
        }

        /// <summary>
        /// Multiplies by coeff and truncates toward zero, so 1.57 with the default 10 gives 15, and
        /// -1.25 gives -12 rather than -13.
        /// </summary>
        private int FloatParameterValueToInt(float val, float coeff = 10) { return (int)(val * coeff); }
        /// <summary>
        /// Divides by coeff in float arithmetic, so 15 becomes 1.5. The pair round-trips exactly
        /// only for values already on the 1/coeff grid: 1.5 survives, while 1.57 comes back as 1.5.
        /// </summary>
        private float IntParameterValueToFloat(int val, float coeff = 10) { return val / coeff; }
    }
}
