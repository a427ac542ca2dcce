/*
 * Runs one WebSocketSharp server on a given IP, port and path, and broadcasts text to every
 * connected session. It builds a handler for each connecting client through the
 * WebSocketHandlerGenerator factory. Start always closes any earlier server before building a new
 * one, and Close stops it and forgets the last handler, so the pair can be called repeatedly. The
 * server field and most uses of the handler field go through the sync lock. Dispose disposes the
 * newest handler and then closes.
 */
using HelperIO;
using System;
using System.Net;
using WebSocketSharp.Server;

namespace InteractiveGameClientWPF.Service
{
	public class ChaosWebSocketServer : IDisposable
	{
		protected int port;
		protected string ip;
		protected string room;

		protected WebSocketServer server;

		protected WebSocketServerHandler currentWebSocketServerHandler;

		virtual public Func<WebSocketServerHandler> WebSocketHandlerGenerator { get; set; }

		protected readonly object sync = new();

		protected bool isDisposed;

		public ChaosWebSocketServer(int port, string ip, string room)
		{
			this.port = port;
			this.ip = ip;
			this.room = room;
		}

		virtual public void Start(bool isForceIgnoreExtensions = true)
		{
			Close();

			HelperLog.LogConsole($"{nameof(ChaosWebSocketServer)} try to start");
			lock (sync)
			{
				HelperLog.LogWithConsole($"{nameof(ChaosWebSocketServer)} starting");
				server = new WebSocketServer(IPAddress.Parse(ip), port)
				{
					ReuseAddress = true
				};

				// WebSocketSharp runs this factory for each new session, so
				// currentWebSocketServerHandler only points at the newest handler.
				// WebSocketHandlerGenerator must be set before the first client connects.
				server.AddWebSocketService(room, () =>
				{
					HelperLog.LogConsole($"{nameof(ChaosWebSocketServer)} try to create handler");
					currentWebSocketServerHandler = WebSocketHandlerGenerator.Invoke();
					currentWebSocketServerHandler.IgnoreExtensions = isForceIgnoreExtensions;
					return currentWebSocketServerHandler;
				});
				server.Start();
			}
		}

		virtual public void Close()
		{
			try
			{
				HelperLog.LogConsole($"{nameof(ChaosWebSocketServer)} try to close");
				bool closed = false;
				lock (sync)
				{
					if (server != null)
					{
						server.Stop();
						server = null;
						closed = true;
					}
				}
				if (closed)
				{
					HelperLog.LogWithConsole($"{nameof(ChaosWebSocketServer)} Closing");
				}
			}
			catch (Exception e)
			{
				HelperLog.LogWithConsole($"{nameof(ChaosWebSocketServer)} Close error {e}");
			}
			// This runs even when Stop threw, so the handler reference is dropped either way.
			lock (sync)
			{
				currentWebSocketServerHandler = null;
			}
		}

		virtual public bool IsStarted()
		{
			lock (sync)
			{
				return (server != null && server.IsListening);
			}
		}

		virtual public bool HasClient()
		{
			lock (sync)
			{
				return server != null && server.IsListening && server.WebSocketServices?.SessionCount > 0;
			}
		}

		virtual public void SendMessage(string data)
		{
			lock (sync)
			{
				server.WebSocketServices.Broadcast(data);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			HelperLog.LogConsole($"{nameof(ChaosWebSocketServer)} try to Dispose {disposing}");
			if (!isDisposed)
			{
				isDisposed = true;
				if (disposing)
				{
					// Only an explicit Dispose disposes the handler; the finalizer path just drops
					// the reference.
					currentWebSocketServerHandler?.Dispose();
				}
				currentWebSocketServerHandler = null;
				lock (sync)
				{
					// Close takes sync again; C# locks are reentrant on the same thread, so this
					// does not block.
					Close();
				}
			}
			HelperLog.LogConsole($"{nameof(ChaosWebSocketServer)} Dispose end");
		}

		~ChaosWebSocketServer()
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
