using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Service;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The external events socket as an outside app uses it.
    /// </summary>
    public class MendsServiceTests
    {
        public MendsServiceTests()
        {
            ClientApp.Start();
        }

        [Fact]
        public void ExternalEvents_AMessageSentToTheSocketReachesItsSubscriber()
        {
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
                using (var client = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{port}{ClientApp.Get<string>(service, "room")}"))
                {
                    client.Connect();
                    client.Send("{\"type\": \"repeat_last_activated_event\", \"data\": \"last\"}");
                    for (int i = 0; i < 50 && received == null; i++)
                    {
                        Thread.Sleep(100);
                        service.ProcessReceivedMessages().Wait();
                    }
                }
            }
            finally
            {
                room.Cancel();
            }
            Assert.Equal("last", received);
        }
    }
}
