/*
 * Drives one event at a time through each game model's own sender and reads it back the way the
 * receiving side does. For GTA 5 a script host process connects to the sender's websocket room and
 * writes a log. For the forest games, a text file and a named memory file are parsed with the
 * mods' EventsIO reader and parser. For Witcher 3, a loopback TCP listener captures the framed
 * bytes. Every test first calls ClientApp.Start, so all of them share one set of models in
 * ClientApp.Models and one app folder. The assembly turns off parallel tests, and the fixed port,
 * memory-file name and game folders rely on that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EventsIO;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Events of a session made by the game's EventsIO generator and sent by the game's own sender
    /// to what its mod reads: EventsModel.ActivateEvent, the last step of TriggerEvent (which
    /// IntegrationEventSource calls) and the whole of RepeatEvent. TriggerEvent's own steps reach
    /// AlertManager, whose speech field is a System.Speech type Mono lacks, so the events go in
    /// through RepeatEvent.
    /// </summary>
    public class EventsToModsTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own EventsModel;
        /// both of its callbacks do nothing.
        /// </summary>
        private readonly EventsModel events = new EventsModel(_ => { }, () => System.Threading.Tasks.Task.CompletedTask);

        public EventsToModsTests()
        {
            ClientApp.Start();
        }

        /// <summary>
        /// The event id is passed in two places, the game goes in as its enum name, and the
        /// platform fields are fixed. The Wait blocks until RepeatEvent finishes, so whatever the
        /// sender wrote is there before the test reads it.
        /// </summary>
        private void Trigger(GameNames game, string user, string eventId, int cost = 100)
        {
            var data = new EventData(EventData.GenerateTestTransactionId(), user, cost, eventId, game.ToString(), eventId, "twitch", "bits", false);
            events.RepeatEvent(data).Wait();
        }

        /// <summary>
        /// ClientApp.Start deletes the games folder on its first call only, so a later test can
        /// find files an earlier one left; callers delete the files they assert on.
        /// </summary>
        private static string Folder(string name) => Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "games", name)).FullName;

        /// <summary>
        /// Walks up from the test binaries' folder to the one holding InteractiveGame.sln and joins
        /// the parts onto it.
        /// </summary>
        private static string Repo(params string[] parts)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "InteractiveGame.sln")))
                dir = dir.Parent;
            return Path.Combine(new[] { dir.FullName }.Concat(parts).ToArray());
        }

        [Fact]
        public void WebSocketSender_RunsTheEventInTheStoryModAndSendsItsParameters()
        {
            // The game folder: the story mod's output as its scripts folder, the log folder its
            // Tools.cs names, and the mod parameters the client keeps in scripts/settings.txt.
            string game = Folder("gta5"), scripts = Path.Combine(game, "scripts");
            Directory.CreateDirectory(scripts);
            // Overwrites existing copies, so a rerun picks up the current build of the story mod.
            foreach (string file in Directory.GetFiles(Repo("InteractiveGTA5", "bin", "Debug")))
                File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)), true);
            // Takes the log folder's name from the mod's own Tools.cs by matching its logFolder
            // assignment; group 1 is the folder word.
            string logFolder = Regex.Match(File.ReadAllText(Repo("InteractiveGTA5", "src", "Tools.cs")), "logFolder = Path.Combine\\(\"scripts\", \"(\\w+)\"\\)").Groups[1].Value;
            string log = Path.Combine(Directory.CreateDirectory(Path.Combine(scripts, logFolder)).FullName, "latest_log.txt");
            // Removes the last run's log, so the asserts below see only this run's lines.
            File.Delete(log);
            GameSettingsModel model = ClientApp.Models[GameNames.gta5];
            model.SettingsData.InstallPath = game;
            var parameters = new GameParametersModel<ParametersModelGTA5>();
            // The getter returns the live Parameters object, so it also reflects the
            // IsAlwaysShowTimers change made later in the test.
            parameters.LoadParameters(Path.Combine(scripts, "settings.txt"));
            GameInfoProvider.GetInstance().RegisterGameParameters(GameNames.gta5, () => parameters.Parameters);

            // The cast requires the gta5 model's sender to be a WebSocketSender.
            var sender = (WebSocketSender)model.GetEventSender();
            // StartRoom waits up to 10 s for the room's server to report started before it
            // returns.
            CancellationTokenSource room = ClientApp.StartRoom(sender.WebSocketManager);
            // Standard input is redirected so the test can end the host by writing "quit" to it.
            var host = Process.Start(new ProcessStartInfo("mono", $"\"{Repo("examples", "ScriptHookHost", "bin", "Debug", "ScriptHookHost.exe")}\" scripts 30")
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardInput = true,
            });
            try
            {
                var server = ClientApp.Get<ChaosWebSocketServer>(sender.WebSocketManager, "server");
                var watch = Stopwatch.StartNew();
                // Polls every 100 ms for up to 20 s, so that no event is sent before the host has
                // connected.
                while (!server.HasClient() && watch.Elapsed.TotalSeconds < 20)
                    Thread.Sleep(100);
                Assert.True(server.HasClient());

                Trigger(GameNames.gta5, "alice", "give_money");
                // The changed parameter is saved to settings.txt and then pushed with the update
                // command; the log must show that the parsed settings hold it as true.
                parameters.Parameters.IsAlwaysShowTimers = true;
                parameters.SaveParameters(Path.Combine(scripts, "settings.txt"));
                parameters.SendCommandUpdateParametersInGame(model);
                // Gives the host 3 s to run the event and take in the settings before it is told
                // to quit.
                Thread.Sleep(3000);
                host.StandardInput.WriteLine("quit");
                Assert.True(host.WaitForExit(20000));
            }
            finally
            {
                // Runs even when an assert fails, so no host process stays behind and the room
                // closes before the next test.
                if (!host.HasExited)
                    host.Kill();
                room.Cancel();
            }

            // Read only after the host has exited, once the log has been written.
            string text = File.ReadAllText(log);
            Assert.Contains("Try to execute event: 'give_money'", text);
            Assert.Contains("Event 'give_money' executing is completed", text);
            Assert.Matches("settings parsing completed: .*\"IsAlwaysShowTimers\":true", text);
        }

        [Fact]
        public void FileSender_WritesTheLineTheModsReaderReadsBack()
        {
            string game = Folder("forest");
            ClientApp.Models[GameNames.forest].SettingsData.InstallPath = game;
            File.Delete(Path.Combine(game, "GarviVik_InteractiveModData", "events.txt"));

            Trigger(GameNames.forest, "bob", "spawn_cannibals", 250);

            var read = new List<IEventsData>();
            // The file is read with the same reader and parser types the mod uses, so any change
            // to the line format has to match both sides.
            new EventsReaderOnKey(read.Add, new EventsDataParser()).ReadAndProcessAllOnKey(Path.Combine(game, "GarviVik_InteractiveModData", "events.txt"));
            IEventsData data = Assert.Single(read);
            // The cost of 250 comes back as the text "250", and the language field reads "EN".
            Assert.Equal(new[] { "bob", "spawn_cannibals", "250", "EN" }, new[] { data.Username, data.EventID, data.Cost, data.Lang });
        }

        [Fact]
        public void MultiFileSender_WritesTheMemoryFileAndTheTempFile()
        {
            string tempFile = FileSender.GetCustomTempFilePath("sons_of_the_forest.txt");
            File.Delete(tempFile);

            Trigger(GameNames.forest2, "carol", "spawn_kelvin");

            // The memory file: a code ('1', an event), the line's byte count, the line, then '\0'.
            using (var file = MemoryMappedFile.OpenExisting("garvivik_events_file"))
            using (var reader = new BinaryReader(file.CreateViewStream(), Encoding.UTF8))
            {
                Assert.Equal('1', reader.ReadChar());
                // BinaryReader reads the Int32 little-endian. It counts UTF-8 bytes, not
                // characters, so the bytes are read first and decoded afterwards.
                string line = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                Assert.Equal("carol", new EventsDataParser().ParseEvent(line).Username);
                Assert.Equal('\0', reader.ReadChar());
                // The temp file holds the same line; Trim drops any line ending the file adds.
                Assert.Equal(line, File.ReadAllText(tempFile).Trim());
            }
        }

        /// <summary>The frames the Witcher 3 mod reads when user's event is sent: the bind, then the record.</summary>
        private List<byte[]> WitcherFrames(string user)
        {
            // Port 37001 must be listening before the event is triggered, since the sender
            // connects to it.
            var listener = new TcpListener(IPAddress.Loopback, 37001);
            listener.Start();
            try
            {
                // The Witcher 3 model as ComplexVM.GenerateGameModels makes it.
                ClientApp.Models[GameNames.witcher3] = new GameSettingsModelWitcher3(GameNames.witcher3) { EventSender = new InteractiveGameClientWPF.Feature.WitcherSender.NetSender() };
                // Trigger runs on another thread because it blocks until the send is done, while
                // this thread has to accept the connection and read it.
                var thread = new Thread(() => Trigger(GameNames.witcher3, user, "spawn_wolves"));
                thread.Start();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // A stalled sender then fails the read after 10 s instead of hanging the test.
                    stream.ReadTimeout = 10000;
                    byte[] Frame()
                    {
                        var head = new byte[4];
                        // Read can return fewer bytes than asked, so each loop keeps reading until
                        // the buffer is full.
                        for (int n = 0; n < 4;) n += stream.Read(head, n, 4 - n);
                        // Bytes 2 and 3 hold the frame length, big-endian, counting the whole
                        // frame with its 4 head bytes. For example, 0x00 0x20 gives 32, so 28 more
                        // bytes are read.
                        int length = head[2] << 8 | head[3];
                        var rest = new byte[length - 4];
                        for (int n = 0; n < rest.Length;) n += stream.Read(rest, n, rest.Length - n);
                        Assert.Equal(new byte[] { 0xDE, 0xAD }, head.Take(2));
                        Assert.Equal(new byte[] { 0xBE, 0xEF }, rest.Skip(rest.Length - 2));
                        return rest;
                    }
                    // The first frame is the bind and the second is the event record.
                    var frames = new List<byte[]> { Frame(), Frame() };
                    thread.Join(10000);
                    return frames;
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void NetSender_BindsThenSendsTheFramedLine()
        {
            var frames = WitcherFrames("dave");
            Assert.Contains("BIND", Encoding.UTF8.GetString(frames[0]));
            string record = Encoding.UTF8.GetString(frames[1]);
            Assert.Contains("Remote", record);
            Assert.Contains("dave", record);
            Assert.Contains("spawn_wolves", record);
        }

        [Fact]
        public void NetSender_StringLengthCountsTheBytesOfANonLatinName()
        {
            // Each Cyrillic letter takes two UTF-8 bytes, so a length field that counted
            // characters would put every field after it at the wrong place.
            byte[] record = WitcherFrames("Дэйв")[1];
            // The record: "Remote", two Int32 records, the event line, then the tail.
            int pos = 0;
            // Each string field is four fixed marker bytes, then a two-byte big-endian byte
            // length, then the UTF-8 text. For example, "Remote" moves pos from 0 to 12, and its
            // text is bytes 6 to 11.
            string ReadString()
            {
                Assert.Equal(new byte[] { 0xAC, 0x08, 0x81, 0x16 }, new[] { record[pos], record[pos + 1], record[pos + 2], record[pos + 3] });
                int length = record[pos + 4] << 8 | record[pos + 5];
                pos += 6 + length;
                return Encoding.UTF8.GetString(record, pos - length, length);
            }
            Assert.Equal("Remote", ReadString());
            // Skips the 12 bytes of the two Int32 records.
            pos += 12;
            string line = ReadString();
            Assert.Contains("Дэйв", line);
            Assert.Contains("spawn_wolves", line);
            // Only the frame's two-byte tail, already checked in Frame, may be left after the
            // event line.
            Assert.Equal(record.Length - 2, pos);
        }

        [Fact]
        public void MemoryFileSender_ReconnectedWhileTheModHoldsTheFile_StillWritesTheEvent()
        {
            // Connecting to the game, as GameSettingsVM.InternalConnectToGame does.
            var sender = (ISenderStarter)ClientApp.Models[GameNames.forest2].GetEventSender();
            // The first connect creates the memory file that the mod then opens.
            sender.StartSender(true);
            // The mod keeps the memory file open while the client connects again.
            using (var file = MemoryMappedFile.OpenExisting("garvivik_events_file"))
            {
                // Connecting again while the mod's handle stays open must not leave the mod
                // holding a file the sender no longer writes to.
                sender.StartSender(true);
                Trigger(GameNames.forest2, "erin", "spawn_kelvin");

                // The view comes from the handle opened before the reconnect, as the mod would
                // read it.
                using (var reader = new BinaryReader(file.CreateViewStream(), Encoding.UTF8))
                {
                    Assert.Equal('1', reader.ReadChar());
                    string line = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                    Assert.Equal("erin", new EventsDataParser().ParseEvent(line).Username);
                }
            }
            // Disconnecting from the game, so the next session starts a new file.
            sender.StopSender();
        }
    }
}
