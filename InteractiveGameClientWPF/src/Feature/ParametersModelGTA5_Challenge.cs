/*
 * Holds the settings for a road challenge mode and a WPF view model that edits them.
 * ParametersModelGTA5_Challenge is the stored model: plain properties with initial values, plus a
 * SpawnCount map keyed "<event>_count" that falls back to a built-in default table and then to 1.
 * The view model mirrors each field in a dependency property, and float fields are edited as
 * scaled integers (×10, or ×100 for player speed). Any change runs OnChangeParameters, which
 * copies every value back, rebuilds SpawnCount from EventSpawnCountList, saves to disk and sends
 * an update to the game. OnMenuParametersSelected loads from disk, fills missing counts and pushes
 * the values into the properties, raising isParametersLoading so those assignments do not save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.GTA5_Challenge;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.GTA5_Challenge.Data;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using Newtonsoft.Json;
using HelperIO;


namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelGTA5_Challenge : GameParametersBase
    {
        /// <summary>
        /// The view model caps the speed it writes at this value, and shows 150 for any stored
        /// speed at or above it.
        /// </summary>
        public const float PLAYER_SPEED_MAX_COEFF = 1.499f;

        /// <summary>
        /// These initializers are the values a newly created parameters object starts with.
        /// </summary>
        public int RoadWidth { get; set; } = 9;

        public int RoadLength { get; set; } = 36;

        /// <summary>
        /// 0 and 1 match the water and city entries in AvailableLocationList.
        /// </summary>
        public int SpawnLocation { get; set; } = 0;

        /// <summary>
        /// 0–3 match AvailableRoadTextureList.
        /// </summary>
        public int RoadTexture { get; set; } = 0;

        /// <summary>
        /// This holds a weather id from AvailableWeatherList, so valid values are 0–7, 11 and 12.
        /// </summary>
        public int Weather { get; set; } = 0;

        public int BarrierInterval { get; set; } = 9;

        /// <summary>
        /// The view model edits this as an integer ×100, e.g. 1.25 is shown as 125.
        /// </summary>
        public float PlayerSpeedCoeff { get; set; } = 1.25f;

        public int WinTimerInSec { get; set; } = 10;

        public int SpawnLimit { get; set; } = 120;

        /// <summary>
        /// The view model edits whole degrees only, so a fraction is dropped when the model is
        /// loaded into it.
        /// </summary>
        public float MaxVehRotInDeg { get; set; } = 90;

        /// <summary>
        /// ForceCoeff, SpawnHeight and RainRate are edited as integers ×10, e.g. 3 is shown as 30.
        /// </summary>
        public float ForceCoeff { get; set; } = 3;

        public float SpawnHeight { get; set; } = 10;

        public float RainRate { get; set; } = 0;

        public bool IsContainerType1Enabled { get; set; } = true;

        public bool IsContainerType2Enabled { get; set; } = true;

        public bool IsContainerType3Enabled { get; set; } = true;

        public bool IsExtraBarriersEnabled { get; set; }

        /// <summary>
        /// This is null until InitDefaultSpawnCount or OnChangeParameters fills it; keys end in
        /// "_count".
        /// </summary>
        public Dictionary<string,int> SpawnCount { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so only SpawnCount carries counts in the saved file; this table is
        /// the fallback.
        /// </summary>
        [JsonIgnore]
        private readonly Dictionary<string, int> spawnDefaultCount = new Dictionary<string, int>
        {
            {"spawn_forklift_count", 3},
            {"spawn_bikes_count", 3},
            {"spawn_scooters_count", 3},
            {"spawn_quadbikes_count", 3},
            {"spawn_lawnmowers_count", 5},
            {"spawn_golfcarts_count", 5},
            {"spawn_airtug_count", 5},
            {"spawn_minicars_count", 5},
            {"spawn_trackcars_count", 10},
            {"spawn_taxi_count", 10},
            {"spawn_police_count", 10},
            {"spawn_sportscars_count", 20},
            {"spawn_tanks_count", 20},
            {"spawn_hearses_count", 20},
            {"spawn_towtrucks_count", 30},
            {"spawn_trucks_count", 30},
            {"spawn_boats_count", 30},
            {"spawn_clowncars_count", 40},
            {"spawn_hummerlimo_count", 40},
            {"spawn_semis_count", 40},
            {"spawn_mailtrucks_count", 40},
            {"spawn_buses_count", 50},
            {"spawn_taco_count", 50},
            {"spawn_bulldozers_count", 50},
            {"spawn_garbage_count", 50},
            {"spawn_lighthelis_count", 50},
            {"spawn_tractors_count", 100},
            {"spawn_mixers_count", 100},
            {"spawn_mediumhelis_count", 100},
            {"spawn_cropdusters_count", 100},
            {"spawn_dump_count", 200},
            {"spawn_containers_count", 200},
            {"spawn_drillers_count", 200},
            {"spawn_firetrucks_count", 300},
            {"spawn_monstertrucks_count", 300},
            {"spawn_sailboats_count", 300},
            {"spawn_businessjets_count", 300},
            {"spawn_tugs_count", 400},
            {"spawn_militaryhelis_count", 400},
            {"spawn_militarytrans_count", 500},
            {"spawn_blimps_count", 500},
            {"spawn_bigplanes_count", 300}
        };

        /// <summary>
        /// The lookup goes through the saved map, then the default table, then 1; e.g.
        /// "spawn_taxi_count" missing from SpawnCount gives 10, and an unknown key gives 1.
        /// </summary>
        public int GetSpawnCount(string key)
        {
            return SpawnCount != null && SpawnCount.TryGetValue(key, out int value) ? value : GetSpawnCountDefaultValue(key);
        }

        /// <summary>
        /// Defaults are added only for missing keys, so saved counts are kept and extra saved keys
        /// stay as they are.
        /// </summary>
        public void InitDefaultSpawnCount()
        {
            if (SpawnCount == null)
            {
                SpawnCount = new Dictionary<string, int>();
            }

            foreach (KeyValuePair<string, int> item in spawnDefaultCount)
            {
                if (SpawnCount.ContainsKey(item.Key) == false)
                {
                    SpawnCount[item.Key] = item.Value;
                }
            }
        }

        public int GetSpawnCountDefaultValue(string key)
        {
            // Any key outside the table gets 1.
            return spawnDefaultCount.TryGetValue(key, out int value) ? value : 1;
        }
    }

    public class ParametersViewModelGTA5_Challenge : GameParametersVM
    {
        /// <summary>
        /// Supplies the selected mode id for the spawn list and is the target of the update
        /// command.
        /// </summary>
        private readonly IGameInfo gameInfo = null;
        /// <summary>
        /// While true, OnChangeParameters returns at once, so the assignments made during loading
        /// do not save or send.
        /// </summary>
        private bool isParametersLoading = false;
        /// <summary>
        /// Its Parameters stays null until LoadParameters produces an object.
        /// </summary>
        private readonly GameParametersModel<ParametersModelGTA5_Challenge> model = new GameParametersModel<ParametersModelGTA5_Challenge>();

        /// <summary>
        /// Holds one entry per spawn event from the cost preset; SetParametersFromModel rebuilds
        /// it.
        /// </summary>
        public ObservableCollection<EventSpawnCountData> EventSpawnCountList { get; } = new ObservableCollection<EventSpawnCountData>();


        public ParametersViewModelGTA5_Challenge(IGameInfo info) : base(GameNames.gta5_challenge.ToString())
        {
            gameInfo = info;
        }

        /// <summary>
        /// The lambda reads model.Parameters on each call, so it returns the most recently loaded
        /// object, or null before any load.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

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

        public string SpawnCountBlockDescription => Lang.Instance.MenuBlockSpawnCountParameters.Trans;

        /// <summary>
        /// Shared callback for every dependency property below; WPF calls it only when a value
        /// actually changes.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var currentInstance = depObj as ParametersViewModelGTA5_Challenge;
            currentInstance?.OnChangeParameters();
        }

        /// <summary>
        /// Registered without a default value, unlike the two boolean properties that default to
        /// true.
        /// </summary>
        public static readonly DependencyProperty RoadWidthProperty
            = DependencyProperty.Register(
                "RoadWidth",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int RoadWidth
        {
            get { return (int)GetValue(RoadWidthProperty); }
            set { SetValue(RoadWidthProperty, value); }
        }

        public static readonly DependencyProperty RoadLengthProperty
            = DependencyProperty.Register(
                "RoadLength",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int RoadLength
        {
            get { return (int)GetValue(RoadLengthProperty); }
            set { SetValue(RoadLengthProperty, value); }
        }

        public static readonly DependencyProperty SpawnLocationProperty
            = DependencyProperty.Register(
                "SpawnLocation",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int SpawnLocation
        {
            get { return (int)GetValue(SpawnLocationProperty); }
            set { SetValue(SpawnLocationProperty, value); }
        }

        /// <summary>
        /// Each get builds a new collection; the ints are the values stored in SpawnLocation.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> AvailableLocationList => new ObservableCollection<ComboBoxItem_IntValue>()
        {
            new ComboBoxItem_IntValue(0, GetLocationText("water")),
            new ComboBoxItem_IntValue(1, GetLocationText("city"))
        };

        private string GetLocationText(string locationId)
        {
            // The text key is the id plus "_location", e.g. "water" gives "water_location".
            return Lang.Instance.SafeGetGameParameterText(GameName, $"{locationId}_location");
        }

        public static readonly DependencyProperty RoadTextureProperty
            = DependencyProperty.Register(
                "RoadTexture",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int RoadTexture
        {
            get { return (int)GetValue(RoadTextureProperty); }
            set { SetValue(RoadTextureProperty, value); }
        }

        /// <summary>
        /// Each get builds a new collection; ids 0–3 are stored in RoadTexture.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> AvailableRoadTextureList => new ObservableCollection<ComboBoxItem_IntValue>()
        {
            new ComboBoxItem_IntValue(0, GetRoadTextureText("chess")),
            new ComboBoxItem_IntValue(1, GetRoadTextureText("lines")),
            new ComboBoxItem_IntValue(2, GetRoadTextureText("only_green")),
            new ComboBoxItem_IntValue(3, GetRoadTextureText("only_orange"))
        };

        private string GetRoadTextureText(string textureId)
        {
            // For example, "lines" gives the key "lines_texture".
            return Lang.Instance.SafeGetGameParameterText(GameName, $"{textureId}_texture");
        }

        public static readonly DependencyProperty WeatherProperty
            = DependencyProperty.Register(
                "Weather",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int Weather
        {
            get { return (int)GetValue(WeatherProperty); }
            set { SetValue(WeatherProperty, value); }
        }

        /// <summary>
        /// The ids jump from 7 to 11, so Weather stores the id and not the list position.
        /// </summary>
        public ObservableCollection<ComboBoxItem_IntValue> AvailableWeatherList => new ObservableCollection<ComboBoxItem_IntValue>()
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
            new ComboBoxItem_IntValue(12, GetWeatherText("snowlight"))
        };

        private string GetWeatherText(string weatherId)
        {
            // For example, "foggy" gives the key "foggy_weather".
            return Lang.Instance.SafeGetGameParameterText(GameName, $"{weatherId}_weather");
        }

        public static readonly DependencyProperty WinTimerInSecProperty
            = DependencyProperty.Register(
                "WinTimerInSec",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int WinTimerInSec
        {
            get { return (int)GetValue(WinTimerInSecProperty); }
            set { SetValue(WinTimerInSecProperty, value); }
        }

        /// <summary>
        /// Registered as int: it holds the speed ×100, e.g. 125 for 1.25.
        /// </summary>
        public static readonly DependencyProperty PlayerSpeedCoeffProperty
            = DependencyProperty.Register(
                "PlayerSpeedCoeff",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int PlayerSpeedCoeff
        {
            get { return (int)GetValue(PlayerSpeedCoeffProperty); }
            set { SetValue(PlayerSpeedCoeffProperty, value); }
        }

        public static readonly DependencyProperty SpawnLimitProperty
            = DependencyProperty.Register(
                "SpawnLimit",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int SpawnLimit
        {
            get { return (int)GetValue(SpawnLimitProperty); }
            set { SetValue(SpawnLimitProperty, value); }
        }

        /// <summary>
        /// This is an int while the model field is a float, so only whole degrees pass through.
        /// </summary>
        public static readonly DependencyProperty MaxVehRotInDegProperty
            = DependencyProperty.Register(
                "MaxVehRotInDeg",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int MaxVehRotInDeg
        {
            get { return (int)GetValue(MaxVehRotInDegProperty); }
            set { SetValue(MaxVehRotInDegProperty, value); }
        }

        /// <summary>
        /// ForceCoeff, SpawnHeight and RainRate hold the model value ×10.
        /// </summary>
        public static readonly DependencyProperty ForceCoeffProperty
            = DependencyProperty.Register(
                "ForceCoeff",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int ForceCoeff
        {
            get { return (int)GetValue(ForceCoeffProperty); }
            set { SetValue(ForceCoeffProperty, value); }
        }

        public static readonly DependencyProperty SpawnHeightProperty
            = DependencyProperty.Register(
                "SpawnHeight",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int SpawnHeight
        {
            get { return (int)GetValue(SpawnHeightProperty); }
            set { SetValue(SpawnHeightProperty, value); }
        }

        public static readonly DependencyProperty RainRateProperty
            = DependencyProperty.Register(
                "RainRate",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int RainRate
        {
            get { return (int)GetValue(RainRateProperty); }
            set { SetValue(RainRateProperty, value); }
        }

        public static readonly DependencyProperty IsContainerType1EnabledProperty
            = DependencyProperty.Register(
                "IsContainerType1Enabled",
                typeof(bool),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public bool IsContainerType1Enabled
        {
            get { return (bool)GetValue(IsContainerType1EnabledProperty); }
            set { SetValue(IsContainerType1EnabledProperty, value); }
        }

        public static readonly DependencyProperty IsContainerType2EnabledProperty
            = DependencyProperty.Register(
                "IsContainerType2Enabled",
                typeof(bool),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public bool IsContainerType2Enabled
        {
            get { return (bool)GetValue(IsContainerType2EnabledProperty); }
            set { SetValue(IsContainerType2EnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to true before any load; IsExtraBarriersEnabled below does the same, while the
        /// other two flags default to false.
        /// </summary>
        public static readonly DependencyProperty IsContainerType3EnabledProperty
            = DependencyProperty.Register(
                "IsContainerType3Enabled",
                typeof(bool),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(true, OnPropertyChanged)
            );

        public bool IsContainerType3Enabled
        {
            get { return (bool)GetValue(IsContainerType3EnabledProperty); }
            set { SetValue(IsContainerType3EnabledProperty, value); }
        }

        public static readonly DependencyProperty IsExtraBarriersEnabledProperty
            = DependencyProperty.Register(
                "IsExtraBarriersEnabled",
                typeof(bool),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(true, OnPropertyChanged)
            );

        public bool IsExtraBarriersEnabled
        {
            get { return (bool)GetValue(IsExtraBarriersEnabledProperty); }
            set { SetValue(IsExtraBarriersEnabledProperty, value); }
        }

        public static readonly DependencyProperty BarrierIntervalProperty
            = DependencyProperty.Register(
                "BarrierInterval",
                typeof(int),
                typeof(ParametersViewModelGTA5_Challenge),
                new PropertyMetadata(OnPropertyChanged)
            );

        public int BarrierInterval
        {
            get => (int)GetValue(BarrierIntervalProperty);
            set => SetValue(BarrierIntervalProperty, value);
        }

        /// <summary>
        /// Copies every property into the model, rebuilds the spawn counts, then saves and notifies
        /// the game.
        /// </summary>
        public void OnChangeParameters()
        {
            if (isParametersLoading)
            {
                return;
            }

            // With no loaded parameters the copy is skipped, but the save and send below still
            // run.
            if (model.Parameters != null)
            {
                model.Parameters.RoadWidth = RoadWidth;
                model.Parameters.RoadLength = RoadLength;
                model.Parameters.SpawnLocation = SpawnLocation;
                model.Parameters.RoadTexture = RoadTexture;
                model.Parameters.Weather = Weather;
                // For example, 125 gives 1.25, while 150 gives 1.5, which is capped to 1.499.
                model.Parameters.PlayerSpeedCoeff = Math.Min(ParametersModelGTA5_Challenge.PLAYER_SPEED_MAX_COEFF, IntParameterValueToFloat(PlayerSpeedCoeff, 100));
                model.Parameters.WinTimerInSec = WinTimerInSec;
                model.Parameters.SpawnLimit = SpawnLimit;
                model.Parameters.MaxVehRotInDeg = MaxVehRotInDeg;
                // For example, 30 gives 3.0 and 35 gives 3.5.
                model.Parameters.ForceCoeff = IntParameterValueToFloat(ForceCoeff);
                model.Parameters.SpawnHeight = IntParameterValueToFloat(SpawnHeight);
                model.Parameters.RainRate = IntParameterValueToFloat(RainRate);
                model.Parameters.IsContainerType1Enabled = IsContainerType1Enabled;
                model.Parameters.IsContainerType2Enabled = IsContainerType2Enabled;
                model.Parameters.IsContainerType3Enabled = IsContainerType3Enabled;
                model.Parameters.IsExtraBarriersEnabled = IsExtraBarriersEnabled;
                model.Parameters.BarrierInterval = BarrierInterval;

                // If the rebuild fails it is logged, and saving still uses whatever part of the
                // map was built.
                try
                {
                    // The map is replaced rather than merged, so default keys with no entry in
                    // EventSpawnCountList are dropped from the saved map.
                    model.Parameters.SpawnCount = new Dictionary<string, int>();
                    foreach (EventSpawnCountData item in EventSpawnCountList)
                    {
                        string key = GetParameterCountKeyByEventId(item.paramEventId);
                        model.Parameters.SpawnCount[key] = item.Count;
                    }
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"{GameName} OnChangeParameters process count error: {e}");
                }
            }
            // Every single change saves the whole parameter set and then sends the update through
            // gameInfo.
            model.SaveParameters(GetParametersPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            // The flag is cleared after the catch, so a failed load still leaves later edits able
            // to save.
            isParametersLoading = true;
            try
            {
                model.LoadParameters(GetParametersPath());
                if (model.Parameters != null)
                {
                    // This runs before SetParametersFromModel because GetSpawnCountParameterValue
                    // writes into SpawnCount, which must not be null.
                    model.Parameters.InitDefaultSpawnCount();
                    SetParametersFromModel();
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{GameName} OnMenuParametersSelected error: {e}");
            }
            isParametersLoading = false;
        }

        private void SetParametersFromModel()
        {
            RoadWidth = model.Parameters.RoadWidth;
            RoadLength = model.Parameters.RoadLength;
            SpawnLocation = model.Parameters.SpawnLocation;
            RoadTexture = model.Parameters.RoadTexture;
            Weather = model.Parameters.Weather;
            float playerSpeedCoeff = model.Parameters.PlayerSpeedCoeff;
            // At or above the cap the value shows as 150; otherwise it is scaled, e.g. 1.25 gives
            // 125, and 1.499 gives 150 rather than 149.
            PlayerSpeedCoeff = playerSpeedCoeff >= ParametersModelGTA5_Challenge.PLAYER_SPEED_MAX_COEFF ? 150 : FloatParameterValueToInt(playerSpeedCoeff, 100);
            WinTimerInSec = model.Parameters.WinTimerInSec;
            SpawnLimit = model.Parameters.SpawnLimit;
            // The cast truncates, e.g. 90.7 becomes 90.
            MaxVehRotInDeg = (int)model.Parameters.MaxVehRotInDeg;
            ForceCoeff = FloatParameterValueToInt(model.Parameters.ForceCoeff);
            SpawnHeight = FloatParameterValueToInt(model.Parameters.SpawnHeight);
            RainRate = FloatParameterValueToInt(model.Parameters.RainRate);
            IsContainerType1Enabled = model.Parameters.IsContainerType1Enabled;
            IsContainerType2Enabled = model.Parameters.IsContainerType2Enabled;
            IsContainerType3Enabled = model.Parameters.IsContainerType3Enabled;
            IsExtraBarriersEnabled = model.Parameters.IsExtraBarriersEnabled;
            BarrierInterval = model.Parameters.BarrierInterval;

            // The list is rebuilt from the keys of the "spawn_cars" events in the average cost
            // preset for the selected mode.
            EventSpawnCountList.Clear();
            Dictionary<string, int> spawnCostData = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(GameName, gameInfo.GetSelectedModeId()).GetEvents("spawn_cars");
            foreach (string key in spawnCostData.Keys)
            {
                // The id passed to each entry carries the game name as a prefix, while the count
                // is read with the plain key.
                string paramEventId = $"{GameName}_{key}";
                EventSpawnCountList.Add(new EventSpawnCountData(
                    GetSpawnCountParameterValue(key),
                    paramEventId,
                    key,
                    OnSpawnCountChanged
                ));
            }
        }

        /// <summary>
        /// Any count edit goes through the same full save path as the other properties.
        /// </summary>
        private void OnSpawnCountChanged(EventSpawnCountData item)
        {
            OnChangeParameters();
        }

        /// <summary>
        /// Counts outside 1–9999 are reset to 1 in the model and in the list; e.g. 0 or 10000 both
        /// become 1.
        /// </summary>
        private int GetSpawnCountParameterValue(string eventId)
        {
            string key = GetParameterCountKeyByEventId(eventId);
            int value = model.Parameters.GetSpawnCount(key);
            if (value < 1 || value > 9999)
            {
                model.Parameters.SpawnCount[key] = 1;
                return 1;
            }
            return value;
        }

        private string GetParameterCountKeyByEventId(string eventId)
        {
            return $"{eventId}_count";
        }

        /// <summary>
        /// The cast truncates toward zero, so a product just under a whole number drops by one.
        /// </summary>
        private int FloatParameterValueToInt(float val, float coeff = 10)
        {
            return (int)(val * coeff);
        }

        /// <summary>
        /// The default coeff of 10 turns 35 into 3.5; PlayerSpeedCoeff passes 100.
        /// </summary>
        private float IntParameterValueToFloat(int val, float coeff = 10)
        {
            return val / coeff;
        }
    }
}
