using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using EventsIO;
using HelperIO;
using InteractiveGameClientWPF.Feature;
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
    }
}
