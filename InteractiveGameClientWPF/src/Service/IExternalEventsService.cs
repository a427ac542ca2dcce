/*
 * Runs a server for external events: start and stop it, subscribe async handlers that receive a
 * string for an event id, send outgoing event objects, register an on-connected action, and
 * process received messages through an awaitable call.
 */
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using System;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public interface IExternalEventsService
    {
        void StartServer();
        void StopServer();

        void SubscribeOnExternalEvent(string eventID, Func<string, Task> onTrigger);
        void SendExternalEvent(string eventID, IExternalEventDataToSend eventObj);
        void RegisterOnConnectedAction(Action onConnected);

        Task ProcessReceivedMessages();
    }
}
