/*
 * Feeds events from a WebSocket connection into the frame-driven events reader base class instead
 * of a file. InitDefaultSocket builds the socket and a ChaosWebSocketHandler. Event messages are
 * queued under a lock from the socket's thread, config messages become Settings, and open, close
 * and error are forwarded to the public delegates. Each frame, ReadAndProcessAllWithDelayOnFrame
 * periodically retries the connection and then defers to the base implementation, while ReadAll
 * hands out and clears the queued events. Until InitDefaultSocket runs, OpenSocket, CloseSocket
 * and RequestSettings do nothing.
 */
namespace WebSocketIO
{
	using ModHelper.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using WebSocketIO.Data;
	using WebSocketSharp;



	public class WebSocketEventsReader<T> : EventsIO.EventsReaderOnFrame, IDisposable where T : class
	{
		public const int DEFAULT_PORT = 13715;

		/// <summary>
		/// Summed frame deltas since the last reconnect attempt, compared with
		/// autoConnectOnReadPeriod.
		/// </summary>
		protected float autoConnectOnReadPeriodTicks;
		/// <summary>
		/// True while the socket thread appends an event, so ReadAll skips that call rather than
		/// wait on the lock.
		/// </summary>
		protected bool isSocketMessageProcessing;
		/// <summary>
		/// Set on open and cleared on the first close, so the OnlyAfterConnect delegates fire for a
		/// connection that actually opened and not for each failed retry.
		/// </summary>
		protected bool needLogOnClose;
		protected bool logOnConnectionError;
		protected object locker = new object();
		/// <summary>
		/// Event data strings from the socket, guarded by locker; filled by the handler's event
		/// callback and emptied by ReadAll.
		/// </summary>
		protected List<string> eventListFromSocket = new List<string>();
		protected IJsonReader reader;
		protected bool isDisposed;

		public bool autoRequestSettingsOnOpen = true;
		public bool autoConnectOnRead = true;
		public float autoConnectOnReadPeriod = 5f;

		public virtual ChaosWebSocketHandler SocketHandler { get; set; }
		public virtual WebSocket Socket { get; set; }
		public virtual T Settings { get; protected set; }


		/// <summary>
		/// The base class gets an empty path because ReadAll here reads the socket queue and
		/// ignores its path.
		/// </summary>
		public WebSocketEventsReader(IJsonReader reader, Action<EventsIO.Interfaces.IEventsData> processEvent, EventsIO.Interfaces.IEventsDataParser parser,
			Action<string> log = null, Action<string> errorLog = null, float checkPeriod = 2, float delay = 1, float initDelay = 0.5f,
			bool logOnConnectionError = false) : base("", processEvent, parser, log, errorLog, checkPeriod, delay, initDelay)
		{
			this.reader = reader;
			this.logOnConnectionError = logOnConnectionError;
		}

		/// <summary>
		/// Reads the socket's messages and settings with ModHelper's JsonReader.
		/// </summary>
		public WebSocketEventsReader(Action<EventsIO.Interfaces.IEventsData> processEvent, EventsIO.Interfaces.IEventsDataParser parser,
			Action<string> log = null, Action<string> errorLog = null, float checkPeriod = 2, float delay = 1, float initDelay = 0.5f,
			bool logOnConnectionError = false) : this(new ModHelper.JsonReader(), processEvent, parser, log, errorLog, checkPeriod, delay, initDelay, logOnConnectionError)
		{
		}

		public virtual int GetPortFromSettingsOrDefault(string settingsDir)
		{
			try
			{
				// The first line of the file must hold the port. A missing file gives
				// DEFAULT_PORT; an empty file or a non-numeric line throws, is logged, and also
				// falls back to DEFAULT_PORT.
				var path = Path.Combine(settingsDir, "ChaosWebSocketConfig.txt");
				if (File.Exists(path))
					return int.Parse(File.ReadAllLines(path)[0]);
			}
			catch (Exception e)
			{
				ReaderLogError($"GetPortFromSettingsOrDefault error: {e}. (will be used {DEFAULT_PORT})");
			}
			return DEFAULT_PORT;
		}

