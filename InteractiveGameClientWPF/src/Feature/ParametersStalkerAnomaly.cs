/*
 * Settings for one game's mod, with a public const default for each tunable value and properties
 * mostly initialized from those constants. Three older JSON key names, IsNeedAutosave,
 * IsNeedReplaceWeapon and IsNeedShowSpawnAnimation, are still accepted on load through private
 * write-only properties that forward into the current ones, while saving writes only the current
 * names. Properties are grouped into common behaviour, faction spawn counts and creature spawn
 * counts.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class ParametersStalkerAnomaly: GameParametersBase
    {
        /// <summary>
        /// Constants, so they cannot be reassigned at run time; most seed the property with the
        /// same name minus Default, while NeedAutosave and AutosaveCostLimit rely on the type
        /// defaults false and 0, which equal their constants.
        /// </summary>
        public const bool DefaultNeedAutosave = false; 
        public const bool DefaultNeedReplaceWeapon = true;
        public const int DefaultAutosaveCostLimit = 0;
        public const int DefaultMinSpawnRangeOffset = 7;
        public const int DefaultMaxSpawnRangeOffset = 9; 

        public const bool DefaultNeedShowSpawnAnimation = true; 
        public const bool DefaultIsEnabledHealOnMedkitHelper = true;
        public const bool DefaultIsGiveImmortalOnSave = true;
        public const bool DefaultIsEnabledImmortalityOnLoadHelper = true;
        public const bool DefaultIsEnabledImmortalityOnTeleportHelper = true;
        public const int DefaultGlobalCooldownTimer = 0; 
        public const int DefaultGlobalCooldownAlertTimer = 15;
        public const bool DefaultIsEnabledSpawnOnCampfire = false;
        public const int DefaultCampfireMinDist = 30;
        public const bool DefaultIsEnabledGroupSpawns = true;

        public const int DefaultMoneyCount = 5000;
        public const int DefaultGaussAmmoCount = 10;
        public const int DefaultWeaponAmmoCoeff = 5;

        public const int DefaultStalkersSpawnCount = 3;
        public const int DefaultCskiesSpawnCount = 3;
        public const int DefaultDutiesSpawnCount = 3;
        public const int DefaultFreedomsSpawnCount = 3;
        public const int DefaultBanditsSpawnCount = 3;
        public const int DefaultKillersSpawnCount = 3;
        public const int DefaultMilitariesSpawnCount = 3;
        public const int DefaultMonolithsSpawnCount = 3;
        public const int DefaultDogsSpawnCount = 4;
        public const int DefaultBoarsSpawnCount = 3;
        public const int DefaultCatsSpawnCount = 3;
        public const int DefaultZombiesSpawnCount = 4;
        public const int DefaultZombiesWithWeaponSpawnCount = 2;
        public const int DefaultFracturesSpawnCount = 6;
        public const int DefaultSnorksSpawnCount = 4;
        public const int DefaultBloodsuckerSpawnCount = 3;
        public const int DefaultLurkersSpawnCount = 4;
        public const int DefaultChimerasSpawnCount = 1;
        public const int DefaultGiantsSpawnCount = 1;
        public const int DefaultBurersSpawnCount = 2;
        public const int DefaultControllersSpawnCount = 1;
        public const bool DefaultIsSpawnDogWithController = true;
        public const int DefaultPseudodogsSpawnCount = 1;
        public const int DefaultTushkanoSpawnCount = 10;
        public const int DefaultEcologSpawnCount = 3;

        /// <summary>
        /// Explicit empty parameterless constructor; all starting values come from the property
        /// initializers.
        /// </summary>
        public ParametersStalkerAnomaly()
        { 
        }

        /*Common*/
        public bool NeedAutosave { get; set; }

        /// <summary>
        /// Private and set-only: the attribute lets the JSON reader fill it from the old key, which
        /// then writes NeedAutosave; with no getter it is never written out. If a file holds both
        /// keys, whichever appears later wins.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IsNeedAutosave")]
        private bool NeedAutosave_BackwardCompatibility { set { NeedAutosave = value; } }

        /// <summary>
        /// No initializer, so it starts at 0, the same as DefaultAutosaveCostLimit.
        /// </summary>
        public int AutosaveCostLimit { get; set; }

        public bool NeedReplaceWeapon { get; set; } = DefaultNeedReplaceWeapon;

        /// <summary>
        /// Same old-key forwarding as above, into NeedReplaceWeapon.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IsNeedReplaceWeapon")]
        private bool NeedReplaceWeapon_BackwardCompatibility { set { NeedReplaceWeapon = value; } }

        /// <summary>
        /// Stored as two independent values, 7 and 9 by default; this class does not compare them.
        /// </summary>
        public int MinSpawnRangeOffset { get; set; } = DefaultMinSpawnRangeOffset;

        public int MaxSpawnRangeOffset { get; set; } = DefaultMaxSpawnRangeOffset;

        public bool NeedShowSpawnAnimation { get; set; } = DefaultNeedShowSpawnAnimation;

        /// <summary>
        /// Old-key forwarding into NeedShowSpawnAnimation.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IsNeedShowSpawnAnimation")]
        private bool NeedShowSpawnAnimation_BackwardCompatibility { set { NeedShowSpawnAnimation = value; } }

        /// <summary>
        /// This and the next three helper and immortality switches all default to true.
        /// </summary>
        public bool IsEnabledHealOnMedkitHelper { get; set; } = DefaultIsEnabledHealOnMedkitHelper;

        public bool IsGiveImmortalOnSave { get; set; } = DefaultIsGiveImmortalOnSave;

        public bool IsEnabledImmortalityOnLoadHelper { get; set; } = DefaultIsEnabledImmortalityOnLoadHelper;

        public bool IsEnabledImmortalityOnTeleportHelper { get; set; } = DefaultIsEnabledImmortalityOnTeleportHelper;

        /// <summary>
        /// Defaults to 0 while the alert timer defaults to 15; the two are set independently.
        /// </summary>
        public int GlobalCooldownTimer { get; set; } = DefaultGlobalCooldownTimer;

        public int GlobalCooldownAlertTimer { get; set; } = DefaultGlobalCooldownAlertTimer;

        public bool IsEnabledSpawnOnCampfire { get; set; } = DefaultIsEnabledSpawnOnCampfire;

        /// <summary>
        /// Kept even while IsEnabledSpawnOnCampfire is false, which is its default.
        /// </summary>
        public int CampfireMinDist { get; set; } = DefaultCampfireMinDist;

        public bool IsEnabledGroupSpawns { get; set; } = DefaultIsEnabledGroupSpawns;

        public int MoneyCount { get; set; } = DefaultMoneyCount;

        public int GaussAmmoCount { get; set; } = DefaultGaussAmmoCount;

        public int WeaponAmmoCoeff { get; set; } = DefaultWeaponAmmoCoeff;

        /*Stalkers*/
        public int StalkersSpawnCount { get; set; } = DefaultStalkersSpawnCount;

        /// <summary>
        /// Like StalkersSpawnCount above, each faction count through MonolithsSpawnCount starts at
        /// 3.
        /// </summary>
        public int CskiesSpawnCount { get; set; } = DefaultCskiesSpawnCount;

        public int DutiesSpawnCount { get; set; } = DefaultDutiesSpawnCount;

        public int FreedomsSpawnCount { get; set; } = DefaultFreedomsSpawnCount;

        public int BanditsSpawnCount { get; set; } = DefaultBanditsSpawnCount;

        public int KillersSpawnCount { get; set; } = DefaultKillersSpawnCount;

        public int MilitariesSpawnCount { get; set; } = DefaultMilitariesSpawnCount;

        public int MonolithsSpawnCount { get; set; } = DefaultMonolithsSpawnCount;

        /*Creatures*/
        public int DogsSpawnCount { get; set; } = DefaultDogsSpawnCount;

        /// <summary>
        /// Creature counts vary by kind, from 1 for ChimerasSpawnCount, GiantsSpawnCount,
        /// ControllersSpawnCount and PseudodogsSpawnCount up to 10 for TushkanoSpawnCount; this
        /// class sets no bounds on any of them.
        /// </summary>
        public int BoarsSpawnCount { get; set; } = DefaultBoarsSpawnCount;

        public int CatsSpawnCount { get; set; } = DefaultCatsSpawnCount;

        public int ZombiesSpawnCount { get; set; } = DefaultZombiesSpawnCount;

        public int ZombiesWithWeaponSpawnCount { get; set; } = DefaultZombiesWithWeaponSpawnCount;

        public int FracturesSpawnCount { get; set; } = DefaultFracturesSpawnCount;

        public int SnorksSpawnCount { get; set; } = DefaultSnorksSpawnCount;

        public int BloodsuckerSpawnCount { get; set; } = DefaultBloodsuckerSpawnCount;

        public int LurkersSpawnCount { get; set; } = DefaultLurkersSpawnCount;

        public int ChimerasSpawnCount { get; set; } = DefaultChimerasSpawnCount;

        public int GiantsSpawnCount { get; set; } = DefaultGiantsSpawnCount;

        public int BurersSpawnCount { get; set; } = DefaultBurersSpawnCount;

        public int ControllersSpawnCount { get; set; } = DefaultControllersSpawnCount;

        /// <summary>
        /// The only bool among the creature settings; it sits beside ControllersSpawnCount and
        /// defaults to true.
        /// </summary>
        public bool IsSpawnDogWithController { get; set; } = DefaultIsSpawnDogWithController;

        public int PseudodogsSpawnCount { get; set; } = DefaultPseudodogsSpawnCount;

        public int TushkanoSpawnCount { get; set; } = DefaultTushkanoSpawnCount;

        public int EcologSpawnCount { get; set; } = DefaultEcologSpawnCount;
    }
}
