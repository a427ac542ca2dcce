/*
 * Checks two client services in the shared app folder prepared by ClientApp.Start. An
 * ExternalEventsService on a free loopback port gets a JSON message over a websocket and hands its
 * data to the subscriber for that type. ModPacksService unpacks a zip that holds only file entries
 * into the mod packs folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ModPacks;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The external events socket as an outside app uses it, and a mod pack unpacked as a game's
    /// page does it, in this test's folder as the app folder.
    /// </summary>
    public class ExternalEventsAndModPacksTests
    {
        public ExternalEventsAndModPacksTests()
        {
            ClientApp.Start();
        }

        [Fact]
        public void ExternalEvents_AMessageSentToTheSocketReachesItsSubscriber()
        {
            // Port 0 lets the system pick a free port; it is read and then released for the
            // service to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var service = new ExternalEventsService(port: port, isDisabled: false);
            string received = null;
            service.SubscribeOnExternalEvent("repeat_last_activated_event", data => { received = data; return Task.CompletedTask; });
            CancellationTokenSource room = ClientApp.StartRoom(service.WebSocketManager);
            try
            {
                // The room path is read from the service's private room field, so the test follows
                // whatever path it uses.
                using (var client = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{port}{ClientApp.Get<string>(service, "room")}"))
                {
                    client.Connect();
                    client.Send("{\"type\": \"repeat_last_activated_event\", \"data\": \"last\"}");
                    // The subscriber runs only when ProcessReceivedMessages handles the queue, so
                    // the test calls it itself, up to 50 times 100 ms, that is 5 s.
                    for (int i = 0; i < 50 && received == null; i++)
                    {
                        Thread.Sleep(100);
                        service.ProcessReceivedMessages().Wait();
                    }
                }
            }
            finally
            {
                // Cancelling the token closes the room even when the connection or the send
                // throws.
                room.Cancel();
            }
            Assert.Equal("last", received);
        }

        [Fact]
        public void ModPacks_UnpacksFilesInFoldersTheArchiveHasNoEntriesFor()
        {
            string mods = Directory.CreateDirectory(HelperUpdater.GetAppPath(HelperUpdater.NameModFolder)).FullName;
            string packFile = Path.Combine(mods, ModPacksService.HYTALE_PACK_FILE_NAME);
            // Files only, as ZipFile.CreateFromDirectory writes a folder of files.
            using (var archive = ZipFile.Open(packFile, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("mods/events.jar").Open()))
                writer.Write("mod");
            string unpacked = HelperUpdater.GetAppPath(HelperUpdater.NameModPacksFolder, ModPacksService.HYTALE_PACK_NAME);
            try
            {
                // The pack is named by its file name in the mods folder; the result is true when
                // the unpacking succeeded.
                Assert.True(new ModPacksService().UnpackModPackSafe(ModPacksService.HYTALE_PACK_FILE_NAME).Result);
                Assert.Equal("mod", File.ReadAllText(Path.Combine(unpacked, "mods", "events.jar")));
            }
            finally
            {
                // Removes both the pack and the unpacked folder, so a rerun starts from an empty
                // mod packs folder.
                File.Delete(packFile);
                if (Directory.Exists(unpacked))
                    Directory.Delete(unpacked, true);
            }
        }
    }
}
