/*
 * Backs a WPF settings panel for one game. Each setting is a dependency property, and each
 * property's change callback leads to OnChangeParameters. That method copies every panel value
 * into the model's shared Parameters object, writes it to a settings file under the game's install
 * folder, and sends an update command to the game through gameInfo. Numeric settings are held as
 * strings so text boxes can bind to them; they become ints through Tools.SafeConvertToInt only
 * when copied into the model. In the other direction, OnMenuParametersSelected loads the file into
 * the model and pushes every value back into the properties, keeping isParametersLoading raised
 * for the whole pass so the callbacks don't save partway through. The label properties fetch their
 * text from Lang.Instance each time they are read.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
	/// <summary>
	/// Calls GetValue and SetValue on itself, so it is a DependencyObject through its base class.
	/// Every dependency property below names this type as its owner and registers the static
	/// OnPropertyChanged as its callback. The class overrides two members of GameParametersVM:
	/// FactoryModParameters, which hands out the model's parameters, and OnMenuParametersSelected,
	/// which fills the panel from the settings file.
	/// </summary>
	public class ParametersViewModelStalkerAnomaly : GameParametersVM
	{
		/// <summary>
		/// Used in two places: GetSettingPath reads the install path from it, and
		/// SendCommandUpdateParametersInGame receives it after each save. It is assigned once in
		/// the constructor and not checked for null there. A null info would therefore first fail
		/// when a settings path is built, on load or on save.
		/// </summary>
		private readonly IGameInfo gameInfo;
		/// <summary>
		/// Declared as the generic base type but holding the game-specific model. Its Parameters
		/// object is the one instance that OnChangeParameters writes into, OnMenuParametersSelected
		/// reads from and FactoryModParameters exposes. Every use goes back through
		/// model.Parameters rather than keeping a local reference, so after LoadParameters the
		/// object the model then holds is the one in use.
		/// </summary>
		private readonly GameParametersModel<ParametersStalkerAnomaly> model = new ParametersModelStalkerAnomaly();

		/// <summary>
		/// The base class is keyed by the game's name string, so this panel is tied to the
		/// stalker_anom entry of GameNames.
		/// </summary>
		public ParametersViewModelStalkerAnomaly(IGameInfo info) : base(GameNames.stalker_anom.ToString())
		{
			// Only stored here. Nothing reads it until the first load or save.
			gameInfo = info;
		}

		/// <summary>
		/// Returns a delegate instead of the object, so model.Parameters is read each time a caller
		/// invokes it, not when the property is read. A caller that took the delegate before
		/// OnMenuParametersSelected ran will still see whatever instance the model holds after the
		/// load.
		/// </summary>
		public override Func<GameParametersBase> FactoryModParameters
		{
			get { return () => model.Parameters; }
		}

		/// <summary>
		/// The single PropertyChangedCallback shared by every dependency property in this class.
		/// WPF calls it only when a property's effective value changes, so assigning the value a
		/// property already holds saves nothing, and metadata defaults never call it. The type test
		/// lets it act only on this class or a subclass. Each change sends the entire parameter set
		/// through OnChangeParameters, not just the field that changed.
		/// </summary>
		protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			if (depObj is ParametersViewModelStalkerAnomaly vm)
				vm.OnChangeParameters();
		}

		#region Autosave

		/// <summary>
		/// Registered as a string with default "0" so a TextBox can bind to it directly. The
		/// default is formatted with int.ToString at type initialisation and is not written to the
		/// model until some property change, or an explicit call, runs OnChangeParameters.
		/// </summary>
		public static readonly DependencyProperty AutosaveCostLimitProperty =
			DependencyProperty.Register(nameof(AutosaveCostLimit),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(0.ToString(), OnPropertyChanged));
		/// <summary>
		/// This wrapper pattern repeats for every numeric setting in the class. The setter runs
		/// NaturalNumberConverter.SafeGetNaturalNumber on the incoming text before SetValue, and
		/// the getter runs it again on what GetValue returns. WPF bindings write through SetValue
		/// directly and skip this CLR setter, so for bound text the getter is where the helper is
		/// applied before OnChangeParameters reads the value.
		/// </summary>
		public string AutosaveCostLimit
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(AutosaveCostLimitProperty));
			}
			set
			{
				// SetValue receives the helper's output, so the change callback compares and
				// stores that output. Two different inputs that the helper turns into the same
				// string give no second callback and no second save.
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(AutosaveCostLimitProperty, stData);
			}
		}
		/// <summary>
		/// Label text for the autosave limit row. It is fetched from Lang.Instance on every read,
		/// and the getter keeps no copy of the text.
		/// </summary>
		public string ParameterAutosaveCostLimitText
		{
			get { return Lang.Instance.AutosaveCostLimitTextParameterStalkerAnomaly.Trans; }
		}

		/// <summary>
		/// Defaults to false, while most switches in this class default to true. This flag and
		/// AutosaveCostLimit are copied into the model separately, so the limit is stored and saved
		/// even while this switch is off.
		/// </summary>
		public static readonly DependencyProperty NeedAutosaveProperty =
			DependencyProperty.Register(nameof(NeedAutosave),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(false, OnPropertyChanged));
		public bool NeedAutosave
		{
			get { return (bool)GetValue(NeedAutosaveProperty); }
			set { SetValue(NeedAutosaveProperty, value); }
		}

		public string ParameterNeedAutosaveText
		{
			get { return Lang.Instance.NeedAutosaveTextParameterStalkerAnomaly.Trans; }
		}

		#endregion

		/// <summary>
		/// Defaults to true and sits outside any region, but it follows the same boolean pattern as
		/// the other switches. OnChangeParameters copies it into the model just after the autosave
		/// limit, and OnMenuParametersSelected restores it in the same position.
		/// </summary>
		public static readonly DependencyProperty NeedReplaceWeaponProperty =
			DependencyProperty.Register(nameof(NeedReplaceWeapon),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		/// <summary>
		/// Boolean wrappers like this one cast GetValue straight to bool. No converter is involved,
		/// because the property is registered as bool with a bool default.
		/// </summary>
		public bool NeedReplaceWeapon
		{
			get { return (bool)GetValue(NeedReplaceWeaponProperty); }
			set { SetValue(NeedReplaceWeaponProperty, value); }
		}

		public string ParameterNeedReplaceWeaponText
		{
			get { return Lang.Instance.NeedReplaceWeaponTextParameterStalkerAnomaly.Trans; }
		}

		#region NeedShowSpawnAnimation

		/// <summary>
		/// Starts the group of three settings in this region. The default is "7", while
		/// MaxSpawnRangeOffset defaults to "9". The minimum and maximum are converted and copied
		/// into the model independently of each other, each through its own SafeConvertToInt call.
		/// </summary>
		public static readonly DependencyProperty MinSpawnRangeOffsetProperty =
			DependencyProperty.Register(nameof(MinSpawnRangeOffset),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(7.ToString(), OnPropertyChanged));
		public string MinSpawnRangeOffset
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(MinSpawnRangeOffsetProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(MinSpawnRangeOffsetProperty, stData);
			}
		}
		public string ParameterMinSpawnRangeOffsetText { get { return Lang.Instance.MinSpawnRangeOffsetTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "9", two more than the "7" default of MinSpawnRangeOffset. It reaches the model
		/// as MaxSpawnRangeOffset in OnChangeParameters and is restored from the same field on
		/// load.
		/// </summary>
		public static readonly DependencyProperty MaxSpawnRangeOffsetProperty =
			DependencyProperty.Register(nameof(MaxSpawnRangeOffset),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(9.ToString(), OnPropertyChanged));
		public string MaxSpawnRangeOffset
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(MaxSpawnRangeOffsetProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(MaxSpawnRangeOffsetProperty, stData);
			}
		}
		public string ParameterMaxSpawnRangeOffsetText { get { return Lang.Instance.MaxSpawnRangeOffsetTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// The boolean in this region, defaulting to true. It is copied next to the two range
		/// offsets but is stored independently of them.
		/// </summary>
		public static readonly DependencyProperty NeedShowSpawnAnimationProperty =
			DependencyProperty.Register(nameof(NeedShowSpawnAnimation),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool NeedShowSpawnAnimation
		{
			get { return (bool)GetValue(NeedShowSpawnAnimationProperty); }
			set { SetValue(NeedShowSpawnAnimationProperty, value); }
		}

		public string ParameterNeedShowSpawnAnimationText
		{
			get { return Lang.Instance.NeedShowSpawnAnimTextParameterStalkerAnomaly.Trans; }
		}

		#endregion

		#region Immortality

		/// <summary>
		/// First of four immortality switches, all registered with default true. OnChangeParameters
		/// copies them into the model in the same order they are declared here, and
		/// OnMenuParametersSelected restores them in that order too.
		/// </summary>
		public static readonly DependencyProperty IsEnabledHealOnMedkitHelperProperty =
			DependencyProperty.Register(nameof(IsEnabledHealOnMedkitHelper),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsEnabledHealOnMedkitHelper
		{
			get { return (bool)GetValue(IsEnabledHealOnMedkitHelperProperty); }
			set { SetValue(IsEnabledHealOnMedkitHelperProperty, value); }
		}
		public string ParameterIsEnabledHealOnMedkitHelperText 
		{ 	get { return Lang.Instance.IsEnabledHealOnMedkitHelperTextParameterStalkerAnomaly.Trans; }	}

		/// <summary>
		/// Default true. It is written to the model as IsGiveImmortalOnSave right after the medkit
		/// switch.
		/// </summary>
		public static readonly DependencyProperty IsGiveImmortalOnSaveProperty =
			DependencyProperty.Register(nameof(IsGiveImmortalOnSave),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsGiveImmortalOnSave
		{
			get { return (bool)GetValue(IsGiveImmortalOnSaveProperty); }
			set { SetValue(IsGiveImmortalOnSaveProperty, value); }
		}
		public string ParameterIsGiveImmortalOnSaveText 
		{ 	get { return Lang.Instance.IsGiveImmortalOnSaveTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default true. It is copied into the model between the on-save switch and the teleport
		/// switch.
		/// </summary>
		public static readonly DependencyProperty IsEnabledImmortalityOnLoadHelperProperty =
			DependencyProperty.Register(nameof(IsEnabledImmortalityOnLoadHelper),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsEnabledImmortalityOnLoadHelper
		{
			get { return (bool)GetValue(IsEnabledImmortalityOnLoadHelperProperty); }
			set { SetValue(IsEnabledImmortalityOnLoadHelperProperty, value); }
		}
		public string ParameterIsEnabledImmortalityOnLoadHelperText
		{			get { return Lang.Instance.IsEnabledImmortalityOnLoadHelperTextParameterStalkerAnomaly.Trans; }		}

		/// <summary>
		/// Last of the four immortality switches, default true. Its label below comes from a Lang
		/// entry whose key follows a slightly different naming pattern from the others.
		/// </summary>
		public static readonly DependencyProperty IsEnabledImmortalityOnTeleportHelperProperty =
			DependencyProperty.Register(nameof(IsEnabledImmortalityOnTeleportHelper),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsEnabledImmortalityOnTeleportHelper
		{
			get { return (bool)GetValue(IsEnabledImmortalityOnTeleportHelperProperty); }
			set { SetValue(IsEnabledImmortalityOnTeleportHelperProperty, value); }
		}
		public string ParameterIsEnabledImmortalityOnTeleportHelperText
		{
			get { return Lang.Instance.IsEnabledImmortalityOnTeleportHelperParameterStalkerAnomaly.Trans; }
		}

		#endregion

		#region Cooldown

		/// <summary>
		/// Default "0". OnChangeParameters turns it into an int with SafeConvertToInt and stores it
		/// as GlobalCooldownTimer next to the alert timer.
		/// </summary>
		public static readonly DependencyProperty GlobalCooldownTimerProperty =
			DependencyProperty.Register(nameof(GlobalCooldownTimer),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(0.ToString(), OnPropertyChanged));
		public string GlobalCooldownTimer
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(GlobalCooldownTimerProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(GlobalCooldownTimerProperty, stData);
			}
		}
		public string ParameterGlobalCooldownTimerText { get { return Lang.Instance.GlobalCooldownTimerTextParameterStalkerAnomaly.Trans; } }
		
		/// <summary>
		/// Default "15", while GlobalCooldownTimer defaults to "0". The two are held and converted
		/// as separate values, and nothing in this class relates one to the other.
		/// </summary>
		public static readonly DependencyProperty GlobalCooldownAlertTimerProperty =
			DependencyProperty.Register(nameof(GlobalCooldownAlertTimer),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(15.ToString(), OnPropertyChanged));
		public string GlobalCooldownAlertTimer
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(GlobalCooldownAlertTimerProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(GlobalCooldownAlertTimerProperty, stData);
			}
		}
		public string ParameterGlobalCooldownAlertTimerText { get { return Lang.Instance.GlobalCooldownAlertTimerTextParameterStalkerAnomaly.Trans; } }

		#endregion

		#region SpawnObject

		/// <summary>
		/// Default "10". Every numeric setting in this region uses the same pattern as
		/// AutosaveCostLimit; only the registered default and the Lang key of the label differ. The
		/// region also holds the campfire, group spawn, money and controller-dog settings.
		/// </summary>
		public static readonly DependencyProperty GaussAmmoCountProperty =
			DependencyProperty.Register(nameof(GaussAmmoCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(10.ToString(), OnPropertyChanged));
		public string GaussAmmoCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(GaussAmmoCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(GaussAmmoCountProperty, stData);
			}
		}
		public string ParameterGaussAmmoCountText { get { return Lang.Instance.GaussAmmoCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "5". Because it goes through SafeConvertToInt, the model receives a whole
		/// number, for example text "5" becomes the int 5.
		/// </summary>
		public static readonly DependencyProperty WeaponAmmoCoeffProperty =
			DependencyProperty.Register(nameof(WeaponAmmoCoeff),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(5.ToString(), OnPropertyChanged));
		public string WeaponAmmoCoeff
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(WeaponAmmoCoeffProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(WeaponAmmoCoeffProperty, stData);
			}
		}
		public string ParameterWeaponAmmoCoeffText { get { return Lang.Instance.WeaponAmmoCoeffTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// The faction counts from StalkersSpawnCount down to MonolithsSpawnCount are all
		/// registered with default "3". On load each one is overwritten with the int.ToString form
		/// of the stored value.
		/// </summary>
		public static readonly DependencyProperty StalkersSpawnCountProperty =
			DependencyProperty.Register(nameof(StalkersSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string StalkersSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(StalkersSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(StalkersSpawnCountProperty, stData);
			}
		}
		public string ParameterStalkersSpawnCountText { get { return Lang.Instance.StalkersSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty CskiesSpawnCountProperty =
			DependencyProperty.Register(nameof(CskiesSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string CskiesSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(CskiesSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(CskiesSpawnCountProperty, stData);
			}
		}
		public string ParameterCskiesSpawnCountText { get { return Lang.Instance.CskiesSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty DutiesSpawnCountProperty =
			DependencyProperty.Register(nameof(DutiesSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string DutiesSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(DutiesSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(DutiesSpawnCountProperty, stData);
			}
		}
		public string ParameterDutiesSpawnCountText { get { return Lang.Instance.DutiesSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty BanditsSpawnCountProperty =
			DependencyProperty.Register(nameof(BanditsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string BanditsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(BanditsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(BanditsSpawnCountProperty, stData);
			}
		}
		public string ParameterBanditsSpawnCountText { get { return Lang.Instance.BanditsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty FreedomsSpawnCountProperty =
			DependencyProperty.Register(nameof(FreedomsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string FreedomsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(FreedomsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(FreedomsSpawnCountProperty, stData);
			}
		}
		public string ParameterFreedomsSpawnCountText { get { return Lang.Instance.FreedomsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty KillersSpawnCountProperty =
			DependencyProperty.Register(nameof(KillersSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string KillersSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(KillersSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(KillersSpawnCountProperty, stData);
			}
		}
		public string ParameterKillersSpawnCountText { get { return Lang.Instance.KillersSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty MilitariesSpawnCountProperty =
			DependencyProperty.Register(nameof(MilitariesSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string MilitariesSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(MilitariesSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(MilitariesSpawnCountProperty, stData);
			}
		}
		public string ParameterMilitariesSpawnCountText { get { return Lang.Instance.MilitariesSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty MonolithsSpawnCountProperty =
			DependencyProperty.Register(nameof(MonolithsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string MonolithsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(MonolithsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(MonolithsSpawnCountProperty, stData);
			}
		}
		public string ParameterMonolithsSpawnCountText { get { return Lang.Instance.MonolithsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "4", one more than the faction counts above it. Cats and boars keep "3".
		/// </summary>
		public static readonly DependencyProperty DogsSpawnCountProperty =
			DependencyProperty.Register(nameof(DogsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(4.ToString(), OnPropertyChanged));
		public string DogsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(DogsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(DogsSpawnCountProperty, stData);
			}
		}
		public string ParameterDogsSpawnCountText { get { return Lang.Instance.DogsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty BoarsSpawnCountProperty =
			DependencyProperty.Register(nameof(BoarsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string BoarsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(BoarsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(BoarsSpawnCountProperty, stData);
			}
		}
		public string ParameterBoarsSpawnCountText { get { return Lang.Instance.BoarsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty CatsSpawnCountProperty =
			DependencyProperty.Register(nameof(CatsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string CatsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(CatsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(CatsSpawnCountProperty, stData);
			}
		}
		public string ParameterCatsSpawnCountText { get { return Lang.Instance.CatsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "4". The next property, ZombiesWithWeaponSpawnCount, defaults to "2"; the two
		/// counts are stored as separate fields.
		/// </summary>
		public static readonly DependencyProperty ZombiesSpawnCountProperty =
			DependencyProperty.Register(nameof(ZombiesSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(4.ToString(), OnPropertyChanged));
		public string ZombiesSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(ZombiesSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(ZombiesSpawnCountProperty, stData);
			}
		}
		public string ParameterZombiesSpawnCountText { get { return Lang.Instance.ZombiesSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty ZombiesWithWeaponSpawnCountProperty =
			DependencyProperty.Register(nameof(ZombiesWithWeaponSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(2.ToString(), OnPropertyChanged));
		public string ZombiesWithWeaponSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(ZombiesWithWeaponSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(ZombiesWithWeaponSpawnCountProperty, stData);
			}
		}
		public string ParameterZombiesWithWeaponSpawnCountText { get { return Lang.Instance.ZombiesWithWeaponSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "6", the largest of the creature counts apart from TushkanoSpawnCount.
		/// </summary>
		public static readonly DependencyProperty FracturesSpawnCountProperty =
			DependencyProperty.Register(nameof(FracturesSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(6.ToString(), OnPropertyChanged));
		public string FracturesSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(FracturesSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(FracturesSpawnCountProperty, stData);
			}
		}
		public string ParameterFracturesSpawnCountText { get { return Lang.Instance.FracturesSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty SnorksSpawnCountProperty =
			DependencyProperty.Register(nameof(SnorksSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(4.ToString(), OnPropertyChanged));
		public string SnorksSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(SnorksSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(SnorksSpawnCountProperty, stData);
			}
		}
		public string ParameterSnorksSpawnCountText { get { return Lang.Instance.SnorksSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty BloodsuckerSpawnCountProperty =
			DependencyProperty.Register(nameof(BloodsuckerSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string BloodsuckerSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(BloodsuckerSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(BloodsuckerSpawnCountProperty, stData);
			}
		}
		public string ParameterBloodsuckerSpawnCountText { get { return Lang.Instance.BloodsuckerSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty LurkersSpawnCountProperty =
			DependencyProperty.Register(nameof(LurkersSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(4.ToString(), OnPropertyChanged));
		public string LurkersSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(LurkersSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(LurkersSpawnCountProperty, stData);
			}
		}
		public string ParameterLurkersSpawnCountText { get { return Lang.Instance.LurkersSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "1". Giants, chimeras, controllers and pseudodogs all start at "1". Burers start
		/// at "2".
		/// </summary>
		public static readonly DependencyProperty GiantsSpawnCountProperty =
			DependencyProperty.Register(nameof(GiantsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(1.ToString(), OnPropertyChanged));
		public string GiantsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(GiantsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(GiantsSpawnCountProperty, stData);
			}
		}
		public string ParameterGiantsSpawnCountText { get { return Lang.Instance.GiantsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty ChimerasSpawnCountProperty =
			DependencyProperty.Register(nameof(ChimerasSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(1.ToString(), OnPropertyChanged));
		public string ChimerasSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(ChimerasSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(ChimerasSpawnCountProperty, stData);
			}
		}
		public string ParameterChimerasSpawnCountText { get { return Lang.Instance.ChimerasSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty BurersSpawnCountProperty =
			DependencyProperty.Register(nameof(BurersSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(2.ToString(), OnPropertyChanged));
		public string BurersSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(BurersSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(BurersSpawnCountProperty, stData);
			}
		}
		public string ParameterBurersSpawnCountText { get { return Lang.Instance.BurersSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty ControllersSpawnCountProperty =
			DependencyProperty.Register(nameof(ControllersSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(1.ToString(), OnPropertyChanged));
		public string ControllersSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(ControllersSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(ControllersSpawnCountProperty, stData);
			}
		}
		public string ParameterControllersSpawnCountText { get { return Lang.Instance.ControllersSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Boolean, default true, declared between the controller and pseudodog counts. It is
		/// copied into the model independently of ControllersSpawnCount, so its value is saved even
		/// when that count is 0.
		/// </summary>
		public static readonly DependencyProperty IsSpawnDogWithControllerProperty =
			DependencyProperty.Register(nameof(IsSpawnDogWithController),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsSpawnDogWithController
		{
			get { return (bool)GetValue(IsSpawnDogWithControllerProperty); }
			set { SetValue(IsSpawnDogWithControllerProperty, value); }
		}
		public string ParameterIsSpawnDogWithControllerText
		{
			get { return Lang.Instance.IsSpawnDogWithControllerTextParameterStalkerAnomaly.Trans; }
		}

		public static readonly DependencyProperty PseudodogsSpawnCountProperty =
			DependencyProperty.Register(nameof(PseudodogsSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(1.ToString(), OnPropertyChanged));
		public string PseudodogsSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(PseudodogsSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(PseudodogsSpawnCountProperty, stData);
			}
		}
		public string ParameterPseudodogsSpawnCountText { get { return Lang.Instance.PseudodogsSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default "10", together with GaussAmmoCount the largest count default in this region.
		/// </summary>
		public static readonly DependencyProperty TushkanoSpawnCountProperty =
			DependencyProperty.Register(nameof(TushkanoSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(10.ToString(), OnPropertyChanged));
		public string TushkanoSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(TushkanoSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(TushkanoSpawnCountProperty, stData);
			}
		}
		public string ParameterTushkanoSpawnCountText { get { return Lang.Instance.TushkanoSpawnCountTextParameterStalkerAnomaly.Trans; } }

		public static readonly DependencyProperty EcologSpawnCountProperty =
			DependencyProperty.Register(nameof(EcologSpawnCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(3.ToString(), OnPropertyChanged));
		public string EcologSpawnCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(EcologSpawnCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(EcologSpawnCountProperty, stData);
			}
		}
		public string ParameterEcologSpawnCountText { get { return Lang.Instance.EcologSpawnCountTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Defaults to false. It is saved alongside CampfireMinDist (default "30"). The two are
		/// copied into the model separately, so the distance is stored whether or not this switch
		/// is on.
		/// </summary>
		public static readonly DependencyProperty IsEnabledSpawnOnCampfireProperty =
			DependencyProperty.Register(nameof(IsEnabledSpawnOnCampfire),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(false, OnPropertyChanged));
		public bool IsEnabledSpawnOnCampfire
		{
			get { return (bool)GetValue(IsEnabledSpawnOnCampfireProperty); }
			set { SetValue(IsEnabledSpawnOnCampfireProperty, value); }
		}
		public string ParameterIsEnabledSpawnOnCampfireText
		{
			get { return Lang.Instance.IsEnabledSpawnOnCampfireTextParameterStalkerAnomaly.Trans; }
		}

		/// <summary>
		/// Default "30". It passes through the same string-to-int path as the counts, so "30"
		/// reaches the model as 30.
		/// </summary>
		public static readonly DependencyProperty CampfireMinDistProperty =
			DependencyProperty.Register(nameof(CampfireMinDist),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(30.ToString(), OnPropertyChanged));
		public string CampfireMinDist
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(CampfireMinDistProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(CampfireMinDistProperty, stData);
			}
		}
		public string ParameterCampfireMinDistText { get { return Lang.Instance.CampfireMinDistTextParameterStalkerAnomaly.Trans; } }

		/// <summary>
		/// Default true. OnChangeParameters copies it in the block with the cooldown timers, not in
		/// the block with the spawn counts.
		/// </summary>
		public static readonly DependencyProperty IsEnabledGroupSpawnsProperty =
			DependencyProperty.Register(nameof(IsEnabledGroupSpawns),
				typeof(bool), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(true, OnPropertyChanged));
		public bool IsEnabledGroupSpawns
		{
			get { return (bool)GetValue(IsEnabledGroupSpawnsProperty); }
			set { SetValue(IsEnabledGroupSpawnsProperty, value); }
		}
		public string ParameterIsEnabledGroupSpawnsText
		{
			get { return Lang.Instance.IsEnabledGroupSpawnsTextParameterStalkerAnomaly.Trans; }
		}

		/// <summary>
		/// Default "5000", the largest default here. Example round trip: the text "5000" becomes
		/// the int 5000 in OnChangeParameters, and on load int.ToString turns it back into "5000"
		/// before the setter runs the natural-number helper on it.
		/// </summary>
		public static readonly DependencyProperty MoneyCountProperty =
			DependencyProperty.Register(nameof(MoneyCount),
				typeof(string), typeof(ParametersViewModelStalkerAnomaly),
				new PropertyMetadata(5000.ToString(), OnPropertyChanged));
		public string MoneyCount
		{
			get
			{
				return NaturalNumberConverter.SafeGetNaturalNumber(GetValue(MoneyCountProperty));
			}
			set
			{
				var stData = NaturalNumberConverter.SafeGetNaturalNumber(value);
				SetValue(MoneyCountProperty, stData);
			}
		}
		public string ParameterMoneyCountText { get { return Lang.Instance.MoneyCountTextParameterStalkerAnomaly.Trans; } }

		#endregion

		/// <summary>
		/// Title for the spawn-count group. It is a plain label fetched from Lang.Instance and has
		/// no dependency property or model field behind it.
		/// </summary>
		public string SpawnAmountBlockTitle
		{
			get { return Lang.Instance.SpawnAmountBlockTitleStalkerAnomaly.Trans; }
		}

		/// <summary>
		/// Built fresh on every save and every load from the install path gameInfo reports at that
		/// moment, so the next call picks up a changed install path. The tail uses backslash
		/// separators. Path.Combine adds a separator only when InstallPath lacks one, so D:\Game
		/// and D:\Game\ both give D:\Game\gamedata\scripts\chaos_tricks\settings.data.
		/// </summary>
		private string GetSettingPath()
		{
			return System.IO.Path.Combine(gameInfo.GetCommonGameSettings().InstallPath, 
				@"gamedata\scripts\chaos_tricks\settings.data");
		}

		/// <summary>
		/// Rebuilds the whole model from the panel rather than only the changed field, then saves
		/// and sends. The static callback calls it once per accepted property change. Numeric
		/// strings are read through their getters and converted by Tools.SafeConvertToInt with 0 as
		/// its second argument. Booleans are copied unchanged.
		/// </summary>
		public void OnChangeParameters()
		{
			// Stops here while OnMenuParametersSelected is pushing loaded values. Without this
			// check, the first assignment there would copy the panel's other, still old values
			// over the freshly loaded model and save them. For example, a loaded
			// StalkersSpawnCount of 5 would be replaced by the panel's 3 before its own line was
			// reached.
			if (isParametersLoading)
				return;

			// When the model has no Parameters object, the copy is skipped, but the save and the
			// send after this block still run.
			if (model.Parameters != null)
			{
				// AutosaveCostLimit is read through its getter here, so its text has already
				// passed the natural-number helper before SafeConvertToInt sees it.
				model.Parameters.AutosaveCostLimit =
					Tools.SafeConvertToInt(AutosaveCostLimit, 0);
				model.Parameters.NeedReplaceWeapon = NeedReplaceWeapon;
				model.Parameters.NeedAutosave = NeedAutosave;

				model.Parameters.MinSpawnRangeOffset = Tools.SafeConvertToInt(MinSpawnRangeOffset, 0);
				model.Parameters.MaxSpawnRangeOffset = Tools.SafeConvertToInt(MaxSpawnRangeOffset, 0);
				model.Parameters.NeedShowSpawnAnimation = NeedShowSpawnAnimation;

				model.Parameters.IsEnabledHealOnMedkitHelper = IsEnabledHealOnMedkitHelper;
				model.Parameters.IsGiveImmortalOnSave = IsGiveImmortalOnSave;
				model.Parameters.IsEnabledImmortalityOnLoadHelper = IsEnabledImmortalityOnLoadHelper;
				model.Parameters.IsEnabledImmortalityOnTeleportHelper = IsEnabledImmortalityOnTeleportHelper;

				model.Parameters.GlobalCooldownTimer = Tools.SafeConvertToInt(GlobalCooldownTimer, 0);
				model.Parameters.GlobalCooldownAlertTimer = Tools.SafeConvertToInt(GlobalCooldownAlertTimer, 0);
				model.Parameters.IsEnabledGroupSpawns = IsEnabledGroupSpawns;
				model.Parameters.MoneyCount = Tools.SafeConvertToInt(MoneyCount, 0);
				model.Parameters.IsEnabledSpawnOnCampfire = IsEnabledSpawnOnCampfire;
				model.Parameters.CampfireMinDist = Tools.SafeConvertToInt(CampfireMinDist, 0);


				// Nothing reads the model until the save below, so the order of the assignments in
				// this block has no effect on what is written.
				model.Parameters.GaussAmmoCount = Tools.SafeConvertToInt(GaussAmmoCount, 0);
				model.Parameters.WeaponAmmoCoeff = Tools.SafeConvertToInt(WeaponAmmoCoeff, 0);
				model.Parameters.StalkersSpawnCount = Tools.SafeConvertToInt(StalkersSpawnCount, 0);
				model.Parameters.CskiesSpawnCount = Tools.SafeConvertToInt(CskiesSpawnCount, 0);
				model.Parameters.DutiesSpawnCount = Tools.SafeConvertToInt(DutiesSpawnCount, 0);
				model.Parameters.FreedomsSpawnCount = Tools.SafeConvertToInt(FreedomsSpawnCount, 0);
				model.Parameters.GaussAmmoCount = Tools.SafeConvertToInt(GaussAmmoCount, 0);
				model.Parameters.BanditsSpawnCount = Tools.SafeConvertToInt(BanditsSpawnCount, 0);
				model.Parameters.KillersSpawnCount = Tools.SafeConvertToInt(KillersSpawnCount, 0);
				model.Parameters.MilitariesSpawnCount = Tools.SafeConvertToInt(MilitariesSpawnCount, 0);
				model.Parameters.MonolithsSpawnCount = Tools.SafeConvertToInt(MonolithsSpawnCount, 0);
				model.Parameters.DogsSpawnCount = Tools.SafeConvertToInt(DogsSpawnCount, 0);
				model.Parameters.BoarsSpawnCount = Tools.SafeConvertToInt(BoarsSpawnCount, 0);
				model.Parameters.CatsSpawnCount = Tools.SafeConvertToInt(CatsSpawnCount, 0);
				model.Parameters.ZombiesSpawnCount = Tools.SafeConvertToInt(ZombiesSpawnCount, 0);
				model.Parameters.ZombiesWithWeaponSpawnCount = Tools.SafeConvertToInt(ZombiesWithWeaponSpawnCount, 0);
				model.Parameters.FracturesSpawnCount = Tools.SafeConvertToInt(FracturesSpawnCount, 0);
				model.Parameters.SnorksSpawnCount = Tools.SafeConvertToInt(SnorksSpawnCount, 0);
				model.Parameters.BloodsuckerSpawnCount = Tools.SafeConvertToInt(BloodsuckerSpawnCount, 0);
				model.Parameters.LurkersSpawnCount = Tools.SafeConvertToInt(LurkersSpawnCount, 0);
				model.Parameters.ChimerasSpawnCount = Tools.SafeConvertToInt(ChimerasSpawnCount, 0);
				model.Parameters.GiantsSpawnCount = Tools.SafeConvertToInt(GiantsSpawnCount, 0);
				model.Parameters.BurersSpawnCount = Tools.SafeConvertToInt(BurersSpawnCount, 0);
				model.Parameters.ControllersSpawnCount = Tools.SafeConvertToInt(ControllersSpawnCount, 0);
				model.Parameters.IsSpawnDogWithController = IsSpawnDogWithController;
				model.Parameters.PseudodogsSpawnCount = Tools.SafeConvertToInt(PseudodogsSpawnCount, 0);
				model.Parameters.TushkanoSpawnCount = Tools.SafeConvertToInt(TushkanoSpawnCount, 0);
				model.Parameters.EcologSpawnCount = Tools.SafeConvertToInt(EcologSpawnCount, 0);
			}
			// Runs after the copy, so the file reflects the panel. The update command then goes to
			// the game through gameInfo. Both steps happen on every accepted change that is not
			// suppressed by the loading flag.
			model.SaveParameters(GetSettingPath());
			model.SendCommandUpdateParametersInGame(gameInfo);
		}

		/// <summary>
		/// Raised only by OnMenuParametersSelected for the length of its push and read only by
		/// OnChangeParameters. It is a plain field. Dependency properties can only be set on their
		/// owner's thread, so the setters in the load pass and the callbacks they trigger all run
		/// on that one thread.
		/// </summary>
		private bool isParametersLoading = false;

		/// <summary>
		/// Loads the settings file into the model and then copies every value into the panel. Ints
		/// go back as int.ToString strings through the CLR setters, so they get the same
		/// natural-number handling as typed text. Because the flag is up, none of these assignments
		/// saves or sends, and the file is not rewritten just because it was loaded.
		/// </summary>
		public override void OnMenuParametersSelected()
		{
			// Raised before LoadParameters so that no callback can save between the load and the
			// last assignment below.
			isParametersLoading = true;

			// Reads from the same path that OnChangeParameters writes to, as built by
			// GetSettingPath.
			model.LoadParameters(GetSettingPath());

			// If the load leaves Parameters null, the panel keeps its current values. On a first
			// open those are the registered defaults.
			if (model.Parameters != null)
			{
				// Each assignment here can raise OnPropertyChanged. The callback reaches
				// OnChangeParameters, which returns at once because the flag is set.
				AutosaveCostLimit = model.Parameters.AutosaveCostLimit.ToString();
				NeedReplaceWeapon = model.Parameters.NeedReplaceWeapon;
				NeedAutosave = model.Parameters.NeedAutosave;

				MinSpawnRangeOffset = model.Parameters.MinSpawnRangeOffset.ToString();
				MaxSpawnRangeOffset = model.Parameters.MaxSpawnRangeOffset.ToString();
				NeedShowSpawnAnimation = model.Parameters.NeedShowSpawnAnimation;

				IsEnabledHealOnMedkitHelper = model.Parameters.IsEnabledHealOnMedkitHelper;
				IsGiveImmortalOnSave = model.Parameters.IsGiveImmortalOnSave;
				IsEnabledImmortalityOnLoadHelper = model.Parameters.IsEnabledImmortalityOnLoadHelper;
				IsEnabledImmortalityOnTeleportHelper = model.Parameters.IsEnabledImmortalityOnTeleportHelper;

				GlobalCooldownTimer = model.Parameters.GlobalCooldownTimer.ToString();
				GlobalCooldownAlertTimer = model.Parameters.GlobalCooldownAlertTimer.ToString();
				IsEnabledGroupSpawns = model.Parameters.IsEnabledGroupSpawns;
				MoneyCount = model.Parameters.MoneyCount.ToString();
				IsEnabledSpawnOnCampfire = model.Parameters.IsEnabledSpawnOnCampfire;
				CampfireMinDist = model.Parameters.CampfireMinDist.ToString();


				// The values come back in the same grouping used by OnChangeParameters, so each
				// model field is paired with the property that writes it.
				GaussAmmoCount = model.Parameters.GaussAmmoCount.ToString();
				WeaponAmmoCoeff = model.Parameters.WeaponAmmoCoeff.ToString();
				StalkersSpawnCount = model.Parameters.StalkersSpawnCount.ToString();
				CskiesSpawnCount = model.Parameters.CskiesSpawnCount.ToString();
				DutiesSpawnCount = model.Parameters.DutiesSpawnCount.ToString();
				FreedomsSpawnCount = model.Parameters.FreedomsSpawnCount.ToString();
				GaussAmmoCount = model.Parameters.GaussAmmoCount.ToString();
				BanditsSpawnCount = model.Parameters.BanditsSpawnCount.ToString();
				KillersSpawnCount = model.Parameters.KillersSpawnCount.ToString();
				MilitariesSpawnCount = model.Parameters.MilitariesSpawnCount.ToString();
				MonolithsSpawnCount = model.Parameters.MonolithsSpawnCount.ToString();
				DogsSpawnCount = model.Parameters.DogsSpawnCount.ToString();
				BoarsSpawnCount = model.Parameters.BoarsSpawnCount.ToString();
				CatsSpawnCount = model.Parameters.CatsSpawnCount.ToString();
				ZombiesSpawnCount = model.Parameters.ZombiesSpawnCount.ToString();
				ZombiesWithWeaponSpawnCount = model.Parameters.ZombiesWithWeaponSpawnCount.ToString();
				FracturesSpawnCount = model.Parameters.FracturesSpawnCount.ToString();
				SnorksSpawnCount = model.Parameters.SnorksSpawnCount.ToString();
				BloodsuckerSpawnCount = model.Parameters.BloodsuckerSpawnCount.ToString();
				LurkersSpawnCount = model.Parameters.LurkersSpawnCount.ToString();
				ChimerasSpawnCount = model.Parameters.ChimerasSpawnCount.ToString();
				GiantsSpawnCount = model.Parameters.GiantsSpawnCount.ToString();
				BurersSpawnCount = model.Parameters.BurersSpawnCount.ToString();
				ControllersSpawnCount = model.Parameters.ControllersSpawnCount.ToString();
				IsSpawnDogWithController = model.Parameters.IsSpawnDogWithController;
				PseudodogsSpawnCount = model.Parameters.PseudodogsSpawnCount.ToString();
				TushkanoSpawnCount = model.Parameters.TushkanoSpawnCount.ToString();
				EcologSpawnCount = model.Parameters.EcologSpawnCount.ToString();
			}

			// Lowered at the end so later edits save again. The values set above have already
			// passed through their callbacks, so lowering the flag by itself triggers no save.
			isParametersLoading = false;
		}
	}
}
