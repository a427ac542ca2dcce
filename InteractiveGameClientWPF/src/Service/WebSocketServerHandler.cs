/*
 * Adapts WebSocketSharp session events to assignable callbacks: each event is logged, then its
 * callback runs through HelperSafe.Run with logging functions as the other two arguments. Binary
 * messages are dropped, so only text reaches OnTextMessageReceived.
 */
using HelperIO;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;
namespace InteractiveGameClientWPF.Service
{
	public class WebSocketServerHandler : WebSocketBehavior, IDisposable
	{
		public Action OnConnected { get; set; }
		public Action<CloseEventArgs> OnClosed { get; set; }

		public Action<ErrorEventArgs> OnErrorHappened { get; set; }

		public Action<MessageEventArgs> OnTextMessageReceived { get; set; }

		protected bool isDisposed;

		protected override void OnOpen()
		{
			HelperLog.LogWithConsole("WebSocket OnConnect event");
			HelperSafe.Run(OnConnected, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
		}

		protected override void OnClose(CloseEventArgs e)
		{
			HelperLog.LogWithConsole($"WebSocket OnClose event, reason {e.Reason}, code {e.Code}");
			// The callbacks here are wrapped in a lambda with ?., so an unset one is skipped;
			// OnConnected is passed directly instead.
			HelperSafe.Run(() => {OnClosed?.Invoke(e); }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
		}

		protected override void OnError(ErrorEventArgs e)
		{
			HelperLog.LogWithConsole($"WebSocket error: {e.Message}, {e.Exception}");
			HelperSafe.Run(() => {OnErrorHappened?.Invoke(e); }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			// Binary frames return here, before any logging.
			if (!e.IsText)
			{
				return;
			}
			HelperLog.LogWithConsole("WebSocket OnMessage text event " + e.Data);
			HelperSafe.Run(() => { OnTextMessageReceived?.Invoke(e); }, HelperLog.LogWithConsole, HelperLog.LogWithConsole);
		}

		/// <summary>
		/// Releases nothing and only sets isDisposed; ChaosWebSocketServer calls this on its newest
		/// handler during its own Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			HelperLog.LogConsole($"{nameof(WebSocketServerHandler)} try to Dispose {disposing}");
			if (!isDisposed)
			{
				isDisposed = true;
			}
		}

		~WebSocketServerHandler()
		{
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
