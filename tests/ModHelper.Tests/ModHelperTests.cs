/*
 * Tests the ModHelper and EventsIO helpers without the game. It covers command and translation
 * managers read from files or strings, and two console types dispatching semicolon-separated lines
 * to registered commands. It also covers ScheduleManager timer and periodic tasks stepped by hand,
 * loggers and log wrappers writing to temporary files, and the settings, groups, random and dict
 * helpers. Each test writes its input files to a fresh folder from TempDir. Several tests set the
 * static UtilitySettings.BaseFolder or SettingsUtils.BaseFolder, which is why parallel runs are
 * turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using ModHelper.Loggers;
using ModHelper.Wrappers;
using Xunit;

// Settings and log paths go through the static base folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModHelper.Tests
{
    public class ModHelperTests
    {
        internal static string TempDir()
        {
            // A new GUID folder on every call, so tests never see each other's files; the folders
            // are left behind.
            var dir = Path.Combine(Path.GetTempPath(), "modhelper_tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CommandsFileAndLanguagesFallback()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "commands.data"), "{\"Gift_Big\": \"a 1 2; b x\", \"small\": \"b y\"}");
            File.WriteAllText(Path.Combine(dir, "langs.data"), "{\"gift_big\": {\"ru\": \"Подарок\", \"en\": \"Gift\"}}");
            ICommandManager commands = new HelperCommandManagerFormatted(null);
            commands.InitFromFile(Path.Combine(dir, "commands.data"));
            // Lookup trims the key and ignores its case: " gift_big " finds Gift_Big, and an
            // unknown key gives an empty string.
            Assert.Equal("a 1 2; b x", commands.GetCommandData(" gift_big "));
            Assert.Equal("", commands.GetCommandData("missing"));
            // GetCommands returns the values in the order the file lists them.
            Assert.Equal(new[] { "a 1 2; b x", "b y" }, commands.GetCommands());

            ITranslation langs = new HelperLanguagesFormatted();
            langs.InitFromFile(Path.Combine(dir, "langs.data"));
            Assert.Equal("Подарок", langs.GetTrans("GIFT_BIG", "ru"));
            // A language the entry lacks falls back to its en text; a missing key gives
            // trans_error unless another text is passed.
            Assert.Equal("Gift", langs.GetTrans("gift_big", "de"));
            Assert.Equal("Gift", langs.GetTrans("gift_big", Languages.en));
            Assert.Equal("trans_error", langs.GetTrans("none", "ru"));
            Assert.Equal("missed_text", langs.GetTrans("none", "ru", "missed_text"));

            // legacy ModHelper's constructors read the file under the settings folder.
            UtilitySettings.BaseFolder = dir;
            // With a file name only, these constructors read the file from
            // UtilitySettings.BaseFolder, here the temp folder.
            Assert.Equal("b y", new HelperCommandManagerFormatted(null, "commands.data").GetCommandData("SMALL"));
            Assert.Equal("Gift", new HelperLanguagesFormatted(null, "langs.data").GetTrans("gift_big", "en"));
        }

        [Fact]
        public void NewerManagersReadThroughJsonReader()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "commands.data"), "{\"gift\": \"a 1\"}");
            ICommandManager commands = new CommandManager(null);
            commands.InitFromFile(Path.Combine(dir, "commands.data"));
            Assert.Equal("a 1", commands.GetCommandData("GIFT"));
            Assert.Equal("", commands.GetCommandData("none"));

            ITranslation langs = new TranslationManager(null);
            langs.InitFromString("{\"hi\": {\"ru\": \"Привет\", \"en\": \"Hello\"}, \"only_ru\": {\"ru\": \"Да\"}}");
            Assert.Equal("Привет", langs.GetTrans("HI", Languages.ru));
            Assert.Equal("Hello", langs.GetTrans("hi", "DE"));
            // An entry with neither the asked language nor en gives missed_text; a missing key
            // gives the text passed in.
            Assert.Equal("missed_text", langs.GetTrans("only_ru", "en"));
            Assert.Equal("?", langs.GetTrans("none", "en", "?"));
        }

        /// <summary>
        /// Id a: valid only with two ints from 0 to 10 and nothing after them. Execute reads the
        /// second int with default 100, so a 1 x runs as 1 + 100 = 101.
        /// </summary>
        class SumCommand : IConsoleCommand
        {
            readonly List<string> runs;
            public SumCommand(List<string> runs) { this.runs = runs; }
            public string Id => "a";

            public bool IsValidCommandArgs(IEnumerable<string> args)
            {
                var validator = new CommandArgsValidator(null);
                var e = args.GetEnumerator();
                return validator.IsValidInt(e, 0, 10) && validator.IsValidInt(e, 0, 10) && validator.IsZeroArgs(e);
            }

            public bool Execute(IEnumerable<string> args)
            {
                var reader = new CommandArgsReader((ILogger)null);
                var e = args.GetEnumerator();
                runs.Add($"a {reader.ReadInt(e) + reader.ReadInt(e, 100)}");
                return true;
            }
        }

        /// <summary>
        /// Id b: the consoles must call the data overload, since the plain Execute throws.
        /// Validation rejects the word bad, and boom throws inside the data overload.
        /// </summary>
        class EchoCommand : IConsoleCommandWithData
        {
            readonly List<string> runs;
            public EchoCommand(List<string> runs) { this.runs = runs; }
            public string Id => "b";
            public bool IsValidCommandArgs(IEnumerable<string> args) =>
                new CommandArgsValidator(null).IsValidString(args.GetEnumerator(), s => s != "bad");
            public bool Execute(IEnumerable<string> args) => throw new InvalidOperationException("data expected");

            public bool Execute(IEnumerable<string> args, IEventsData data)
            {
                var text = new CommandArgsReader(args, null).ReadString();
                if (text == "boom")
                    throw new InvalidOperationException(text);
                runs.Add($"b {text} {data?.Username}");
                return true;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConsoleDispatch(bool isUtilityConsole)
        {
            // The same checks run against UtilityConsole and CommandConsole, each with its own
            // runs list and not-found list.
            var runs = new List<string>();
            var notFound = new List<string>();
            // The lower-case keys still fill Username, as the b run's output viewer shows.
            var data = new EventsDataParser().ParseEvent("username=viewer&eventid=gift");
            Func<string, bool> isValid, run;
            if (isUtilityConsole)
            {
                var console = new UtilityConsole();
                console.RegisterCommand(new SumCommand(runs));
                console.RegisterCommand(new EchoCommand(runs));
                isValid = console.IsValidCommandLine;
                run = line => console.RunCommand(line, data, notFound.Add);
            }
            else
            {
                var console = new CommandConsole();
                console.RegisterCommand(new SumCommand(runs));
                console.RegisterCommand(new EchoCommand(runs));
                isValid = console.IsValidCommandLine;
                run = line => console.RunCommand(line, data, notFound.Add);
            }

            // a 1 2 sums to 3, and b x adds the viewer's name from the event data.
            Assert.True(isValid("a 1 2; b x"));
            Assert.True(run("a 1 2; b x"));
            Assert.Equal(new[] { "a 3", "b x viewer" }, runs);

            // An unknown command fails validation and goes to the handler; the others still run.
            runs.Clear();
            Assert.False(isValid("c 1; b y"));
            // The run still returns true, the handler gets the unknown command's text c 1, and b y
            // runs after it.
            Assert.True(run("c 1; b y"));
            Assert.Equal(new[] { "c 1" }, notFound);
            Assert.Equal(new[] { "b y viewer" }, runs);

            // A bad argument fails validation; run anyway, the reader falls back to its default.
            Assert.False(isValid("a 1 x"));
            Assert.False(isValid("a 1 2 3"));
            Assert.False(isValid("b bad"));
            runs.Clear();
            // b boom throws, yet the run returns true and the next command runs: a 1 x gives 101,
            // and a 2 with no second int gives 2 + 100 = 102.
            Assert.True(run("a 1 x; b boom; a 2"));
            Assert.Equal(new[] { "a 101", "a 102" }, runs);
        }

        [Fact]
        public void SchedulerTicks()
        {
            var log = new List<string>();
            var manager = new ScheduleManager();
            manager.NewTimerTask(new TimerTaskData { id = "t", durationInSec = 1f, finishAction = () => log.Add("t") });
            // Appending to the existing id extends it to 1.5 s, so after one 0.5 s update 1 s
            // remains, not a second task.
            manager.AppendTimerTask(new TimerTaskData { id = "t", durationInSec = 0.5f, finishAction = () => log.Add("t") });
            manager.NewTimerTask(new TimerTaskData { id = "early", durationInSec = 10f, finishAction = () => log.Add("early") });
            // Fires every 0.5 s, twice in all, then runs its finish action once.
            manager.NewPeriodicTask(new PeriodicTaskData
            {
                id = "p", periodInSec = 0.5f, triggerTimes = 2, isInfiniteRepeates = false,
                periodicAction = () => log.Add("p"), finishAction = () => log.Add("p end"),
            });

            manager.OnUpdate(0.5f);
            Assert.Equal(1f, manager.GetTimerTaskDurationInSec("t"));
            Assert.Equal(new[] { "p" }, log);

            // Finishing early runs the task's finish action and removes the task, after which its
            // duration reads -1.
            manager.FinishImmediatlyTimerTask("early");
            Assert.Equal(-1f, manager.GetTimerTaskDurationInSec("early"));
            // Update two fires p a second time and ends it with p end; update three brings t to 0,
            // so t finishes last.
            manager.OnUpdate(0.5f);
            manager.OnUpdate(0.5f);
            Assert.Equal(new[] { "p", "early", "p", "p end", "t" }, log);
            Assert.False(manager.IsTaskExists("t") || manager.IsTaskExists("p"));
        }

        [Fact]
        public void SchedulerFinishActionStartsNextTimer()
        {
            var log = new List<string>();
            var manager = new ScheduleManager();
            manager.NewTimerTask(new TimerTaskData
            {
                id = "first", durationInSec = 0.5f, finishAction = () =>
                {
                    log.Add("first");
                    // A task added from inside a finish action during OnUpdate is kept, and a
                    // later update finishes it, with each action run only once.
                    manager.NewTimerTask(new TimerTaskData { id = "second", durationInSec = 0.5f, finishAction = () => log.Add("second") });
                },
            });

            manager.OnUpdate(0.5f);
            manager.OnUpdate(0.5f);
            manager.OnUpdate(0.5f);
            Assert.Equal(new[] { "first", "second" }, log);
        }

        [Fact]
        public void LoggersWriteWhereTheySay()
        {
            var dir = TempDir();
            string Read(string name) => File.ReadAllText(Path.Combine(dir, name));

            // The buffer holds two lines: one line leaves no file, and the second writes both.
            var buffered = new BufferedLogger(dir, "buffered.txt", false, 2) { isLogConsole = false };
            buffered.LogInfo("one");
            Assert.False(File.Exists(Path.Combine(dir, "buffered.txt")));
            buffered.LogWarning("two");
            // Debug lines are dropped because the third constructor argument is false.
            buffered.LogDebugInfo("hidden");
            buffered.LogError("three");
            Assert.DoesNotContain("three", Read("buffered.txt"));
            buffered.Dispose();
            var lines = File.ReadAllLines(Path.Combine(dir, "buffered.txt"));
            // Each line starts with a field before its first space, which is cut off here so only
            // the level and text are compared.
            Assert.Equal(new[] { "[INFO] one", "[WARNING] two", "[ERROR] three" }, lines.Select(l => l.Substring(l.IndexOf(' ') + 1)));
            buffered.LogClear();
            Assert.Equal("", Read("buffered.txt"));

            // A flush with the default argument empties the buffer: a later flush or dispose writes each line once.
            var flushed = new BufferedLogger(dir, "flushed.txt", false, 10) { isLogConsole = false };
            var fileFlushed = new BufferedFileLogger(dir, "file_flushed.txt");
            // Both kinds log, flush, log, flush, then dispose; each file must end with a and b
            // once each, with nothing written twice.
            foreach (var (logger, flush) in new (ILogger, Action)[] { (flushed, () => flushed.Flush()), (fileFlushed, () => fileFlushed.Flush()) })
            {
                logger.LogInfo("a");
                flush();
                logger.LogInfo("b");
                flush();
                ((IDisposable)logger).Dispose();
            }
            foreach (var name in new[] { "flushed.txt", "file_flushed.txt" })
                Assert.Equal(new[] { "a", "b" }, File.ReadAllLines(Path.Combine(dir, name)).Select(l => l.Substring(l.Length - 1)));

            // legacy ModHelper's form: buffer size first, the file under the settings folder, debug lines on.
            UtilitySettings.BaseFolder = dir;
            // With a buffer of one, each line is written at once; debug lines appear under the
            // INFO tag.
            var debug = new BufferedLogger(1, "debug.txt", true) { isLogConsole = false };
            debug.LogDebugInfo("shown");
            Assert.Contains("[INFO] [DEBUG] shown", Read("debug.txt"));

            var file = new FileLogger(dir, "file.txt");
            // FileLogger drops debug lines by default, tags warnings WARN, and writes without a
            // flush.
            file.LogDebug("hidden");
            file.LogWarning("w");
            file.LogError("e");
            Assert.Equal(new[] { "[WARN] w", "[ERROR] e" }, File.ReadAllLines(Path.Combine(dir, "file.txt")).Select(l => l.Substring(l.IndexOf(' ') + 1)));

            var output = new StringWriter();
            var stdout = Console.Out;
            // ConsoleLogger writes to Console.Out, so output is captured here and restored in the
            // finally block even on failure.
            Console.SetOut(output);
            try
            {
                // The mixer passes each line to every logger; with a limit of 1, the limited file
                // gets m1 but not m2.
                ILogger mixer = new WrapperMixerLog(new ILogger[] { new ConsoleLogger(), new WrapperLimitedLog(new FileLogger(dir, "limited.txt"), 1) });
                mixer.LogInfo("m1");
                mixer.LogWarn("m2");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("[INFO] m1", output.ToString());
            Assert.Contains("[WARN] m2", output.ToString());
            Assert.Contains("m1", Read("limited.txt"));
            Assert.DoesNotContain("m2", Read("limited.txt"));

            // The same one-line limit, with the count first and a one-line buffer so the first
            // error is on disk at once.
            var wrapped = new LimitedLogWrapper(1, new BufferedLogger(dir, "wrapped.txt", false, 1) { isLogConsole = false });
            wrapped.LogError("first");
            wrapped.LogError("second");
            Assert.Contains("first", Read("wrapped.txt"));
            Assert.DoesNotContain("second", Read("wrapped.txt"));
        }

        public class TestSettings
        {
            /// <summary>
            /// These defaults show which fields the loaded file did not set.
            /// </summary>
            public int port = 1;
            public List<int> ports;
            public string room = "none";
        }

        [Fact]
        public void SettingsListBeforeRoom_KeepsRoom()
        {
            var dir = TempDir();
            SettingsUtils.BaseFolder = dir;
            // The list comes before room in the JSON, and room must still be read after it.
            File.WriteAllText(Path.Combine(dir, "settings.txt"), "{\"ports\": [13716, 13717], \"room\": \"garvivik_test\"}");
            var settings = SettingsUtils.LoadSettings<TestSettings>(null);
            Assert.Equal(new[] { 13716, 13717 }, settings.ports);
            Assert.Equal("garvivik_test", settings.room);
        }

        [Fact]
        public void TranslationsAfterNullEntryAreRead()
        {
            ITranslation langs = new TranslationManager(null);
            // A null entry before bye must not stop bye from being read.
            langs.InitFromString("{\"hi\": null, \"bye\": {\"en\": \"Bye\"}}");
            Assert.Equal("Bye", langs.GetTrans("bye", "en"));
        }

        [Fact]
        public void SettingsGroupsRandomAndDict()
        {
            var dir = TempDir();
            UtilitySettings.BaseFolder = dir;
            File.WriteAllText(Path.Combine(dir, "settings.txt"), "{\"port\": 13716, \"room\": \"garvivik_test\"}");
            Assert.Equal("garvivik_test", UtilitySettings.LoadSettings<TestSettings>(null).room);
            // SettingsUtils reads the same settings.txt though only UtilitySettings.BaseFolder was
            // set here.
            Assert.Equal(13716, SettingsUtils.LoadSettings<TestSettings>(null).port);
            File.Delete(Path.Combine(dir, "settings.txt"));
            // Without the file, LoadSettings returns the class defaults, so port is 1.
            Assert.Equal(1, UtilitySettings.LoadSettings<TestSettings>(null).port);

            File.WriteAllText(Path.Combine(dir, "items_food.txt"), "[\"apple\", \"bad\", \"pear\"]");
            File.WriteAllText(Path.Combine(dir, "other.txt"), "[\"x\"]");
            // Only files whose names start with items become groups, keyed by the upper-case name
            // without extension, such as ITEMS_FOOD; the filter drops bad.
            var groups = HelperGroups.GenerateGroupsFromFiles("items", s => s != "bad");
            Assert.Equal(new[] { "apple", "pear" }, groups["ITEMS_FOOD"]);
            Assert.False(HelperGroups.IsValidGroupName(groups, "other"));

            var list = new[] { 1, 2, 3, 4, 5 };
            Assert.Contains(list.GetRandomItemFromList(), list);
            Assert.Contains(UtilityRandom.GetRandomItemFromList(list), list);
            // An empty array gives the element type's default, 0 for int.
            Assert.Equal(0, new int[0].GetRandomItemFromList());
            for (int n = 0; n < 50; n++)
            {
                var shuffled = RandomUtils.ShuffleForceRandom(list);
                Assert.Equal(list, shuffled.OrderBy(i => i));
                // Each of 50 shuffles must be a permutation of the list that leaves no element in
                // its old place.
                Assert.All(Enumerable.Range(0, list.Length), i => Assert.NotEqual(list[i], shuffled[i]));
            }

            // commands.data lines are key & value, encoded by EventsIO's encoder.
            File.WriteAllText(Path.Combine(dir, "commands.data"), "gift%encode_amp%big&a 1%encode_equal%2\r\nbroken line\nsmall&b x\n");
            // Lines split on their first ampersand into key and value, then the encoded amp and
            // equal markers are decoded. CRLF and LF both end a line, and a line with no ampersand
            // is skipped.
            var dict = new HelperDictManager().ParseDict(File.ReadAllText(Path.Combine(dir, "commands.data")));
            Assert.Equal(new[] { "gift&big", "small" }, dict.Keys);
            // Keys keep the file's case but match in any case, so GIFT&BIG finds gift&big.
            Assert.Equal("a 1=2", dict["GIFT&BIG"]);
            // Given a folder, HelperCommandManager reads commands.data from it; lookup ignores
            // case here too.
            Assert.Equal("b x", new HelperCommandManager(null, dir).GetCommandData("Small"));
        }
    }
}
