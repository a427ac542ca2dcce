using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Mono.Cecil;
using Xunit;

// The engine stand-in is one static player, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Unity.Tests
{
    /// <summary>The loaders run as a game runs them: examples/DoorstopHost in a made-up game folder.</summary>
    public class LoaderTests
    {
        /// <summary>
        /// The mod requests one HotReload on its 30th Update. The flag goes into AppDomain data
        /// because the instance created by the reload starts again with frames at 0 and would
        /// reload again at its own 30th frame. That gives the awake, destroyed, awake, destroyed
        /// sequence asserted below.
        /// </summary>
        private const string ModForModLoader = @"using System; using UnityEngine;
public class InteractiveMod : MonoBehaviour {
    int frames;
    void Awake() { Debug.Log(""mod awake""); DontDestroyOnLoad(gameObject); }
    void Update() {
        if (++frames == 30 && AppDomain.CurrentDomain.GetData(""reloaded"") == null) {
            AppDomain.CurrentDomain.SetData(""reloaded"", ""yes"");
            ModLoader.Loader.HotReload(100);
        }
    }
    void OnDestroy() { Debug.Log(""mod destroyed""); }
}";

        /// <summary>
        /// Prints "hooked: True" only when the mod was added to the same GameObject that
        /// ModHelperUnity.Loader exposes as HookObj.
        /// </summary>
        private const string ModForModHelperUnity = @"using UnityEngine;
public class InteractiveMod : MonoBehaviour {
    void Awake() { Debug.Log(""mod awake, hooked: "" + (ModHelperUnity.Loader.HookObj == gameObject)); }
}";

        internal static string Scratch(string name)
        {
            // Each call gets a new folder because the GUID in "N" format adds 32 hex digits with
            // no hyphens. This keeps repeated runs and tests from reusing each other's files.
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Engine => typeof(UnityEngine.Object).Assembly.Location;

        /// <summary>game/Game.exe, game/Game_Data/Managed/ with the engine, the log folder, and mods/ with the given assemblies.</summary>
        private static string MakeGame(string name, params Type[] modAssemblies)
        {
            var game = Path.Combine(Scratch(name), "game");
            Directory.CreateDirectory(Path.Combine(game, "Game_Data", "Managed"));
            Directory.CreateDirectory(Path.Combine(game, ModLoader.Preloader.BaseFolder));
            Directory.CreateDirectory(Path.Combine(game, "mods"));
            File.WriteAllBytes(Path.Combine(game, "Game.exe"), new byte[0]);
            // The engine is copied under the file name that the patcher tests read back and
            // compare against its .bak.
            File.Copy(Engine, Path.Combine(game, "Game_Data", "Managed", "UnityEngine.CoreModule.dll"));
            foreach (var file in modAssemblies.Select(t => t.Assembly.Location))
                File.Copy(file, Path.Combine(game, "mods", Path.GetFileName(file)));
            return game;
        }

        private static void CompileMod(string game, string assemblyName, string source, params Type[] references)
        {
            // The references are the given loader assemblies plus the engine; the mod source uses
            // both, for example MonoBehaviour and ModLoader.Loader.HotReload.
            var options = new CompilerParameters(references.Select(t => t.Assembly.Location).Concat(new[] { Engine }).ToArray())
            {
                OutputAssembly = Path.Combine(game, assemblyName + ".dll")
            };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            // On failure, the assertion message lists every compiler error, one per line.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
            // The output is always copied as mods/InteractiveMod.dll, whatever assemblyName is.
            // Passing "OtherMod" therefore gives a file whose name does not match the assembly
            // name inside it.
            File.Copy(options.OutputAssembly, Path.Combine(game, "mods", "InteractiveMod.dll"));
        }

        /// <summary>Runs the host, copied alone to a folder beside the game (the engine must come from the game), from the game folder.</summary>
        private static string RunHost(string game, params string[] args)
        {
            // The host sits in game/../host, so the only engine it can find is the copy in
            // game/Game_Data/Managed.
            var hostDir = Path.Combine(game, "..", "host");
            Directory.CreateDirectory(hostDir);
            var host = Path.Combine(hostDir, "DoorstopHost.exe");
            File.Copy(typeof(DoorstopHost.Program).Assembly.Location, host, true);
            // Only the host path is quoted; the remaining arguments are joined with single spaces.
            var start = new ProcessStartInfo("mono", $"\"{host}\" " + string.Join(" ", args))
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // stderr is read asynchronously while stdout is read to the end on this thread. If
                // both were read synchronously in sequence, a full stderr pipe could block the
                // host while the test still waits on stdout.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // Fails the test if the host has not exited within 60 s.
                Assert.True(process.WaitForExit(60000));
                return output + errors.Result;
            }
        }

        /// <summary>
        /// Splitting on '\n' and trimming drops any '\r' and leading whitespace. Only lines
        /// beginning with "mod " are kept, which are the mod's own Debug.Log lines, such as "mod
        /// awake, hooked: True".
        /// </summary>
        private static string[] ModLines(string output) =>
            output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("mod ")).ToArray();

        /// <summary>The first instruction of each static constructor of the engine's Application.</summary>
        private static string[] StaticConstructors(string engine)
        {
            // Cecil's Instruction.ToString yields text such as "IL_0000: call System.Void
            // ModHelperUnity.Loader::Init()". The using block releases the file once the names
            // have been collected.
            using (var module = ModuleDefinition.ReadModule(engine))
                return module.GetType("UnityEngine.Application").Methods.Where(m => m.Name == ".cctor")
                    .Select(m => m.Body.Instructions[0].ToString()).ToArray();
        }

        [Fact]
        public void DoorstopStartsModLoaderWhichAttachesTheModOnTheFirstSceneAndHotReloadReplacesIt()
        {
            // The mods folder gets ModLoader plus the ModHelper and EventsIO assemblies it uses,
            // and the compiled mod references ModLoader because it calls HotReload.
            var game = MakeGame("doorstop", typeof(ModLoader.Loader), typeof(ModHelper.Interfaces.ILogger), typeof(EventsIO.EventsData));
            CompileMod(game, "InteractiveMod", ModForModLoader, typeof(ModLoader.Loader));

            // 480 frames leaves room for the wait before attaching, the reload on frame 30 of the
            // first mod instance, and the second instance.
            var output = RunHost(game, "mods/ModLoader.dll", "--frames", "480");

            // Attached after the loader's 5 s wait, replaced by HotReload, destroyed when the player quits.
            Assert.Equal(new[] { "mod awake", "mod destroyed", "mod awake", "mod destroyed" }, ModLines(output));
            var log = File.ReadAllText(Path.Combine(game, ModLoader.Preloader.BaseFolder, "loader_log.txt"));
            Assert.Contains("Found valid type in Loader class", log);
        }

        [Fact]
        public void ModWhoseAssemblyHasAnotherNameIsNotAttached()
        {
            // Compiled as OtherMod but stored as InteractiveMod.dll, so the mod is found by file
            // name and then rejected by its assembly name, as the log line shows.
            var game = MakeGame("wrongname", typeof(ModLoader.Loader), typeof(ModHelper.Interfaces.ILogger), typeof(EventsIO.EventsData));
            CompileMod(game, "OtherMod", ModForModLoader, typeof(ModLoader.Loader));

            var output = RunHost(game, "mods/ModLoader.dll", "--frames", "20");

            Assert.Empty(ModLines(output));
            Assert.Contains("wrong assembly mod name", File.ReadAllText(Path.Combine(game, ModLoader.Preloader.BaseFolder, "loader_log.txt")));
        }

        [Fact]
        public void PatcherAddsTheLoaderToTheEngineWhichAttachesTheModWhenThePlayerStarts()
        {
            // Mono.Cecil's assembly, reached through AssemblyDefinition, goes into mods alongside
            // ModHelperUnity.
            var game = MakeGame("patch", typeof(ModHelperUnity.Loader), typeof(ModHelper.Interfaces.ILogger), typeof(EventsIO.EventsData), typeof(AssemblyDefinition));
            CompileMod(game, "InteractiveMod", ModForModHelperUnity, typeof(ModHelperUnity.Loader));

            // The host is pointed at the Preloader.Main entry instead of the default, and 5 frames
            // are enough for the patched engine to run Loader.Init and attach the mod.
            var output = RunHost(game, "mods/ModHelperUnity.dll", "--entry", "ModHelperUnity.Preloader.Main", "--frames", "5");

            Assert.Equal(new[] { "mod awake, hooked: True" }, ModLines(output));
            var managed = Path.Combine(game, "Game_Data", "Managed");
            // The backup holds no Application static constructor at all. The patched engine holds
            // exactly one, and it starts with the call to Loader.Init.
            Assert.Empty(StaticConstructors(Path.Combine(managed, "UnityEngine.CoreModule.dll.bak")));
            Assert.Equal(new[] { "IL_0000: call System.Void ModHelperUnity.Loader::Init()" },
                StaticConstructors(Path.Combine(managed, "UnityEngine.CoreModule.dll")));
        }

        [Fact]
        public void PatcherLeavesAPatchedEngineAndItsBackupAsTheyAre()
        {
            var game = MakeGame("repatch");
            var managed = Path.Combine(game, "Game_Data", "Managed");
            var before = Directory.GetCurrentDirectory();
            try
            {
                // Main runs in-process from the game folder, as the host does. The current
                // directory is process-wide, so it is restored in finally even if Main throws.
                Directory.SetCurrentDirectory(game);
                ModHelperUnity.Preloader.Main();
                var patched = File.ReadAllBytes(Path.Combine(managed, "UnityEngine.CoreModule.dll"));
                // The second run must leave the patched file byte for byte unchanged.
                ModHelperUnity.Preloader.Main();
                Assert.Equal(patched, File.ReadAllBytes(Path.Combine(managed, "UnityEngine.CoreModule.dll")));
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
            // After two runs the engine still has a single static constructor, and the backup
            // still equals the original engine.
            Assert.Single(StaticConstructors(Path.Combine(managed, "UnityEngine.CoreModule.dll")));
            Assert.Equal(File.ReadAllBytes(Engine), File.ReadAllBytes(Path.Combine(managed, "UnityEngine.CoreModule.dll.bak")));
        }
    }
}
