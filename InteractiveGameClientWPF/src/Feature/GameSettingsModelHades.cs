/*
 * Extends the launcher settings model for Hades in two ways: it keeps a Lua import line at the top
 * of the game's RoomManager.lua, and it appends the chosen events power to each generated event
 * string. The import is written after the base install and again before every launch, and it is
 * removed before the base uninstall. Both script edits check with Contains first and catch every
 * exception into the log, so a failed edit does not stop install, run or uninstall.
 */
using EventsIO;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature;

public class GameSettingsModelHades : GameSettingsModelLauncher
{
    protected const string SCRIPT_MOD_IMPORT_TEXT = "Import \"../Mods/Chaos_Tricks/ChaosTricksMod.lua\"";
    /// <summary>
    /// Invoked on each GetEventsGenerator call. If it is left unset or returns null, the generator
    /// uses the default difficulty.
    /// </summary>
    public Func<ParametersModelHades> FactoryModParameters { get; set; }

    public GameSettingsModelHades(GameNames name) : base(name)
    {
        HelperLog.LogConsole("GameSettingsModelHades name=" + Name);
    }

    public override IEventsGenerator GetEventsGenerator()
    {
        return new HadesGenerator(FactoryModParameters?.Invoke());
    }

    protected string RoomManagerPath
    {
        get => Path.Combine(SettingsData.InstallPath, "Content", "Scripts", "RoomManager.lua");
    }

    protected void PatchScriptFile()
    {
        try
        {
            var file = RoomManagerPath;
            // Access is widened before the read and the write; any failure in these steps lands in
            // the catch below.
            AccessControlHelper.SetFileFullAccess(file, HelperLog.LogWithConsole);
            var fileText = File.ReadAllText(file);

            // The import is prepended only when it is absent, so repeated install and launch calls
            // leave a single import line.
            if (!fileText.Contains(SCRIPT_MOD_IMPORT_TEXT))
            {
                File.WriteAllText(file, SCRIPT_MOD_IMPORT_TEXT + Environment.NewLine + fileText);
            }
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"Hades adding mod import error: {ex}");
        }
    }

    protected void RevertPatchScriptFile()
    {
        try
        {
            var file = RoomManagerPath;
            AccessControlHelper.SetFileFullAccess(file, HelperLog.LogWithConsole);
            var fileText = File.ReadAllText(file);

            if (fileText.Contains(SCRIPT_MOD_IMPORT_TEXT))
            {
                File.WriteAllText(file, fileText.Replace(SCRIPT_MOD_IMPORT_TEXT, ""));
            }
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"Hades removing mod import error: {ex}");
        }
    }

    public override async Task Install(string installPath, Action<string> errorUI = null)
    {
        await base.Install(installPath, errorUI);
        PatchScriptFile();
    }

    public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
    {
        RevertPatchScriptFile();
        base.Uninstall(errorUI);
    }

    public override void RunGame(Action<string> errorUI)
    {
        PatchScriptFile();
        base.RunGame(errorUI);
    }

    private class HadesGenerator(ParametersModelHades modParameter) : EventsGenerator
    {
        public override string Generate()
        {
            var power = modParameter?.EventsPower ?? ComboBoxDifficultyConverterNatural.DefaultDifficultyValue;
            var result = base.Generate();
            data = new EventsData();
            // The result ends with the encoder's separator, then diffappmod, the equals token and
            // the power; with no parameters the power is DefaultDifficultyValue.
            result += encoderParams.ClientAppSep + "diffappmod" + encoderParams.ClientAppEqual + power;
            return result;
        }
    }
}
