/*
 * Sets up a game profile that treats an install folder as valid when a known executable is present
 * and starts the game either directly or through a launcher. The derived profile also maintains a
 * patched copy of one game script inside a mod folder. Install and every RunGame call first copy
 * the game's actor script into the mod folder and then rewrite its ReduceDamage function.
 * Uninstall deletes that mod folder again. A nested generator turns each queued event into one
 * script call line and then clears the event data for the next call.
 */
using EventsIO;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.LauncherManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using static InteractiveGameClientWPF.Feature.GameSettingsModel;
using static InteractiveGameClientWPF.HelperUI.Constants;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Game profile whose install check looks for executable files in the install folder and whose
    /// default launch starts ExecutableFileName from that folder.
    /// </summary>
    public class GameSettingsModelValidateExe: GameSettingsModel
    {
        public string ExecutableFileName { get; set; }

        public string ValidatingExecutableFileName { get; set; }
        /// <summary>
        /// When this array is null or empty, IsValidInstall falls back to the single
        /// ValidatingExecutableFileName, or to ExecutableFileName when that is blank.
        /// </summary>
        public string[] ValidatingExecutableFileNames { get; set; }


        protected bool IsFileExists(string installPath, string fname)
        {
            return File.Exists(Path.Combine(installPath, fname));
        }

        /// <summary>
        /// Runs the base checks first, then passes if at least one candidate file exists under
        /// installPath. If none is found, it reports an error naming the first candidate and
        /// returns false.
        /// </summary>
        public override bool IsValidInstall(string installPath, Action<string> errorUI)
        {
            if (!base.IsValidInstall(installPath, errorUI))
                return false;

            string[] validatingFileNames = ValidatingExecutableFileNames;
            if (validatingFileNames == null || validatingFileNames.Length == 0)
            {
                string pair = string.IsNullOrWhiteSpace(ValidatingExecutableFileName) ? ExecutableFileName : ValidatingExecutableFileName;
                validatingFileNames = new[] { pair };
            }

            // The flag starts true and is cleared on the first file found, so it ends true only
            // when no candidate exists.
            bool exists = true;
            foreach (string validatingFileName in validatingFileNames)
            {
                if (IsFileExists(installPath, validatingFileName))
                {
                    exists = false;
                    break;
                }
            }

            if (exists)
            {
                // Only the first candidate is named, e.g. with names {"a.exe", "b.exe"} and
                // neither present, the message ends in " - a.exe.".
                string formatErrors = $"{Lang.Instance.ModInstallErrorWrongExe.Trans}{GameNamesMethods.GetPrettyName(NameEnum)} - {validatingFileNames[0]}.";
                errorUI?.Invoke(formatErrors);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the main executable from the saved install path with DirectGameLaunchArgs and
        /// ignores whether the start succeeded.
        /// </summary>
        public override void RunGame(Action<string> errorUI)
        {
            string path = Path.Combine(SettingsData.InstallPath, ExecutableFileName);
            SafeStartProcess(path, isElevated: false, DirectGameLaunchArgs);
        }

        /// <summary>
        /// Catches and logs any launch exception and returns false, so callers never see it thrown.
        /// The working directory is set to the executable's own folder.
        /// </summary>
        protected bool SafeStartProcess(string path, bool isElevated, string args = "")
        {
            try
            {
                // GetDirectoryName returns null for a root path, so an empty string is used
                // instead.
                string workDir = Path.GetDirectoryName(path) ?? "";

                // When isElevated is true, the file is started directly with Process.Start.
                // Otherwise it goes through UserHelper.RunAsUser with the same arguments and
                // folder.
                if (isElevated)
                {
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        FileName = path,
                        WorkingDirectory = workDir,
                        Arguments = args,
                        UseShellExecute = false
                    };

                    Process.Start(info);
                    return true;
                }

                HelperIO.UserHelper.RunAsUser(path, args, workDir);
                return true;
            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole($"StartProcess game {Name} error: {error}");
                return false;
            }
        }





        /// <summary>
        /// Passes true to the base constructor so settings are loaded, and marks the profile as
        /// runnable.
        /// </summary>
        public GameSettingsModelValidateExe(GameNames name) : base(name, true)
        {
            HelperLog.LogConsole($"GameSettingsModelValidateExe name={Name}");
            IsRunnable = true;
        }

        /// <summary>
        /// Same as the one-argument constructor, but the caller decides whether the base
        /// constructor loads settings.
        /// </summary>
        public GameSettingsModelValidateExe(GameNames name, bool shouldLoadSettings) : base(name, shouldLoadSettings)
        {
            HelperLog.LogConsole($"GameSettingsModelValidateExe name={Name}, shouldLoadSettings {shouldLoadSettings}");
            IsRunnable = true;
        }
    }



    /// <summary>
    /// Profile that keeps a patched copy of the game's actor script under mods/modBitsForTricks and
    /// prefers launching through the launcher manager.
    /// </summary>
    public class GameSettingsModelWitcher3: GameSettingsModelValidateExe
    {
        /// <summary>
        /// Formats event data as a single script call string. The parameter object may be null, in
        /// which case defaults are used.
        /// </summary>
        private class WitcherGenerator : EventsGenerator
        {
            private readonly ParametersModelWitcher3 modParameter;

            public WitcherGenerator(ParametersModelWitcher3 modParameter)
            {
                this.modParameter = modParameter;
            }

            /// <summary>
            /// Builds the call from the current event data, then replaces data with a new
            /// EventsData so the next call starts empty.
            /// </summary>
            public override string Generate()
            {
                // The tag is "RU" only when the current language name equals that exact string;
                // any other language yields "EN".
                var lang = Lang.Instance.CurrentLang == "РУССКИЙ" ? "RU" : "EN";

                string power = "3";
                int isSuddenDeath = 1;


                if(modParameter != null)
                {
                    power = modParameter.EventsPower;
                    // Any value other than false, including an unset one if the property is
                    // nullable, gives 1.
                    isSuddenDeath = modParameter.IsSaveOnTriggerEvent != false ? 1 : 0;
                }

                // With event id "a", user "b" and no parameters this yields ez('a', "b", 3,,,,
                // "EN", 1); the four commas leave the middle arguments empty.
                string res = $"ez('{data.EventID}', \"{data.Username}\", {power},,,, \"{lang}\", {isSuddenDeath})";
                data = new EventsData();

                return res;
            }
        }

        public GameSettingsModelWitcher3(GameNames name) : base(name)
        {
            HelperLog.LogConsole($"Witcher3SettingsModel name={Name}");
        }


        // Возможность подмены FactoryModParameters из вне
        public Func<ParametersModelWitcher3> FactoryModParameters { get; set; }


        /// <summary>
        /// A new generator is created on each call, and the factory is invoked at that moment, so
        /// parameter changes take effect on the next generator. With no factory, the generator gets
        /// null and uses its defaults.
        /// </summary>
        public override IEventsGenerator GetEventsGenerator()
        {
            return new WitcherGenerator(FactoryModParameters?.Invoke());
        }

        /// <summary>
        /// Patches the script only if the base install left the profile marked as installed.
        /// </summary>
        public override async Task Install(string installPath, Action<string> errorUI = null)
        {
            await base.Install(installPath, errorUI);

            if (IsInstalled)
            {
                PrepareModPatch();
            }
        }

        /// <summary>
        /// The runMetric argument passed in is not forwarded; base.Uninstall always receives true.
        /// </summary>
        public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
        {
            // The path is read before the base call so the mod cleanup targets the folder that was
            // in use when uninstall began.
            string root = SettingsData.InstallPath;
            base.Uninstall(errorUI, runMetric: true);
            RemovePatcherGameActor(root);
        }

        /// <summary>
        /// Re-patches the script, then tries the launcher. If the launcher reports failure, it
        /// starts an executable directly with the same arguments.
        /// </summary>
        public override void RunGame(Action<string> errorUI)
        {
            LauncherGameInfo gameInfo = new LauncherGameInfo
            {
                SteamGameId = "292030",
                SteamArgs = "-net --launcher-skip"
            };

            var root = SettingsData.InstallPath;

            // Patching runs on every launch, so the mod copy is refreshed from the game's current
            // script each time.
            PrepareModPatch();

            if (LauncherManager.RunGame(root, gameInfo, false) == false)
            {
                string dstExePath = Path.Combine(root, ExecutableFileName);

                // Falls back to ValidatingExecutableFileName when ExecutableFileName is missing;
                // that file's existence is not checked.
                if(File.Exists(dstExePath) == false)
                    dstExePath = Path.Combine(root, ValidatingExecutableFileName);

                HelperLog.LogWithConsole($"run the game directly by exe {dstExePath}");
                SafeStartProcess(dstExePath, false, "-net --launcher-skip");
            }
        }



        /// <summary>
        /// Copy then patch, in that order, so the patch is applied to text freshly taken from the
        /// game's script. Any exception is logged and swallowed, so a failed patch never stops
        /// install or launch.
        /// </summary>
        public void PrepareModPatch()
        {
            try
            {
                string root = SettingsData.InstallPath;
                CopyGameActorToModsUnsafe(root);
                PatchModsGameActorUnsafe(root);
            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole($"GameSettingsModelWitcher3->PrepareModPatch error: {error}");
            }
        }
        /// <summary>
        /// Creates the destination folders first; the copy step needs them to exist.
        /// </summary>
        protected void CopyGameActorToModsUnsafe(string gameRoot)
        {
            string srcActorPath = GetGameActorPath(gameRoot);
            string dstModdedActorPath = GetModGameActorPath(gameRoot);

            HelperUpdater.CreateDirsForFile(dstModdedActorPath);
            HelperUpdater.UnsafeFileCopy(srcActorPath, dstModdedActorPath, HelperLog.LogWithConsole);
        }


        /// <summary>
        /// Deletes the patched file, then the whole mod folder recursively. Errors are logged
        /// rather than thrown.
        /// </summary>
        protected void RemovePatcherGameActor(string gameRoot)
        {
            try
            {
                HelperUpdater.DeleteFile(GetModGameActorPath(gameRoot));

                string moddedActorFolder = GetModFolder(gameRoot);
                if (Directory.Exists(moddedActorFolder))
                    Directory.Delete(moddedActorFolder, true);

            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole($"GameSettingsModelWitcher3->RemovePatcherGameActor error: {error}");
            }
        }

        /// <summary>
        /// Rewrites the mod copy of the script line by line in the windows-1251 code page. It finds
        /// the ReduceDamage declaration and its first opening brace, inserts a variable declaration
        /// right after that brace, then counts braces to locate the function's closing brace and
        /// inserts a damage-scaling block just before it. Lines that are not matched are copied
        /// unchanged, so a failed search leaves the file with the same content.
        /// </summary>
        protected void PatchModsGameActorUnsafe(string gameRoot)
        {
            string dstActorPath = GetModGameActorPath(gameRoot);
            
            // Reading and writing use the same code page, so non-ASCII bytes round-trip unchanged.
            var enc = Encoding.GetEncoding("windows-1251");
            string[] gameActorLines = File.ReadAllLines(dstActorPath, enc);

            // Патчинг файла
            List<string> resLines = new List<string>();

            bool isPatched = false;

            int i;

            bool shouldInsertCodeBlock = false;


            // Copies lines up to and including the first line that contains the declaration text.
            for (i = 0; i < gameActorLines.Length; i++)
            {
                string line = gameActorLines[i];
                resLines.Add(line);

                if (line.Contains("public function ReduceDamage"))
                {
                    shouldInsertCodeBlock = true;

                    // The break skips the loop's own increment, so i is advanced by hand past the
                    // line already added.
                    ++i; // уже добавили ниже
                    break;
                }
            }

            if (shouldInsertCodeBlock)
            {
                int openBracesCounter = 0;

                // Searches from the line after the declaration, so a brace on the declaration line
                // itself is not counted.
                for (; i < gameActorLines.Length; i++)
                {
                    var line = gameActorLines[i];
                    resLines.Add(line);

                    if (line.Contains("{"))
                    {
                        openBracesCounter++;

                        ++i; // уже добавили ниже
                        break;
                    }
                }

                // The counter is either 0 or 1 here; it stays 0 when no later line contains an
                // opening brace, and then every remaining line has already been copied.
                if (openBracesCounter != 1)
                {
                    HelperLog.LogWithConsole($"PatchModsGameActorUnsafe warning: ReduceDamage declaration not found start brace");
                }
                else // блок образан для нашей вставки
                {
                    // Declares m immediately after the function's opening brace; the inserted
                    // block later assigns and reads it.
                    resLines.Add("var m                       : CoreManager;  // Difficulty Adjustment (ChaosTricks / BitsForTricks)");

                    int closeBracesCounter = 0;

                    for (; i < gameActorLines.Length; i++)
                    {
                        var line = gameActorLines[i];

                        // A line holding both braces counts only as an opening one, and several
                        // braces on one line count as one.
                        if (line.Contains("{"))
                        {
                            openBracesCounter++;
                        }
                        else if (line.Contains("}"))
                        {
                            closeBracesCounter++;
                        }

                        // Example: the opening count starts at 1; a nested "{" makes it 2, its "}"
                        // makes the closing count 1, and the function's final "}" makes it 2. The
                        // counts then match, and the block goes in just before that line.
                        if (openBracesCounter != closeBracesCounter)
                        {
                            resLines.Add(line);
                            continue;
                        }

                        // Scales processed vitality and essence damage by m.WitcherDamage when the
                        // attacker casts to CPlayer, otherwise by m.EnemyDamage. For victims other
                        // than thePlayer it then re-applies invulnerability, immortality clamping
                        // and the DamageInstigated signal. It refers to damageData, actorAttacker
                        // and canLog, which must be in scope in the patched function.
                        string newCodeBlock = 
                            "\r\n" +
                            "        // Difficulty Adjustment (ChaosTricks / BitsForTricks)" +
                            "\r\n" +
                            "        m = GetIntManager();" +
                            "\r\n" +
                            "        if( (CPlayer)damageData.attacker )" +
                            "\r\n" +
                            "        {" +
                            "\r\n" +
                            "            damageData.processedDmg.vitalityDamage *= m.WitcherDamage;" +
                            "\r\n" +
                            "            damageData.processedDmg.essenceDamage *= m.WitcherDamage;" +
                            "\r\n" +
                            "        }" +
                            "\r\n" +
                            "        else" +
                            "\r\n" +
                            "        {           " +
                            "\r\n" +
                            "            damageData.processedDmg.vitalityDamage *= m.EnemyDamage;" +
                            "\r\n" +
                            "            damageData.processedDmg.essenceDamage *= m.EnemyDamage;" +
                            "\r\n" +
                            "        }" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "        // Difficulty Adjustment (ChaosTricks / BitsForTricks)" +
                            "\r\n" +
                            "        if(damageData.victim != thePlayer)" +
                            "\r\n" +
                            "        {" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "            if(!damageData.GetIgnoreImmortalityMode())" +
                            "\r\n" +
                            "            {" +
                            "\r\n" +
                            "                if(!((W3PlayerWitcher)this))" +
                            "\r\n" +
                            "                    Log(\"\");" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "                if( IsInvulnerable() )" +
                            "\r\n" +
                            "                {" +
                            "\r\n" +
                            "                    if ( canLog )" +
                            "\r\n" +
                            "                    {" +
                            "\r\n" +
                            "                        LogDMHits(\"CActor.ReduceDamage: victim Invulnerable - no damage will be dealt\", damageData );" +
                            "\r\n" +
                            "                    }" +
                            "\r\n" +
                            "                    damageData.SetAllProcessedDamageAs(0);" +
                            "\r\n" +
                            "                    return;" +
                            "\r\n" +
                            "                }" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "                if(actorAttacker && damageData.DealsAnyDamage() )" +
                            "\r\n" +
                            "                    actorAttacker.SignalGameplayEventParamObject( 'DamageInstigated', damageData );" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "" +
                            "\r\n" +
                            "                if( IsImmortal() )" +
                            "\r\n" +
                            "                {" +
                            "\r\n" +
                            "                    if ( canLog )" +
                            "\r\n" +
                            "                    {" +
                            "\r\n" +
                            "                        LogDMHits(\"CActor.ReduceDamage: victim is Immortal, clamping damage\", damageData );" +
                            "\r\n" +
                            "                    }" +
                            "\r\n" +
                            "                    damageData.processedDmg.vitalityDamage = ClampF(damageData.processedDmg.vitalityDamage, 0, GetStat(BCS_Vitality)-1 );" +
                            "\r\n" +
                            "                    damageData.processedDmg.essenceDamage  = ClampF(damageData.processedDmg.essenceDamage, 0, GetStat(BCS_Essence)-1 );" +
                            "\r\n" +
                            "                    return;" +
                            "\r\n" +
                            "                }" +
                            "\r\n" +
                            "            }" +
                            "\r\n" +
                            "            else" +
                            "\r\n" +
                            "            {                " +
                            "\r\n" +
                            "                if(actorAttacker && damageData.DealsAnyDamage() )" +
                            "\r\n" +
                            "                    actorAttacker.SignalGameplayEventParamObject( 'DamageInstigated', damageData );" +
                            "\r\n" +
                            "            }" +
                            "\r\n" +
                            "        }";

                        // The block is one string with embedded CRLF breaks, written out as a
                        // single entry followed by the closing-brace line.
                        resLines.Add(newCodeBlock);
                        resLines.Add(line);
                        ++i; // уже добавили ниже
                        isPatched = true;
                        break;
                    }

                }
            }
            else
            {
                HelperLog.LogWithConsole($"PatchModsGameActorUnsafe warning: ReduceDamage declaration not found");
            }


            // Also logged when the declaration or its brace was missing, in addition to the more
            // specific warning.
            if (isPatched == false)
                HelperLog.LogWithConsole($"PatchModsGameActorUnsafe warning: patching failed");

            // Appends whatever follows the patched function; after a failed search i already
            // equals the length, so nothing is added twice.
            for (; i < gameActorLines.Length; i++)
            {
                resLines.Add(gameActorLines[i]);
            }

            // Overwrites the mod copy in place; the game's own script under content/content0 is
            // only read.
            File.WriteAllLines(dstActorPath, resLines, enc);
        }


        private string GetGameActorPath(string gameRoot)
        {
            var res = Path.Combine(gameRoot, "content", "content0", "scripts", "game", "actor.ws");
            return res;
        }

        /// <summary>
        /// The mod copy lives at mods/modBitsForTricks/content/scripts/game/actor.ws under the game
        /// root.
        /// </summary>
        private string GetModGameActorPath(string gameRoot)
        {
            var res = Path.Combine(GetModFolder(gameRoot), "content", "scripts", "game", "actor.ws");
            return res;
        }

        /// <summary>
        /// Uninstall deletes this whole folder recursively, so anything placed there goes with it.
        /// </summary>
        private string GetModFolder(string gameRoot)
        {
            var res = Path.Combine(gameRoot, "mods", "modBitsForTricks");
            return res;
        }
    }
}
