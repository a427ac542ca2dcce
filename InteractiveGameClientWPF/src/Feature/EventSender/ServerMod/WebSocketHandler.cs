/*
 * Turns WebSocketSharp socket events into optional callback fields. Each On* method logs the
 * event, then runs the matching callback through HelperSafe.Run, with HelperLog.LogWithConsole
 * passed for both of its extra arguments.
 */
using System;
using HelperIO;
using WebSocketSharp;
using CloseEventArgs = WebSocketSharp.CloseEventArgs;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace InteractiveGameClientWPF.Feature.EventSender.ServerMod
{
    public class WebSocketHandler
    {
        public Action onConnected;
        public Action<CloseEventArgs> onClosed;
        public Action<ErrorEventArgs> onErrorHappened;
        public Action<MessageEventArgs> onTextMessageReceived;

        public void OnOpen()
        {
            HelperLog.LogWithConsole("ServerMod WebSocketHandler OnOpen event");
            HelperSafe.Run(this.onConnected, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
        }

        public void OnMessage(MessageEventArgs e)
        {
            // Binary frames are dropped without logging or callback, so only text frames reach
            // onTextMessageReceived.
            if (!e.IsText)
                return;
            
            HelperLog.LogWithConsole("ServerMod WebSocketHandler OnMessage text event " + e.Data);
            HelperSafe.Run(() =>
            {
                // Because of the null-conditional invoke, an unset callback does nothing once the
                // message has been logged.
                this.onTextMessageReceived?.Invoke(e);
            }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
        }

        public void OnError(ErrorEventArgs e)
        {
            HelperLog.LogWithConsole($"ServerMod WebSocketHandler OnError: {e.Message}, {e.Exception}");
            HelperSafe.Run(() =>
            {
                this.onErrorHappened?.Invoke(e);
            }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
        }

        public void OnClose(CloseEventArgs e)
        {
            HelperLog.LogWithConsole($"ServerMod WebSocketHandler OnClose event, reason {e.Reason}, code {e.Code}");
            HelperSafe.Run(() =>
            {
                this.onClosed?.Invoke(e);
            }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
        }
    }
}
