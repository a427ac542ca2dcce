/*
 * Settings model for games that offer several selectable modes. It holds the mode list, marks the
 * mode whose id matches the saved SelectedModeId, starts the game through LauncherManager and
 * checks an install folder for known executables. Load runs from the constructor, and its
 * exceptions are logged, so construction still completes. Static helpers look modes up by game and
 * id in ModesDict, whose one entry is built from MODES_GTA5; failed lookups fall back to the error
 * icon or Tools.Error.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.LauncherManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelModes : GameSettingsModel
    {
        /// <summary>
        /// Passed to LauncherManager.RunGame; false by default.
        /// </summary>
        public bool forceSteam = false;
        public readonly ModeInfo[] modesInfo;
        public string executableFileName;
        /// <summary>
        /// When this is null or empty, IsValidInstall skips the executable check.
        /// </summary>
        public string[] validatingExecutableFileNames;
        public GameSettingsModelModes(GameNames name, ModeInfo[] modesInfo) : base(name, false)
        {
            HelperLog.LogConsole($"{nameof(GameSettingsModelValidateExe)} name={this.Name}");
            // This must be assigned before Load, which iterates modesInfo.
            this.modesInfo = modesInfo;
            try
            {
                Load();
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole($"GameSettingsModel name={this.Name} load error: {ex}");
            }
        }
        public LauncherGameInfo LauncherGameInfo { get; set; }
        /// <summary>
        /// Does nothing without LauncherGameInfo. A failed launch is only logged; errorUI is not
        /// invoked.
        /// </summary>
        public override void RunGame(Action<string> errorUI)
        {
            if (LauncherGameInfo == null)
                return;
            if (LauncherManager.RunGame(SettingsData.InstallPath, LauncherGameInfo, forceSteam))
            {
                HelperLog.LogWithConsole($"{nameof(GameSettingsModelModes)}->{this.name} was run");
                return;
            }
            HelperLog.LogWithConsole($"[WARN] {nameof(GameSettingsModelModes)}->{this.name} run fails");
        }
        /// <summary>
        /// The base check runs first. After that, the folder is valid if at least one listed
        /// executable exists, and the error message names only the first one.
        /// </summary>
        public override bool IsValidInstall(string installPath, Action<string> errorUI)
        {
            try
            {
                if (base.IsValidInstall(installPath, errorUI) == false)
                    return false;
                string[] echExes = validatingExecutableFileNames;
                if (echExes == null || echExes.Length == 0)
                    return true;
                bool exeNotFound = true;
                foreach (var echExe in echExes)
                {
                    if (File.Exists($@"{Path.Combine(installPath, installPath, echExe)}"))
                    {
                        exeNotFound = false;
                        break;
                    }
                }
                if (exeNotFound)
                {
                    string error = Lang.Instance.ModInstallErrorWrongExe.Trans;
                    string gamePretty = GameNamesMethods.GetPrettyName(this.NameEnum);
                    // The message joins the translated error, the pretty game name, " - " and the
                    // first executable name.
                    errorUI?.Invoke($"{error}{gamePretty} - {echExes[0]}.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method falls through to return true, so a
                // validation that throws counts as valid.
                HelperIO.HelperLog.LogWithConsole($"[WARN] {nameof(GameSettingsModelModes)}->{this.name}: fails to validate target exe {ex}");
            }
            return true;
        }
        /// <summary>
        /// After the base load, marks only the modes matching the saved id as selected. For
        /// example, a saved "koth" selects koth and clears the others. An unknown or missing id
        /// logs an error, selects the first mode and rewrites SelectedModeId to its id.
        /// </summary>
        public override void Load()
        {
            base.Load();
            bool selectedInfoFound = false;
            string selectedId = SettingsData.SelectedModeId;
            foreach (var mi in modesInfo)
            {
                if (selectedId == mi.modeId)
                {
                    // This overrides any IsSelected value set when the list was built, such as the
                    // one on city_delivery.
                    mi.DataUI.IsSelected = true;
                    selectedInfoFound = true;
                }
                else
                {
                    mi.DataUI.IsSelected = false;
                }
            }
            if (!selectedInfoFound)
            {
                HelperLog.LogWithConsole($"Selecting loaded mode error: can't find mode with id {selectedId} for {Name}");
                if (modesInfo.Length > 0)
                {
                    var miFirst = modesInfo[0];
                    SettingsData.SelectedModeId = miFirst.modeId;
                    miFirst.DataUI.IsSelected = true;
                }
                else
                {
                    HelperLog.LogWithConsole($"Selecting loaded mode error: empty mode list for {Name}");
                }
            }
        }
        /// <summary>
        /// Reports installed for any install path.
        /// </summary>
        public override bool IsInstalled => true;
        public override bool SupportsModes()
        {
            return true;
        }
        public override string GetSelectedModeId()
        {
            return SettingsData.SelectedModeId;
        }
        public static BitmapImage GetModeSmallIconImage(GameNames gameId, string modeId)
        {
            return GetModeInfo(gameId, modeId)?.DataUI?.SmallIconImage ?? Tools.ErrorIconImage;
        }
        public static string GetModeName(GameNames gameId, string modeId)
        {
            return GetModeInfo(gameId, modeId)?.DataUI?.Name ?? Tools.Error;
        }
        /// <summary>
        /// Returns null for a null or empty id, an unknown game, a null list, or no match;
        /// otherwise the first mode with that id.
        /// </summary>
        public static ModeInfo GetModeInfo(GameNames gameId, string modeId)
        {
            if (string.IsNullOrEmpty(modeId))
                return null;
            if (ModesDict.TryGetValue(gameId, out var listModes))
            {
                if (listModes == null)
                {
                    HelperLog.LogWithConsole($"GetModeInfo error: null list when find {gameId} {modeId}");
                    return null;
                }
                foreach (var m in listModes)
                {
                    if (m.modeId == modeId)
                        return m;
                }
            }
            return null;
        }
        /// <summary>
        /// Prefixes the pack URI of the game images folder and falls back to the error icon when
        /// loading returns null.
        /// </summary>
        protected static BitmapImage SafeLoadGameImage_AbsolutePath(string fileName)
        {
            return Tools.SafeLoadImage("pack://application:,,,/Resources/GamesImages/" + fileName, UriKind.Absolute) ?? Tools.ErrorIconImage;
        }
        /// <summary>
        /// Built once during static initialization, so lookups through it return the same ModeInfo
        /// objects every time.
        /// </summary>
        public static readonly Dictionary<GameNames, ModeInfo[]> ModesDict = new()
        {
            { GameNames.gta5_modes, MODES_GTA5 },
        };

        /// <summary>
        /// Each read builds a new array with freshly loaded images, separate from the array stored
        /// in ModesDict.
        /// </summary>
        public static ModeInfo[] MODES_GTA5
        {
            get
            {
                return new[] {
                    new ModeInfo{ modeId="survival", DataUI = new ModeInfoUI {
                        Name = "survival",
                        SmallIconImage = SafeLoadGameImage_AbsolutePath("gta5_icon.png"),
                    } },
                    new ModeInfo {
                        modeId="city_delivery",
                        DataUI = new ModeInfoUI {
                            Name = "city_delivery",
                            Description="test description 1",
                            Tags = new[]{
                                new ModeInfoUI.ModeInfoTag{Name = "survival"},
                                new ModeInfoUI.ModeInfoTag{Name = "new", IsNew=true},
                            },
                            IsSelected = true,
                        },
                    },
                    new ModeInfo{ modeId="koth", DataUI = new ModeInfoUI{Name = "KING OF THE HILL"} },
                    new ModeInfo{ modeId="point_city", DataUI = new ModeInfoUI{ Name = @"point_city" } },
                    new ModeInfo{ modeId="point_rock", DataUI = new ModeInfoUI{ Name = @"point_rock" } },
            };
            }
        }

        public class ModeInfo
        {
            /// <summary>
            /// The key matched against SelectedModeId by Load and against the requested id by
            /// GetModeInfo.
            /// </summary>
            public string modeId;
            public ModeInfoUI DataUI { get; set; }
        }
        public class ModeInfoUI
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public BitmapImage SmallIconImage { get; set; }
            public BitmapImage PortraitImage { get; set; }
            public ModeInfoTag[] Tags { get; set; }
            /// <summary>
            /// Set by Load to reflect the saved selection.
            /// </summary>
            public bool IsSelected { get; set; }
            public class ModeInfoTag
            {
                public string Name { get; set; }
                public bool IsNew { get; set; }
            }
        }
    }
}
