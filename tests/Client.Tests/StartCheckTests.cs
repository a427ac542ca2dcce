/*
 * Copies the client's build output into temporary app folders and runs
 * EnvironmentAnalyzer.IsAppCorrectlyUnziped against them. Each check runs in a new AppDomain whose
 * ApplicationBase is the app folder, and the boolean result comes back through the domain's data.
 * Three cases are covered: the intact copy, a copy without one library, and a copy placed under a
 * folder named like an archive tool's temporary extraction folder.
 */
using System;
using System.IO;
using InteractiveGameClientWPF.Utility;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// EnvironmentAnalyzer.IsAppCorrectlyUnziped on a made-up app folder laid out like the client's
    /// build output, run as App does it: in a domain whose base is the app folder, after the
    /// current directory is set to that base.
    /// </summary>
    public class StartCheckTests : IDisposable
    {
        /// <summary>
        /// A new GUID gives each test instance its own root, and Dispose deletes it with everything
        /// below it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "client_start_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The configuration is the name of the test's output folder, and the client's output is
        /// expected under InteractiveGameClientWPF/bin with the same name.
        /// </summary>
        private static string ClientOutput()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string configuration = dir.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "InteractiveGame.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "InteractiveGameClientWPF", "bin", configuration);
        }

        /// <summary>The client's exe, its config, its bin/ and data/ folders.</summary>
        private string MakeAppFolder(string name)
        {
            string app = Path.Combine(root, name);
            string output = ClientOutput();
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            foreach (string file in new[] { HelperIO.HelperUpdater.ClientFileName, HelperIO.HelperUpdater.ClientFileName + ".config" })
                File.Copy(Path.Combine(output, file), Path.Combine(app, file));
            foreach (string folder in new[] { "bin", "data" })
            {
                Directory.CreateDirectory(Path.Combine(app, folder));
                // Only the top-level files of bin and data are copied; subfolders are not.
                foreach (string file in Directory.GetFiles(Path.Combine(output, folder)))
                    File.Copy(file, Path.Combine(app, folder, Path.GetFileName(file)));
            }
            // This assembly, for the callback run in the app's domain.
            File.Copy(typeof(StartCheckTests).Assembly.Location, Path.Combine(app, "Client.Tests.dll"));
            return app;
        }

        /// <summary>
        /// Runs inside the app's domain, where BaseDirectory is the app folder.
        /// </summary>
        private static void CheckInThisDomain()
        {
            // The current directory belongs to the whole process, not to one domain, so Check
            // saves it before this call and restores it afterwards.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // SetData carries the boolean result back across the domain boundary.
            AppDomain.CurrentDomain.SetData("result", EnvironmentAnalyzer.IsAppCorrectlyUnziped());
        }

        private static bool Check(string app)
        {
            string cwd = Directory.GetCurrentDirectory();
            // The test assembly copied into the app folder lets the new domain load
            // CheckInThisDomain.
            AppDomain domain = AppDomain.CreateDomain("app", null, new AppDomainSetup { ApplicationBase = app });
            try
            {
                domain.DoCallBack(CheckInThisDomain);
                return (bool)domain.GetData("result");
            }
            finally
            {
                // The domain is unloaded first, then the caller's current directory is restored.
                AppDomain.Unload(domain);
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void AcceptsTheBuiltAppFolder()
        {
            Assert.True(Check(MakeAppFolder("app")));
        }

        [Fact]
        public void RefusesAFolderMissingALibrary()
        {
            string app = MakeAppFolder("app");
            // Removing one library from bin must make the check fail.
            File.Delete(Path.Combine(app, "bin", "ProcessUtility.dll"));
            Assert.False(Check(app));
        }

        [Fact]
        public void RefusesAnArchiveToolTempFolder()
        {
            // The app folder sits below a folder whose name has the form an archive tool uses for
            // temporary extraction.
            Assert.False(Check(MakeAppFolder(Path.Combine("Rar$EXa1.234", "app"))));
        }
    }
}
