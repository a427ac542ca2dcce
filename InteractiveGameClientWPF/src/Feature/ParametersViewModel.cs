/*
 * Provides per-game parameter menu view models. The Forest and Dota 2 classes only pass a game
 * name to GameParametersVM. The Skyrim and DST classes each keep a GameParametersModel and mirror
 * its parameters in WPF dependency properties. Every property change runs OnChangeParameters,
 * which copies all the values into the model and saves them. OnMenuParametersSelected goes the
 * other way: it loads the file and assigns the properties while isParametersLoading blocks the
 * save-on-change path. DST also sends the updated parameters to the running game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelForest : GameParametersVM
    {
        public ParametersViewModelForest() : base(GameNames.forest.ToString()) { }
    }
	
    public class ParametersViewModelDota2 : GameParametersVM
    {
        public ParametersViewModelDota2() : base(GameNames.dota2.ToString()) { }
    }

    public class ParametersViewModelSkyrim : GameParametersVM
	{
		/// <summary>
		/// While true, OnChangeParameters returns at once, so properties filled from a loaded file
		/// are not written straight back to disk.
		/// </summary>
		private bool isParametersLoading = false;
		private readonly GameParametersModel<ParametersModelSkyrim> model = new GameParametersModel<ParametersModelSkyrim>();
		public ParametersViewModelSkyrim() : base(GameNames.skyrim.ToString()) { }
		/// <summary>
		/// The lambda reads model.Parameters at call time, so callers always get the object from
		/// the most recent load rather than a snapshot.
		/// </summary>
		public override Func<GameParametersBase> FactoryModParameters { get { return () => { return model.Parameters; }; } }

		public string ParameterEventsPowerText { get { return Lang.Instance.EventsPowerTextParameterSkyrim.Trans; } }
		public string ParameterIsSaveOnTriggerEventText { get { return Lang.Instance.NeedAutosaveTextParameterStalkerAnomaly.Trans; } }
		public string ParameterAutosaveCostLimitText { get { return Lang.Instance.AutosaveCostLimitTextParameterStalkerAnomaly.Trans; } }
		public string ParameterEffectsTypeText { get { return Lang.Instance.EffectsTypeTextParameterSkyrim.Trans; } }
		public string ParameterMinEventPowerText { get { return Lang.Instance.MinEventPowerTextParameterSkyrim.Trans; } }
		public string ParameterMaxEventPowerText { get { return Lang.Instance.MaxEventPowerTextParameterSkyrim.Trans; } }

		/// <summary>
		/// A single static callback is shared by every dependency property below. The cast skips
		/// any object that is not this view model.
		/// </summary>
		protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			var thisObj = depObj as ParametersViewModelSkyrim;
			if (thisObj != null)
			{
				thisObj.OnChangeParameters();
			}
		}

		/// <summary>
		/// WPF invokes the change callback only when the effective value changes, so assigning a
		/// property its current value does not trigger a save.
		/// </summary>
		public static readonly DependencyProperty IsSaveOnTriggerEventProperty = DependencyProperty.Register("IsSaveOnTriggerEvent", typeof(bool), typeof(ParametersViewModelSkyrim), new PropertyMetadata(true, OnPropertyChanged));
		public static readonly DependencyProperty AutosaveCostLimitProperty = DependencyProperty.Register("AutosaveCostLimit", typeof(int), typeof(ParametersViewModelSkyrim), new PropertyMetadata(ParametersModelSkyrim.DefaultAutosaveCostLimit, OnPropertyChanged));
		public static readonly DependencyProperty MinEventPowerProperty = DependencyProperty.Register("MinEventPower", typeof(int), typeof(ParametersViewModelSkyrim), new PropertyMetadata(ParametersModelSkyrim.DefaultMinEventPower, OnPropertyChanged));
		public static readonly DependencyProperty MaxEventPowerProperty = DependencyProperty.Register("MaxEventPower", typeof(int), typeof(ParametersViewModelSkyrim), new PropertyMetadata(ParametersModelSkyrim.DefaultMaxEventPower, OnPropertyChanged));
		public static readonly DependencyProperty EventsPowerProperty = DependencyProperty.Register("EventsPower", typeof(string), typeof(ParametersViewModelSkyrim), new PropertyMetadata(ComboBoxDifficultyConverter.DefaultDifficultyText, OnPropertyChanged));
		/// <summary>
		/// The value is stored as a bool, but the EffectsType wrapper exposes it as one of two
		/// strings.
		/// </summary>
		public static readonly DependencyProperty EffectsTypeProperty = DependencyProperty.Register("EffectsType", typeof(bool), typeof(ParametersViewModelSkyrim), new PropertyMetadata(true, OnPropertyChanged));

		public bool IsSaveOnTriggerEvent
		{
			get { return (bool)GetValue(IsSaveOnTriggerEventProperty); }
			set { SetValue(IsSaveOnTriggerEventProperty, value); }
		}

		public int AutosaveCostLimit
		{
			get { return (int)GetValue(AutosaveCostLimitProperty); }
			set { SetValue(AutosaveCostLimitProperty, value); }
		}

		public int MinEventPower
		{
			get { return (int)GetValue(MinEventPowerProperty); }
			set { SetValue(MinEventPowerProperty, value); }
		}

		public int MaxEventPower
		{
			get { return (int)GetValue(MaxEventPowerProperty); }
			set { SetValue(MaxEventPowerProperty, value); }
		}

		public string EventsPower
		{
			get { return (string)GetValue(EventsPowerProperty); }
			set { SetValue(EventsPowerProperty, value); }
		}

		public static List<string> PowersList
		{
			get { return ComboBoxDifficultyConverter.DifficultiesList; }
		}

		/// <summary>
		/// Maps true to "all" and false to "disable_spawn". The setter stores true only for the
		/// exact text "all", so "disable_spawn", null or any other string all become false.
		/// </summary>
		public string EffectsType
		{
			get { return (bool)GetValue(EffectsTypeProperty) ? "all" : "disable_spawn"; }
			set { SetValue(EffectsTypeProperty, value == "all"); }
		}

		private string GetSettingPath()
		{
			return Path.Combine(GetLocalSettingsFolder(), "skyrim_parameters.json");
		}

		/// <summary>
		/// This runs after every single property change and writes the whole parameter set each
		/// time. For example, moving MinEventPower from 1 to 2 copies all six values and saves the
		/// file once.
		/// </summary>
		public void OnChangeParameters()
		{
			if (isParametersLoading) return;
			if (model.Parameters != null)
			{
				model.Parameters.EventsPower = EventsPower;
				model.Parameters.IsSaveOnTriggerEvent = IsSaveOnTriggerEvent;
				model.Parameters.AutosaveCostLimit = AutosaveCostLimit;
				model.Parameters.EffectsType = EffectsType;
				model.Parameters.MinEventPower = MinEventPower;
				model.Parameters.MaxEventPower = MaxEventPower;
			}

			// The directory creation and the save also run when model.Parameters is null. In that
			// case no values are copied into it first.
			CreateLocalDirectoryIfNoExist("Skyrim");
            model.SaveParameters(GetSettingPath());
		}

		/// <summary>
		/// Loads from disk first, then assigns each property with the flag raised, so none of the
		/// six assignments triggers a save. The flag is cleared at the end so that user edits
		/// afterwards are saved again.
		/// </summary>
		public override void OnMenuParametersSelected()
		{
			isParametersLoading = true;
			model.LoadParameters(GetSettingPath());

			if (model.Parameters != null)
			{
				EventsPower = model.Parameters.EventsPower;
				IsSaveOnTriggerEvent = model.Parameters.IsSaveOnTriggerEvent;
				AutosaveCostLimit = model.Parameters.AutosaveCostLimit;
				// The EffectsType setter turns the stored string back into the bool dependency
				// property, using the rule described above.
				EffectsType = model.Parameters.EffectsType;
				MinEventPower = model.Parameters.MinEventPower;
				MaxEventPower = model.Parameters.MaxEventPower;
			}

			isParametersLoading = false;
		}
	}
    
    public class ParametersViewModelDST : GameParametersVM
    {
        private bool isParametersLoading = false;
        /// <summary>
        /// Supplies both the install path for the settings file and the target for the in-game
        /// update command.
        /// </summary>
        private readonly IGameInfo gameInfo;
        private readonly GameParametersModel<ParametersModelDST> model = new GameParametersModel<ParametersModelDST>();
        public ParametersViewModelDST(IGameInfo info) : base(GameNames.dst.ToString()) { gameInfo = info; }
        public override Func<GameParametersBase> FactoryModParameters { get { return () => { return model.Parameters; }; } }
        
        public string ParameterIsEffectsAffectOnAllPlayersText { get { return Lang.Instance.IsEffectsAffectOnAllPlayersTextDST.Trans; } }
        public string ParameterIsSpawnNearAllPlayersText { get { return Lang.Instance.IsSpawnNearAllPlayersTextDST.Trans; } }
        public string ParameterDifficultyText { get { return Lang.Instance.DifficultyTextDST.Trans; } }
        
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var thisObj = depObj as ParametersViewModelDST;
            if (thisObj != null)
            {
                thisObj.OnChangeParameters();
            }
        }
        
        public static readonly DependencyProperty IsEffectsAffectOnAllPlayersProperty = DependencyProperty.Register(nameof(IsEffectsAffectOnAllPlayers), typeof(bool), typeof(ParametersViewModelDST), new PropertyMetadata(ParametersModelDST.IsEffectsAffectOnAllPlayersDefault, OnPropertyChanged));
        public static readonly DependencyProperty IsSpawnNearAllPlayersProperty = DependencyProperty.Register(nameof(IsSpawnNearAllPlayers), typeof(bool), typeof(ParametersViewModelDST), new PropertyMetadata(ParametersModelDST.IsSpawnNearAllPlayersDefault, OnPropertyChanged));
        /// <summary>
        /// The difficulty is held as text, taken from the one-based difficulty converter's list and
        /// default.
        /// </summary>
        public static readonly DependencyProperty EventsDifficultyProperty = DependencyProperty.Register(nameof(EventsDifficulty), typeof(string), typeof(ParametersViewModelDST), new PropertyMetadata(ComboBoxDifficultyConverterOneBased.DefaultDifficultyText, OnPropertyChanged));
        
        public bool IsEffectsAffectOnAllPlayers
        {
            get { return (bool)GetValue(IsEffectsAffectOnAllPlayersProperty); }
            set { SetValue(IsEffectsAffectOnAllPlayersProperty, value); }
        }
        
        public bool IsSpawnNearAllPlayers
        {
            get { return (bool)GetValue(IsSpawnNearAllPlayersProperty); }
            set { SetValue(IsSpawnNearAllPlayersProperty, value); }
        }
        
        public string EventsDifficulty
        {
            get { return (string)GetValue(EventsDifficultyProperty); }
            set { SetValue(EventsDifficultyProperty, value); }
        }
        public static List<string> DifficultiesList
        {
            get { return ComboBoxDifficultyConverterOneBased.DifficultiesList; }
        }
        
        /// <summary>
        /// Every change both saves the file and sends the update command, so the running game
        /// receives each edit at once. Nothing is sent while isParametersLoading is true.
        /// </summary>
        public void OnChangeParameters()
        {
            if (isParametersLoading) return;
            if (model.Parameters != null)
            {
                model.Parameters.IsEffectsAffectOnAllPlayers = IsEffectsAffectOnAllPlayers;
                                                	model.Parameters.IsSpawnNearAllPlayers = IsSpawnNearAllPlayers;
                                                	// The combo box text is converted to a double. The
                                                	// converter's default difficulty value is passed as
                                                	// the second argument for SafeConvertToDouble to
                                                	// use.
                                                	model.Parameters.EventsDifficulty = Tools.SafeConvertToDouble(EventsDifficulty, ComboBoxDifficultyConverterOneBased.DefaultDifficultyValueInt);
            }

            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        /// <summary>
        /// The result is the game's install folder joined with data, MireZa and configs.json, for
        /// example &lt;install&gt;\data\MireZa\configs.json.
        /// </summary>
        private string GetSettingPath()
        {
            return Path.Combine(gameInfo.GetCommonGameSettings().InstallPath, "data", "MireZa", "configs.json");
        }

        /// <summary>
        /// Unlike the Skyrim version, this path creates no directory before loading. The flag again
        /// keeps the three assignments from saving and sending.
        /// </summary>
        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;
            model.LoadParameters(GetSettingPath());

            if (model.Parameters != null)
            {
                IsEffectsAffectOnAllPlayers = model.Parameters.IsEffectsAffectOnAllPlayers;
                                         	IsSpawnNearAllPlayers = model.Parameters.IsSpawnNearAllPlayers;
                                         	// Formatting with InvariantCulture keeps a value such
                                         	// as 2.5 written as "2.5" whatever the user's locale,
                                         	// so it matches the difficulty list entries.
                                         	EventsDifficulty = model.Parameters.EventsDifficulty.ToString(CultureInfo.InvariantCulture);
            }

            isParametersLoading = false;
        }
    }
}
