/*
 * Binds eight Valheim options to dependency properties: four on/off flags, a spawn death timer
 * duration, and three integer modifiers for hitpoints, spawn damage and building damage. The
 * registered defaults come from the Default constants on ParametersModelValheim, so the UI starts
 * from the model's own defaults. Values are kept in a JSON file in the local settings folder.
 * Opening the menu loads that file with change handling suppressed, and every later property
 * change copies all eight values into the model, saves the file and sends an update command
 * through IGameInfo.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
	public class ParametersViewModelValheim : GameParametersVM
	{
		// IsAllPlayers property
		public static readonly DependencyProperty IsAllPlayersProperty =
			DependencyProperty.Register(nameof(IsAllPlayers), typeof(bool), typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultIsAllPlayers, OnPropertyChanged));

		// IsSpawnsHaveDrop property
		public static readonly DependencyProperty IsSpawnsHaveDropProperty =
			DependencyProperty.Register(nameof(IsSpawnsHaveDrop), typeof(bool), typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultIsSpawnsHaveDrop, OnPropertyChanged));

		// IsKillSpawnsAfterPlayerDeath property
		public static readonly DependencyProperty IsKillSpawnsAfterPlayerDeathProperty =
			DependencyProperty.Register(nameof(IsKillSpawnsAfterPlayerDeath), typeof(bool),
				typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultIsKillSpawnsAfterPlayerDeath, OnPropertyChanged));

		// IsEnableSpawnDeathTimer property
		public static readonly DependencyProperty IsEnableSpawnDeathTimerProperty =
			DependencyProperty.Register(nameof(IsEnableSpawnDeathTimer), typeof(bool),
				typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultIsEnableSpawnDeathTimer, OnPropertyChanged));

		// SpawnDeathTimerDuration property
		public static readonly DependencyProperty SpawnDeathTimerDurationProperty =
			DependencyProperty.Register(nameof(SpawnDeathTimerDuration), typeof(int),
				typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultSpawnDeathTimerDuration, OnPropertyChanged));

		// HitpointsModifier property
		public static readonly DependencyProperty HitpointsModifierProperty =
			DependencyProperty.Register(nameof(HitpointsModifier), typeof(int), typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultHitpointsModifier, OnPropertyChanged));

		// SpawnDamageModifier property
		public static readonly DependencyProperty SpawnDamageModifierProperty =
			DependencyProperty.Register(nameof(SpawnDamageModifier), typeof(int), typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultSpawnDamageModifier, OnPropertyChanged));

		// BuildingDamageModifier property
		public static readonly DependencyProperty BuildingDamageModifierProperty =
			DependencyProperty.Register(nameof(BuildingDamageModifier), typeof(int), typeof(ParametersViewModelValheim),
				new PropertyMetadata(ParametersModelValheim.DefaultBuildingDamageModifier, OnPropertyChanged));

		/// <summary>
		/// Here it is used only to send the update command, because the settings path is built from
		/// the local settings folder rather than the install path.
		/// </summary>
		private readonly IGameInfo gameInfo;
		/// <summary>
		/// Its Parameters object is what FactoryModParameters hands out and what OnChangeParameters
		/// writes into.
		/// </summary>
		private readonly GameParametersModel<ParametersModelValheim> model = new GameParametersModel<ParametersModelValheim>();

		/// <summary>
		/// True only during OnMenuParametersSelected; the eight property sets made there would
		/// otherwise each trigger a full save and send.
		/// </summary>
		private bool isParametersLoading;

		public ParametersViewModelValheim(IGameInfo info) : base(GameNames.valheim.ToString())
		{
			gameInfo = info;
		}

		public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

		public string ParameterPlayersText => Lang.Instance.PlayersTextParameterValheim.Trans;
		public string ParameterHitpointsModifierText => Lang.Instance.HitpointsModifierTextParameterValheim.Trans;
		public string ParameterSpawnDamageModifierText => Lang.Instance.SpawnDamageModifierTextParameterValheim.Trans;
		public string ParameterBuildingDamageModifierText => Lang.Instance.BuildingDamageModifierTextParameterValheim.Trans;

		public string ParameterIsSpawnsHaveDropText => Lang.Instance.IsSpawnsHaveDropTextParameterValheim.Trans;
		public string ParameterIsKillSpawnsText => Lang.Instance.IsKillSpawnsTextParameterValheim.Trans;
		public string ParameterIsEnableDeathTimerText => Lang.Instance.IsEnableDeathTimerTextParameterValheim.Trans;
		public string ParameterSpawnDeathTimerDurationText => Lang.Instance.SpawnDeathTimerDurationTextParameterValheim.Trans;
		/////////////////////////////////////////////////////////////
		/// Parameters
		protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			// One shared callback serves all eight properties, so changing any single value
			// rewrites the whole file.
			if (depObj is ParametersViewModelValheim model) model.OnChangeParameters();
		}

		public bool IsAllPlayers
		{
			get => (bool)GetValue(IsAllPlayersProperty);
			set => SetValue(IsAllPlayersProperty, value);
		}

		public bool IsSpawnsHaveDrop
		{
			get => (bool)GetValue(IsSpawnsHaveDropProperty);
			set => SetValue(IsSpawnsHaveDropProperty, value);
		}

		public bool IsKillSpawnsAfterPlayerDeath
		{
			get => (bool)GetValue(IsKillSpawnsAfterPlayerDeathProperty);
			set => SetValue(IsKillSpawnsAfterPlayerDeathProperty, value);
		}

		public bool IsEnableSpawnDeathTimer
		{
			get => (bool)GetValue(IsEnableSpawnDeathTimerProperty);
			set => SetValue(IsEnableSpawnDeathTimerProperty, value);
		}

		/// <summary>
		/// A plain int; no range is enforced in this class, so whatever the UI or the file supplies
		/// is stored and saved as is.
		/// </summary>
		public int SpawnDeathTimerDuration
		{
			get => (int)GetValue(SpawnDeathTimerDurationProperty);
			set => SetValue(SpawnDeathTimerDurationProperty, value);
		}

		public int HitpointsModifier
		{
			get => (int)GetValue(HitpointsModifierProperty);
			set => SetValue(HitpointsModifierProperty, value);
		}

		/// <summary>
		/// Combo-box choices for HitpointsModifier, taken from the same static list that
		/// SpawnDamageModifierList returns.
		/// </summary>
		public static List<string> HitpointsModifierList => ComboBoxIntDifficultyConverterNatural.DifficultiesListFromTenToTwoHundred;

		public int SpawnDamageModifier
		{
			get => (int)GetValue(SpawnDamageModifierProperty);
			set => SetValue(SpawnDamageModifierProperty, value);
		}

		public static List<string> SpawnDamageModifierList => ComboBoxIntDifficultyConverterNatural.DifficultiesListFromTenToTwoHundred;

		public int BuildingDamageModifier
		{
			get => (int)GetValue(BuildingDamageModifierProperty);
			set => SetValue(BuildingDamageModifierProperty, value);
		}

		////
		/// Parameters
		/////////////////////////////////////////////////////////////

		public void OnChangeParameters()
		{
			if (isParametersLoading)
				return;

			// Every value is copied each time, so the saved file always holds the complete set
			// even when only one property changed.
			if (model.Parameters != null)
			{
				model.Parameters.IsAllPlayers = IsAllPlayers;

				model.Parameters.IsSpawnsHaveDrop = IsSpawnsHaveDrop;
				model.Parameters.IsEnableSpawnDeathTimer = IsEnableSpawnDeathTimer;
				model.Parameters.IsKillSpawnsAfterPlayerDeath = IsKillSpawnsAfterPlayerDeath;
				model.Parameters.SpawnDeathTimerDuration = SpawnDeathTimerDuration;

				model.Parameters.SpawnDamageModifier = SpawnDamageModifier;
				model.Parameters.HitpointsModifier = HitpointsModifier;
				model.Parameters.BuildingDamageModifier = BuildingDamageModifier;
			}

			// Saving and sending run even when Parameters is null, in which case nothing new was
			// copied into the model.
			model.SaveParameters(GetSettingPath());
			model.SendCommandUpdateParametersInGame(gameInfo);
		}

		private string GetSettingPath()
		{
			// With GameName "valheim" this resolves to valheim_parameters.json in the local
			// settings folder.
			var parameterFilePath = Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
			return parameterFilePath;
		}

		public override void OnMenuParametersSelected()
		{
			isParametersLoading = true;

			// After LoadParameters, the copy below runs only if model.Parameters is non-null;
			// otherwise the properties keep their current values.
			model.LoadParameters(GetSettingPath());
			if (model.Parameters != null)
			{
				IsAllPlayers = model.Parameters.IsAllPlayers;

				IsSpawnsHaveDrop = model.Parameters.IsSpawnsHaveDrop;
				IsEnableSpawnDeathTimer = model.Parameters.IsEnableSpawnDeathTimer;
				IsKillSpawnsAfterPlayerDeath = model.Parameters.IsKillSpawnsAfterPlayerDeath;
				SpawnDeathTimerDuration = model.Parameters.SpawnDeathTimerDuration;

				SpawnDamageModifier = model.Parameters.SpawnDamageModifier;
				HitpointsModifier = model.Parameters.HitpointsModifier;
				BuildingDamageModifier = model.Parameters.BuildingDamageModifier;
			}

			// Cleared last, so only changes made after loading reach OnChangeParameters' save and
			// send.
			isParametersLoading = false;
		}
	}
}
