/*
 * Runs the built updater under mono in a throwaway app folder and checks the files it leaves
 * behind. MakeApp copies the updater and its libraries into an updater/ subfolder, and RunUpdater
 * starts it with the given "-name?value" arguments and returns its console output. Without
 * arguments it is expected to write three JSON maps of relative path to MD5 under data/. With
 * update arguments it is expected to copy the staged folders over the app, delete them and restart
 * the client, or to cancel when no process id is given.
 */
using HelperIO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Core.Tests
{
    /// <summary>Runs the built updater under mono from the updater/ folder of a made-up app folder.</summary>
    public class UpdaterTests
    {
        /// <summary>
        /// The updater and its libraries are taken from the test output folder, so the test build
        /// must place them there.
        /// </summary>
        internal static string MakeApp()
        {
            var app = Files.NewDir();
            var updater = Directory.CreateDirectory(Path.Combine(app, "updater")).FullName;
            foreach (var name in new[] { "InteractiveGameUpdater.exe", "HelperIO.dll", "Newtonsoft.Json.dll", "Microsoft.Win32.Registry.dll",
                "System.Security.AccessControl.dll", "System.Security.Principal.Windows.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(updater, name));
            return app;
        }

        /// <summary>Standard input is closed, so each "press any key" wait returns at once.</summary>
        internal static string RunUpdater(string app, string args)
        {
            var exe = Path.Combine(app, "updater", "InteractiveGameUpdater.exe");
            // Only the exe path is quoted here; args is appended as given, so callers quote any
            // value that holds spaces.
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {args}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                // All output is read before WaitForExit, so a full output pipe cannot block the
                // child; a run longer than 60 s fails the assert.
                var output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>
        /// Each list sits at app/data/&lt;name&gt; and maps a relative path to its MD5.
        /// </summary>
        static Dictionary<string, string> ReadList(string app, string name) =>
            JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(app, "data", name)));

        [Fact]
        public void NoArgs_WritesMD5ListsOfTheAppFolder()
        {
            var app = MakeApp();
            // The files are chosen so that each inclusion and exclusion rule asserted below has
            // exactly one case.
            Files.Put(app, "a.dll", "A");
            Files.Put(app, "B.exe", "B");
            Files.Put(app, "readme.txt", "r");
            Files.Put(app, "bin/N.dll", "N");
            Files.Put(app, "logs/xlog.dll", "x");
            Files.Put(app, "logs/deep/ylog.dll", "y");
            Files.Put(app, HelperUpdater.ClientFileName + ".WebView2/wv.dll", "w");
            Files.Put(app, "mods/m1/mod.zip", "M");
            Files.Put(app, "external_tools/7zip/7za.exe", "7");

            // Run with no arguments, the updater only writes the version lists.
            RunUpdater(app, "");

            // Keys are lowercase paths relative to the app folder, e.g. "B.exe" becomes "b.exe"
            // and "bin/N.dll" becomes "bin/n.dll", and the updater's own folder is listed too.
            var versions = ReadList(app, "versions.json");
            Assert.Equal(Files.Md5("A"), versions["a.dll"]);
            Assert.Equal(Files.Md5("B"), versions["b.exe"]);
            Assert.Equal(Files.Md5("N"), versions[Path.Combine("bin", "n.dll")]);
            Assert.Contains(Path.Combine("updater", "helperio.dll"), versions.Keys);
            // The substring check covers the .txt file, both files under logs, the WebView2
            // folder, the mod and the external tool.
            Assert.DoesNotContain(versions.Keys, k => new[] { "readme", "log.dll", "wv.dll", "mod.zip", "7za" }.Any(k.Contains));
            // Mods get their own list, keyed relative to the mods folder, while external tools
            // keep their path relative to the app folder.
            Assert.Equal(new Dictionary<string, string> { [Path.Combine("m1", "mod.zip")] = Files.Md5("M") }, ReadList(app, "mod_versions.json"));
            Assert.Equal(new Dictionary<string, string> { [Path.Combine("external_tools", "7zip", "7za.exe")] = Files.Md5("7") },
                ReadList(app, "external_tool_versions.json"));
        }

        [Fact]
        public void UpdateRun_CopiesStagedFoldersAndRestartsClient()
        {
            var app = MakeApp();
            var prog = Files.NewDir();
            var mods = Files.NewDir();
            // The client is a shell script that writes its arguments to args.tmp and then renames
            // that file to args.txt, so the test never reads a half-written file.
            var client = Files.Put(prog, HelperUpdater.ClientFileName,
                "#!/bin/sh\nd=$(dirname \"$0\")\necho \"$@\" > \"$d/args.tmp\" && mv \"$d/args.tmp\" \"$d/args.txt\"\n");
            // Execute permission is needed so that the updater can start the script directly.
            Files.Run("chmod", $"+x \"{client}\"");
            // The staged copy of sub/new.dll holds "new" and the installed one holds "old", so the
            // assert below shows which one won.
            Files.Put(prog, "sub/new.dll", "new");
            Files.Put(app, "sub/new.dll", "old");
            Files.Put(mods, "m/mod.zip", "mod");
            var log = Path.Combine(app, "update.log");
            // Running "true" to completion gives a process id whose process has already ended, and
            // that id is passed with -proc.
            var exited = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            exited.WaitForExit();

            // The log, app folder and staged folders are quoted because temp paths may hold
            // spaces; app_args carries "--game g1" through to the restarted client.
            RunUpdater(app, $"\"-log?{log}\" -proc?{exited.Id} \"-assembly_folder?{app}\" \"-prog?{prog}\" \"-mods?{mods}\" -restart?x \"-app_args?--game g1\"");

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "sub", "new.dll")));
            Assert.Equal("mod", File.ReadAllText(Path.Combine(app, "mods", "m", "mod.zip")));
            Assert.False(Directory.Exists(prog));
            Assert.False(Directory.Exists(mods));
            Assert.Contains("Deleting temp dir: " + prog, File.ReadAllText(log));
            var args = Path.Combine(app, "args.txt");
            // The client may start after the updater has exited, so the test polls up to 100 times
            // 100 ms, about 10 s, for args.txt.
            for (int i = 0; i < 100 && !File.Exists(args); i++)
                Thread.Sleep(100);
            Assert.Equal("--game g1", File.ReadAllText(args).Trim());
        }

        [Fact]
        public void UpdateRun_WithoutProcessId_IsCanceled()
        {
            var app = MakeApp();
            var prog = Files.NewDir();
            Files.Put(prog, "new.dll", "new");

            // There is no -proc argument, and the output is expected to report the cancel.
            var output = RunUpdater(app, $"\"-assembly_folder?{app}\" \"-prog?{prog}\" -restart?x");

            Assert.Contains("Can't find process id in args. Update canceled.", output);
            // The staged file stays in place and nothing reaches the app folder.
            Assert.True(File.Exists(Path.Combine(prog, "new.dll")));
            Assert.False(File.Exists(Path.Combine(app, "new.dll")));
        }
    }
}