		public virtual T ParseSettings(string data)
		{
			try
			{
				// On a parse failure a fresh T from its parameterless constructor is used, or null
				// if T has none. A null returned by the reader without an exception is passed on
				// as is.
				var ret = reader.FromString<T>(data);
				ReaderLog($"settings parsing completed: {data}");
				return ret;
			}
			catch (Exception e)
			{
				ReaderLogError($"error: {e}.\nCan't parse settings. Using standard.");
			}

			var def = default(T);
			try
			{
				def = Activator.CreateInstance<T>();
				return def;
			}
			catch (Exception e)
			{
				ReaderLogError($"error: {e}.\nCan't create default data class.");
			}
			return def;
		}

		public virtual void OpenSocket(bool logOnError = true)
		{
			var ws = Socket;
			try
			{
				// Only an existing socket that is not alive is connected. ConnectAsync returns at
				// once, and the outcome arrives through the open, close or error callbacks.
				if (ws != null && !ws.IsAlive)
				{
					ReaderLog("try to open socket connection");
					ws.ConnectAsync();
				}
			}
			catch (Exception e)
			{
				if(logOnError)
					ReaderLogError($"OpenSocket error: {e}");

				try{ ws.Close(); }catch(Exception){ }
			}
		}

		public virtual void CloseSocket()
		{
			try
			{
				Socket?.Close();
			}
			catch (Exception e)
			{
				ReaderLogError($"CloseSocket error: {e}");
			}
		}

		public virtual void RequestSettings()
		{
			try
			{
				// Sends {"type":"config", "data":""}; a config-typed reply is turned into Settings
				// by OnConfigMessage in InitDefaultSocket.
				Socket?.Send(new WebSocketMessage(ChaosWebSocketHandler.TypeConfigMessage, "").ToString());
			}
			catch (Exception e)
			{
				ReaderLogError($"RequestSettings error: {e}");
			}
		}

		public virtual void InitDefaultSocket(string settingsDir, string room, int port, string ip = "127.0.0.1")
		{
			var ws = new WebSocket($"ws://{ip}:{port}/{room}");

			// The handler gets no logger, so its own debug output stays silent; reporting is done
			// here through ReaderLog and ReaderLogError.
			var handler = new ChaosWebSocketHandler(null)
			{
				OnEventMessage = data =>
				{
					// While this add runs, the flag makes ReadAll return null instead of blocking
					// on the lock.
					isSocketMessageProcessing = true;
					lock (locker)
					{
						eventListFromSocket.Add(data);
					}
					isSocketMessageProcessing = false;
				},
				OnConfigMessage = data =>
				{
					Settings = ParseSettings(data);
				},
				OnWebSocketOpen = () =>
				{
					needLogOnClose = true;
					ReaderLog("ChaosTricks connected");
					// Settings are requested after every successful open, reconnects included.
					if (autoRequestSettingsOnOpen)
						RequestSettings();

					try
					{
						OnOpen?.Invoke();
					}
					catch (Exception e)
					{
						ReaderLogError($"ChaosTricks custom OnOpen error: {e}");
					}
				},
				OnWebSocketClose = e =>
				{
					// Only the first close after an open reports the disconnect and calls
					// OnCloseOnlyAfterConnect, while OnClose below runs for every close, failed
					// connect attempts included.
					if (needLogOnClose)
					{
						needLogOnClose = false;
						ReaderLog($"ChaosTricks disconnected {e.Reason} {e.Code}");
						try
						{
							OnCloseOnlyAfterConnect?.Invoke(e);
						}
						catch (Exception ex)
						{
							ReaderLogError($"ChaosTricks custom OnClose after success connection error: {ex}");
						}
					}
					try
					{
						OnClose?.Invoke(e);
					}
					catch (Exception ex)
					{
						ReaderLogError($"ChaosTricks custom OnClose error: {ex}");
					}
				},
				OnWebSocketError = e =>
				{
					// Errors are gated by the same flag but do not clear it, so every error during
					// a live connection reaches OnErrorOnlyAfterConnect.
					if (needLogOnClose)
					{
						ReaderLog($"ChaosTricks ws error {e.Message} {e.Exception}");
						try
						{
							OnErrorOnlyAfterConnect?.Invoke(e);
						}
						catch (Exception ex)
						{
							ReaderLogError($"ChaosTricks custom OnError after success connection error: {ex}");
						}
					}
					try
					{
						OnError?.Invoke(e);
					}
					catch (Exception ex)
					{
						ReaderLogError($"ChaosTricks custom OnError error: {ex}");
					}
				}
			};

			// The handler routes the parsed message first, and then OnMessage sees the raw frame,
			// binary ones included.
			ws.OnMessage += (sender, e) =>
			{
				handler.OnMessage(reader, e);
				try
				{
					OnMessage?.Invoke(e);
				}
				catch (Exception ex)
				{
					ReaderLogError($"ChaosTricks custom OnMessage error: {ex}");
				}
			};
			ws.OnOpen += (sender, e) => { handler.OnOpen(); };
			ws.OnClose += (sender, e) => { handler.OnClose(e); };
			ws.OnError += (sender, e) => { handler.OnError(e); };

			// With a null settingsDir the file is looked up relative to the working directory;
			// unless it exists, the library's log level is set to the value below.
			var debugFile = Path.Combine(settingsDir ?? "", ".debug_websocket");
			if (!File.Exists(debugFile))
				ws.Log.Level = (LogLevel)10;

			SocketHandler = handler;
			Socket = ws;
			// Int32.MaxValue is written into the library's _maxRetryCountForConnect field.
			SetSocketForConnectLimit(ws, Int32.MaxValue);
		}

