using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EventsIO;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using Newtonsoft.Json;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Events of a session sent by the game's own sender, as EventsToModsTests sends them, where
    /// the mod's side reads them back.
    /// </summary>
    public class MendsFeatureSendTests
    {
        private readonly EventsModel events = new EventsModel(_ => { }, () => System.Threading.Tasks.Task.CompletedTask);

        public MendsFeatureSendTests()
        {
            ClientApp.Start();
        }

        private void Trigger(GameNames game, string user, string eventId)
        {
            var data = new EventData(EventData.GenerateTestTransactionId(), user, 100, eventId, game.ToString(), eventId, "twitch", "bits", false);
            events.RepeatEvent(data).Wait();
        }

        [Fact]
        public void MemoryFileSender_ReconnectedWhileTheModHoldsTheFile_StillWritesTheEvent()
        {
            // Connecting to the game, as GameSettingsVM.InternalConnectToGame does.
            var sender = (ISenderStarter)ClientApp.Models[GameNames.forest2].GetEventSender();
            sender.StartSender(true);
            // The mod keeps the memory file open while the client connects again.
            using (var file = MemoryMappedFile.OpenExisting("garvivik_events_file"))
            {
                sender.StartSender(true);
                Trigger(GameNames.forest2, "erin", "spawn_kelvin");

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

        [Fact]
        public void NetSender_StringLengthCountsTheBytesOfANonLatinName()
        {
            var listener = new TcpListener(IPAddress.Loopback, 37001);
            listener.Start();
            try
            {
                ClientApp.Models[GameNames.witcher3] = new GameSettingsModelWitcher3(GameNames.witcher3) { EventSender = new InteractiveGameClientWPF.Feature.WitcherSender.NetSender() };
                var thread = new Thread(() => Trigger(GameNames.witcher3, "Дэйв", "spawn_wolves"));
                thread.Start();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    byte[] Frame()
                    {
                        var head = new byte[4];
                        for (int n = 0; n < 4;) n += stream.Read(head, n, 4 - n);
                        var rest = new byte[(head[2] << 8 | head[3]) - 4];
                        for (int n = 0; n < rest.Length;) n += stream.Read(rest, n, rest.Length - n);
                        return rest;
                    }
                    Frame();
                    // The record: "Remote", two Int32 records, the event line, then the tail.
                    byte[] record = Frame();
                    int pos = 0;
                    string ReadString()
                    {
                        Assert.Equal(new byte[] { 0xAC, 0x08, 0x81, 0x16 }, new[] { record[pos], record[pos + 1], record[pos + 2], record[pos + 3] });
                        int length = record[pos + 4] << 8 | record[pos + 5];
                        pos += 6 + length;
                        return Encoding.UTF8.GetString(record, pos - length, length);
                    }
                    Assert.Equal("Remote", ReadString());
                    pos += 12;
                    string line = ReadString();
                    Assert.Contains("Дэйв", line);
                    Assert.Contains("spawn_wolves", line);
                    Assert.Equal(record.Length - 2, pos);
                }
                thread.Join(10000);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Update_WhenTheReleaseDoesNotDownload_DoesNotStartTheUpdater()
        {
            string url = ClientApp.Backend.Url + "/files/";
            ClientApp.Backend.Files["update_settings.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { appUrl = url + "missing_release.zip", appVersionUrl = url + "versions.json", modsVersionsUrl = url + "mod_versions.json" }));
            ClientApp.Backend.Files["mod_versions.json"] = Encoding.UTF8.GetBytes("{}");
            ClientApp.Backend.Files["versions.json"] = Encoding.UTF8.GetBytes("{}");
            var model = new UpdateModel(null, null, null, ClientApp.Models);
            // The check lists the files of this folder in data/versions.json.
            model.NeedUpdate().Wait();
            // The release holds another client exe, but its zip is not there.
            var current = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(HelperUpdater.AppRootFolder, "data", "versions.json")));
            current[current.Keys.Single(k => string.Equals(Path.GetFileName(k), HelperUpdater.ClientFileName, StringComparison.OrdinalIgnoreCase))] = "0123456789abcdef";
            ClientApp.Backend.Files["versions.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(current));
            Assert.True(model.NeedUpdate().Result);

            // UpdateApp, which starts the updater and closes the window, reaches WPF: Mono can't
            // compile it, so reaching it throws here.
            model.InstallUpdate().Wait();
            Assert.Empty(ClientApp.Get<Dictionary<string, string>>(model, "processUpdateData"));
        }
    }
}
