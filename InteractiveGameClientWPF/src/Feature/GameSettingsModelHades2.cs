/*
 * Adds a script-patching step to the inherited install, uninstall and launch flow, and supplies an
 * events generator with this game's spawn settings. The patch happens only when the selected mod
 * version is the standalone one. Install runs the base install and then prepends a mod import line
 * to the game's RoomLogic.lua. RunGame re-applies that line before every launch, and Uninstall
 * removes it before the base uninstall runs. Both the patch and the revert check for the line
 * first and log any exception instead of throwing. GetEventsGenerator builds a nested generator
 * that appends five spawn values to the base event string, using defaults when no parameters
 * object is available.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using HelperIO;
using EventsIO;
using EventsIO.Interfaces;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelHades2 : GameSettingsModelVersionListValidateExe
    {
        /// <summary>
        /// This exact text is used both to detect and to remove the patch, so a file patched with a
        /// different text is not recognised by RevertPatchScriptFile.
        /// </summary>
        protected const string SCRIPT_MOD_IMPORT_TEXT = "Import \"../Mods/ChaosTricks/ChaosTricksMod.lua\"";

        public GameSettingsModelHades2(GameNames name, string defaultVersionId, string defaultOldVersionId, System.Collections.Generic.Dictionary<string, VersionInfo> versions) : base(name, defaultVersionId, defaultOldVersionId, versions)
        {
        }

        /// <summary>
        /// This may be null, or may return null; the generator then uses the ParametersModelHades2
        /// defaults for every value.
        /// </summary>
        public Func<ParametersModelHades2> FactoryModParameters { get; set; }

        public override IEventsGenerator GetEventsGenerator()
        {
            // The factory is invoked on each call, so each generator receives whatever parameters
            // object the factory returns at that moment.
            return new Hades2Generator(FactoryModParameters?.Invoke());
        }

        /// <summary>
        /// SettingsData.InstallPath is read on each access, so the path follows the install path
        /// currently stored in settings.
        /// </summary>
        protected string RoomManagerPath => Path.Combine(SettingsData.InstallPath, "Content", "Scripts", "RoomLogic.lua");

        /// <summary>
        /// The selected version id is compared with the enum member's name; every other version
        /// skips patching in Install, Uninstall and RunGame.
        /// </summary>
        private bool NeedPatchCurrentVersion => SelectedModVersion.VersionId == Hades2Version.standalone.ToString();

        protected void PatchScriptFile()
        {
            try
            {
                string roomManagerPath = RoomManagerPath;
                // Access is adjusted before the read and write below, and any failure here falls
                // into the same catch.
                AccessControlHelper.SetFileFullAccess(roomManagerPath, HelperLog.LogWithConsole);
                string oldData = File.ReadAllText(roomManagerPath);
                // The Contains check keeps repeated calls (Install, then every RunGame) from
                // stacking the line: it is written once.
                if (oldData.Contains(SCRIPT_MOD_IMPORT_TEXT) == false)
                {
                    // The line goes first, followed by a newline; for example, a file "A" becomes
                    // the import line, a newline, then "A".
                    File.WriteAllText(roomManagerPath, $"{SCRIPT_MOD_IMPORT_TEXT}{Environment.NewLine}{oldData}");
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so Install and RunGame carry on whether
                // or not the patch succeeded.
                HelperLog.LogWithConsole($"Hades2 adding mod import error: {e}");
            }
        }

        protected void RevertPatchScriptFile()
        {
            try
            {
                string roomManagerPath = RoomManagerPath;
                AccessControlHelper.SetFileFullAccess(roomManagerPath, HelperLog.LogWithConsole);
                string newData = File.ReadAllText(roomManagerPath);
                if (newData.Contains(SCRIPT_MOD_IMPORT_TEXT))
                {
                    // Replace removes every occurrence of the text but not the newline
                    // PatchScriptFile added after it, so the restored file begins with that
                    // newline.
                    File.WriteAllText(roomManagerPath, newData.Replace(SCRIPT_MOD_IMPORT_TEXT, ""));
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"Hades2 removing mod import error: {e}");
            }
        }

        public override async Task Install(string installPath, Action<string> errorUI = null)
        {
            // The base install is awaited first, and only then is the script patched.
            await base.Install(installPath, errorUI);
            if (NeedPatchCurrentVersion)
            {
                PatchScriptFile();
            }
        }

        public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
        {
            // The script is restored before the base uninstall runs.
            if (NeedPatchCurrentVersion)
            {
                RevertPatchScriptFile();
            }
            base.Uninstall(errorUI, true);
        }

        public override void RunGame(Action<string> errorUI)
        {
            if (NeedPatchCurrentVersion)
            {
                // Patching again at launch puts the line back if the script was restored or
                // rewritten since install.
                PatchScriptFile();
            }
            base.RunGame(errorUI);
        }

        private class Hades2Generator : EventsGenerator
        {
            private readonly ParametersModelHades2 modParameter;

            public Hades2Generator(ParametersModelHades2 modParameter)
            {
                this.modParameter = modParameter;
            }

            public override string Generate()
            {
                // Each value falls back separately to its default when modParameter is null.
                string spawnPower = modParameter?.SpawnPower ?? ParametersModelHades2.DefaultSpawnPower;
                int spawnMaxCount = modParameter?.SpawnMaxCount ?? ParametersModelHades2.DefaultSpawnMaxCount;
                bool isSpawnBalanceEnabled = modParameter?.IsSpawnBalanceEnabled ?? ParametersModelHades2.DefaultIsSpawnBalanceEnabled;
                bool isEliteChanceEnabled = modParameter?.IsEliteChanceEnabled ?? ParametersModelHades2.DefaultIsEliteChanceEnabled;
                int eliteMaxChance = modParameter?.EliteMaxChance ?? ParametersModelHades2.DefaultEliteMaxChance;
                string res = base.Generate();
                // The inherited data is replaced with a fresh EventsData once the base string has
                // been built.
                data = new EventsData();
                // Each pair is appended as separator, key, equal sign and value; the booleans are
                // formatted by interpolation as "True" or "False".
                res += $"{encoderParams.ClientAppSep}spawn_power{encoderParams.ClientAppEqual}{spawnPower}";
                res += $"{encoderParams.ClientAppSep}spawn_max_count{encoderParams.ClientAppEqual}{spawnMaxCount}";
                res += $"{encoderParams.ClientAppSep}is_spawn_balance_enabled{encoderParams.ClientAppEqual}{isSpawnBalanceEnabled}";
                res += $"{encoderParams.ClientAppSep}is_elite_chance_enabled{encoderParams.ClientAppEqual}{isEliteChanceEnabled}";
                res += $"{encoderParams.ClientAppSep}elite_max_chance{encoderParams.ClientAppEqual}{eliteMaxChance}";
                return res;
            }

        }
    }
}