		public void SetSocketForConnectLimit(WebSocket ws, int max)
		{
			// The field is looked up as static, so the value applies to every WebSocket in the
			// process. If no such field exists, nothing changes and an error is logged.
			var wsType = ws.GetType();
			var field = wsType.GetField("_maxRetryCountForConnect",
			                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			if (field == null)
			{
				ReaderLogError($"FixSocketLimit error, maxRetryField is null");
				return;
			}
			field.SetValue(ws, max);
		}

		/// <summary>
		/// path and isClearFile are ignored. Returns null when the queue is empty or an add is in
		/// progress; otherwise it returns all queued events in arrival order and leaves the queue
		/// empty.
		/// </summary>
		public override string[] ReadAll(string path, bool isClearFile = true)
		{
			string[] ret = null;
			if (!isSocketMessageProcessing)
			{
				lock (locker)
				{
					if (eventListFromSocket.Count > 0)
					{
						ret = eventListFromSocket.ToArray();
						eventListFromSocket.Clear();
					}
				}
			}
			return ret;
		}

		public override void ReadAndProcessAllWithDelayOnFrame(float dt)
		{
			if (autoConnectOnRead)
			{
				// With the default period of 5 and frames of 0.02, the sum passes 5 on about the
				// 251st frame, then resets to 0 and tries to connect; OpenSocket does nothing
				// while the socket is alive.
				autoConnectOnReadPeriodTicks += dt;
				if (autoConnectOnReadPeriodTicks > autoConnectOnReadPeriod)
				{
					autoConnectOnReadPeriodTicks = 0f;
					OpenSocket(logOnError: logOnConnectionError);
				}
			}

			base.ReadAndProcessAllWithDelayOnFrame(dt);
		}

		/// <summary> rewrite it if you need to use WebSocket.OnMessage </summary>
		public Action<MessageEventArgs> OnMessage { get; set; }
		/// <summary> rewrite it if you need to use WebSocket.OnOpen </summary>
		public Action OnOpen { get; set; }
		/// <summary> rewrite it if you need to use WebSocket.OnClose but only after success connection </summary>
		public Action<CloseEventArgs> OnCloseOnlyAfterConnect { get; set; }
		/// <summary> rewrite it if you need to use WebSocket.OnError but only after success connection </summary>
		public Action<WebSocketSharp.ErrorEventArgs> OnErrorOnlyAfterConnect{ get; set; }
		/// <summary> rewrite it if you need to use WebSocket.OnClose </summary>
		public Action<CloseEventArgs> OnClose { get; set; }
		/// <summary> rewrite it if you need to use WebSocket.OnError </summary>
		public Action<WebSocketSharp.ErrorEventArgs> OnError { get; set; }

		/// <summary>
		/// Runs its body once. The socket is disposed only on an explicit Dispose call; the
		/// finalizer just marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				isDisposed = true;
				if (disposing)
				{
					(Socket as IDisposable)?.Dispose();
				}
			}
		}
		~WebSocketEventsReader()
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
