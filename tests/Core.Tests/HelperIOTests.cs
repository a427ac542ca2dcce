/*
 * Tests the HelperIO helpers that the updater and client build on: log rotation when the updater
 * starts, recursive folder copy and file listing with folders left out, and HTTP download with
 * progress reporting and error states. The copy and rotation tests build their own scratch folders
 * with Files.Put and Files.NewDir and check the result on disk. The download tests use a
 * LocalServer: each request is paired with one srv.Answer call made before it, and the task Answer
 * returns is awaited after the call so the server has finished before the next exchange.
 */
using HelperIO;
using HelperIO.Progress;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    public class HelperIOTests
    {
        [Fact]
        public void LogRotation_AtStart_BacksUpLatestAndDropsLatestPrefix()
        {
            var app = UpdaterTests.MakeApp();
            var logs = Path.Combine(app, "updater", "logs");
            // latest.txt stands for the previous run's log; latest_kept.txt is a second file whose
            // "latest_" prefix the rotation is expected to strip.
            Files.Put(logs, "latest.txt", "old run");
            Files.Put(logs, "latest_kept.txt", "kept");

            // the updater's first HelperLog line (a missing external tool's MD5 error) starts the log
            UpdaterTests.RunUpdater(app, "");

            // The prefix is removed from the file name and the content stays, so latest_kept.txt
            // is now kept.txt.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(logs, "kept.txt")));
            // Exactly one file must match the backup name pattern: four digits, then five groups
            // of an underscore and two digits, then .txt. It holds the old latest.txt content.
            var backup = Assert.Single(Directory.GetFiles(logs), f => Regex.IsMatch(Path.GetFileName(f), @"^\d{4}(_\d\d){5}\.txt$"));
            Assert.Equal("old run", File.ReadAllText(backup));
            // The new latest.txt holds this run's log, whose first line names version.builddata.
            Assert.Contains("version.builddata", File.ReadAllText(Path.Combine(logs, "latest.txt")));
            // Three files in total: kept.txt, the backup and the new latest.txt. Neither old name
            // is left beside them.
            Assert.Equal(3, Directory.GetFiles(logs).Length);
        }

        [Fact]
        public void CopyDir_CopiesTree_GetFilesIterAll_PrunesIgnoredFolders()
        {
            var src = Files.NewDir();
            var dest = Path.Combine(Files.NewDir(), "dest");
            Files.Put(src, "a.dll", "A");
            Files.Put(src, "sub/b.dll", "B");
            Files.Put(src, "skip/c.dll", "C");
            Files.Put(src, "skip/inner/d.dll", "D");
            // A folder with no files, to show that CopyDir creates folders even when there is
            // nothing to copy into them.
            Directory.CreateDirectory(Path.Combine(src, "empty"));

            HelperUpdater.CopyDir(src, dest);

            Assert.True(Directory.Exists(Path.Combine(dest, "empty")));
            // The deepest file is compared by MD5, so content two folder levels down is copied
            // byte for byte.
            Assert.True(GeneratorMD5.IsFilesMD5Equal(Path.Combine(src, "skip/inner/d.dll"), Path.Combine(dest, "skip/inner/d.dll")));
            // The third argument drops any folder named "skip", with everything under it. Cutting
            // dest.Length + 1 characters turns each full path into a path relative to dest.
            var files = HelperUpdater.GetFilesIterAll(dest, null, name => name == "skip").Select(f => f.Substring(dest.Length + 1)).ToList();
            // The exact sequence is asserted: the file at the root comes before the file in sub.
            Assert.Equal(new[] { "a.dll", Path.Combine("sub", "b.dll") }, files);
        }

        [Fact]
        public void CopyDir_IgnoredFolder_SkipsItsSubfolders()
        {
            var src = Files.NewDir();
            var dest = Path.Combine(Files.NewDir(), "dest");
            Files.Put(src, "Data/a.esp", "A");
            Files.Put(src, "Data/Source/b.psc", "B");
            Files.Put(src, "Data/Source/Scripts/c.psc", "C");

            // With isIgnoreDir matching "Source", the folder is not created in dest. Its Scripts
            // subfolder and every file below it are left out as well.
            HelperUpdater.CopyDir(src, dest, isIgnoreDir: name => name == "Source");

            Assert.True(File.Exists(Path.Combine(dest, "Data", "a.esp")));
            Assert.False(Directory.Exists(Path.Combine(dest, "Data", "Source")));
        }

        /// <summary>
        /// 200000 bytes, each the index cut to a byte, so the body repeats 0..255. It is long
        /// enough for several progress reports.
        /// </summary>
        static readonly byte[] Body = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();

        [Fact]
        public async Task DownloadFile_ReportsProgress_AndHandsOverTheBody()
        {
            using (var srv = new LocalServer())
            {
                var progress = new List<int>();
                byte[] got = null;
                var served = srv.Answer(200, Body);

                // The second argument consumes the response stream, here into got through
                // StreamToBytes. Null is passed for the error callback, and every progress value
                // is collected.
                var state = await HelperUpdater.DownloadFile(srv.Url + "/file", async s => got = await HelperUpdater.StreamToBytes(s), null,
                    new AsyncProgress<int>(async p => progress.Add(p), null));

                await served;
                Assert.Equal(HelperUpdater.DownloadState.finished, state);
                Assert.Equal(Body, got);
                // The last report is 100. There are more than two reports, and the list equals its
                // sorted copy, so no report goes down.
                Assert.Equal(100, progress.Last());
                Assert.True(progress.Count > 2);
                Assert.Equal(progress.OrderBy(p => p), progress);
            }
        }

        [Fact]
        public async Task DownloadFile_ErrorStatus_Timeout_AndBadUrl_GiveError()
        {
            using (var srv = new LocalServer())
            {
                var errors = new List<string>();
                var served = srv.Answer(404, Body);
                // A 404 gives the error state and one message through errors.Add.
                Assert.Equal(HelperUpdater.DownloadState.error, await HelperUpdater.DownloadFile(srv.Url + "/missing", null, errors.Add));
                await served;

                // the client gives up after timeoutInSec: the request is canceled
                served = srv.Answer(200, Body, 2500);
                // The 1 passed last is the client's time limit, and the server's answer is held
                // back past it.
                Assert.Equal(HelperUpdater.DownloadState.error, await HelperUpdater.DownloadFile(srv.Url + "/slow", null, errors.Add, null, true, 1));
                await served;

                // a body that can't be written out is an error, not a finished download
                served = srv.Answer(200, Body);
                // A zero-length MemoryStream created as not writable makes the write in
                // StreamToFileAsync fail, even though the server answered 200.
                Assert.Equal(HelperUpdater.DownloadState.error, await HelperUpdater.DownloadFile(srv.Url + "/file",
                    s => HelperUpdater.StreamToFileAsync(s, new MemoryStream(new byte[0], false)), errors.Add));
                await served;

                // A blank URL fails before any request is sent, so no Answer is queued for it.
                Assert.Equal(HelperUpdater.DownloadState.error, await HelperUpdater.DownloadFile(" ", null, errors.Add));
                // One message for each of the four failed calls, in order: the 404 shows up as
                // FileNotFoundException and the timeout as a cancellation.
                Assert.Equal(4, errors.Count);
                Assert.Contains("FileNotFoundException", errors[0]);
                Assert.Contains("Canceled", errors[1]);
            }
        }
    }
}
