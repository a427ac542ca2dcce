/*
 * Turns raw WebSocketSharp callbacks into higher-level delegates. Open, close and error are
 * forwarded to the matching delegate. Each text message is parsed as a JSON type/data envelope and
 * routed by its type to the config, event or custom delegate. Every delegate call is wrapped in
 * try/catch, so a subscriber's exception is logged (when logging is on and a logger exists) and
 * never escapes into the socket's event loop.
 */
namespace WebSocketIO
{
using ModHelper.Interfaces;
	using System;
	using System.IO;
	using WebSocketIO.Data;
	using WebSocketSharp;

	public class ChaosWebSocketHandler
	{
		public const string TypeEventMessage = "event";
		public const string TypeConfigMessage = "config";

		public bool isEnableDebugLog = true;
		public bool isEnableDebugLogOnClose;
		public bool isEnableDebugLogOnCloseValidConnect = true;
		public bool isEnableDebugLogOnOpen;

		/// <summary>
		/// Armed by OnOpen and cleared when OnClose logs a callback failure, so only one such
		/// failure is logged per successful connection even with isEnableDebugLogOnClose off.
		/// </summary>
		protected bool isNeedLogOnCloseValidConnect;
		protected ILogger logger;

		public ChaosWebSocketHandler(ILogger logger = null)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Both debug helpers print nothing when isEnableDebugLog is false or no logger was given.
		/// </summary>
		protected void DebugWebSocketLog(string s)
		{
			if (isEnableDebugLog && logger != null)
				logger.LogInfo($"[DEBUG] ChaosTricks WebSocketHandler: {s}");
		}

		protected void DebugWebSocketLogError(string s)
		{
			if (isEnableDebugLog && logger != null)
				logger.LogError($"[DEBUG] ChaosTricks WebSocketHandler: {s}");
		}

		/// <summary> custom message from ws server </summary>
		public Action<string, string> OnCustomMessage { get; set; }

		/// <summary> event message from ws server </summary>
		public Action<string> OnEventMessage { get; set; }

		/// <summary> config message from ws server </summary>
		public Action<string> OnConfigMessage { get; set; }

		public Action OnWebSocketOpen { get; set; }
		public Action<CloseEventArgs> OnWebSocketClose { get; set; }
		public Action<WebSocketSharp.ErrorEventArgs> OnWebSocketError { get; set; }

		public void OnOpen()
		{
			if (isEnableDebugLogOnOpen)
				DebugWebSocketLog("OnOpen");

			try
			{
				if (isEnableDebugLogOnCloseValidConnect)
					isNeedLogOnCloseValidConnect = true;
				OnWebSocketOpen?.Invoke();
			}
			catch (Exception e)
			{
				if (isEnableDebugLogOnOpen)
					DebugWebSocketLogError($"OnOpen {e}");
			}
		}

		public void OnClose(CloseEventArgs e)
		{
			if (isEnableDebugLogOnClose)
				DebugWebSocketLog($"OnClose {e.Reason}");

			try
			{
				OnWebSocketClose?.Invoke(e);
			}
			catch (Exception ex)
			{
				if (isEnableDebugLogOnClose)
				{
					DebugWebSocketLogError($"OnClose {ex}");
				}
				else if (isEnableDebugLogOnCloseValidConnect && isNeedLogOnCloseValidConnect)
				{
					isNeedLogOnCloseValidConnect = false;
					DebugWebSocketLogError($"OnClose {ex}");
				}
			}
		}

		public void OnError(WebSocketSharp.ErrorEventArgs e)
		{
			// Unlike open and close, the error itself is logged whenever debug logging is on.
			DebugWebSocketLogError($"Error {e.Message}");

			try
			{
				OnWebSocketError?.Invoke(e);
			}
			catch (Exception ex)
			{
				DebugWebSocketLogError($"OnError inner error {ex}");
			}
		}

		public WebSocketMessage ParseWebSocketMessage(IJsonReader reader, string data)
		{
			try
			{
				// A null result or a failure both yield an empty message, so callers never receive
				// null.
				return reader.FromString<WebSocketMessage>(data) ?? new WebSocketMessage();
			}
			catch (Exception e)
			{
				DebugWebSocketLogError($"ParseWebSocketMessage {e}");
				return new WebSocketMessage();
			}
		}

		public void OnMessage(IJsonReader reader, MessageEventArgs e)
		{
			// Binary frames are ignored.
			if (!e.IsText) return;

			try
			{
				var wsm = ParseWebSocketMessage(reader, e.Data);
				var wsmType = wsm.type;
				var wsmStringData = wsm.data;

				switch (wsmType)
				{
					case TypeConfigMessage:
						DebugWebSocketLog("OnMessage - config");
						OnConfigMessage?.Invoke(wsmStringData);
						break;
					case TypeEventMessage:
						DebugWebSocketLog("OnMessage - event");
						OnEventMessage?.Invoke(wsmStringData);
						break;
					// Unparsable input lands here with type and data both "". For example
					// {"type":"ping","data":"1"} calls OnCustomMessage("ping","1").
					default:
						DebugWebSocketLog("OnMessage - custom msg");
						OnCustomMessage?.Invoke(wsmType, wsmStringData);
						break;
				}
			}
			catch (Exception ex)
			{
				DebugWebSocketLogError($"OnMessage {ex}");
			}
		}
	}
}
