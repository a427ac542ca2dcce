/*
 * Hosts a TikTok live page for the given user in a WebView2 control and turns its WebSocket
 * traffic into chat messages. Once the window loads, it sets up a browser environment and
 * navigates to the page. On each DOM load it injects a script that wraps window.WebSocket,
 * forwards binary frames as base64 strings and posts prefixed status messages. WebMessageReceived
 * splits the two kinds: prefixed ones drive the connected and disconnected callbacks, and the rest
 * go through TikTokDecoder's frame and message decoders to the handler. Closing the window
 * disposes the browser and reports a disconnect.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using HelperIO;
using TikTokDecoder = InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder;


namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser
{
    public partial class TikTokBrowser : Window
    {
        private readonly TikTokDecoder.MessageHandler handler;
        private readonly string username;
        private readonly Action onChatConnected;
        private readonly Action onChatDisconnected;
        /// <summary>
        /// Marks messages the injected script writes itself, as opposed to base64 socket frames. It
        /// is ASCII, so its character count equals its UTF-8 byte count, which the seek in
        /// HandleCustomBrowserMessage relies on.
        /// </summary>
        private const string customMessagePrefix = "[TELVIDEX]";
        /// <summary>
        /// Remaining budgets of verbose log lines for the two error kinds. Each counts down to zero
        /// and is never reset, so at most five of each are logged per window.
        /// </summary>
        private int logLimit = 5;
        private int logLimitDecoding = 5;
        /// <summary>
        /// Last status passed to a callback, so repeated status messages with the same value fire
        /// no callback.
        /// </summary>
        private bool lastStatusWasConnected = false;

        public TikTokBrowser(
            TikTokDecoder.MessageHandler handler,
            string username,
            Action onChatConnected,
            Action onChatDisconnected
        )
        {
            InitializeComponent();
            Loaded += TikTokBrowser_Loaded;
            Closed += TikTokBrowser_Closed;
            this.handler = handler;
            this.username = username;
            this.onChatConnected = onChatConnected;
            this.onChatDisconnected = onChatDisconnected;
        }

        private void TikTokBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs asynchronously on the UI thread because the WebView2 setup is awaited. Failures
            // are only logged, which leaves the window without a page.
            Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                HelperLog.LogWithConsole("TikTokBrowser loaded starts");
                // Per-user browser data folder under local application data, created before the
                // environment that uses it.
                string subFolderPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TELVIDEX",
                    "ChaosTricks",
                    "WebView2_Data"
                );
                HelperUpdater.CreateDirectory(subFolderPath);
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, subFolderPath);
                // CoreWebView2 exists only after this completes, so the settings and handlers
                // below must follow it.
                await Browser.EnsureCoreWebView2Async(env);
                Browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
                Browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                Browser.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                Browser.CoreWebView2.Settings.IsWebMessageEnabled = true;
                Browser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                HelperLog.LogWithConsole("TikTokBrowser loaded finished");
                // Navigation starts last so both handlers are already attached when the first page
                // content loads.
                Browser.Source = new Uri($"https://www.tiktok.com/@{username}/live");
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokBrowser loaded error: {ex}");
                }
            });
        }

        private void TikTokBrowser_Closed(object sender, EventArgs e)
        {
            try
            {
                ((IDisposable)Browser).Dispose();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokBrowser_Closed browser dispose error: {ex}");
            }
            try
            {
                // Reported on every close regardless of lastStatusWasConnected. It sits in its own
                // try so a failed dispose does not prevent it.
                onChatDisconnected?.Invoke();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokBrowser_Closed on disconnect error: {ex}");
            }
        }

        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            // Runs on each DOMContentLoaded, so each loaded document gets its own copy of the
            // script.
            Dispatcher.InvokeAsync(async () =>
            {
                // The script replaces window.WebSocket with a wrapper that creates the real
                // socket, records it if it has a URL and posts a debug message; it copies the
                // static members so constants such as WebSocket.OPEN still work. Every second,
                // each recorded socket not yet processed gets one message listener, which posts
                // ArrayBuffer payloads as base64. Every 200 ms it posts status 1 when any
                // processed socket becomes open and status 0 when none is open, flipping
                // needCheckOnConnected so each change is posted once.
                string script2 = @"
                    (() => {
                        console.log('[TELVIDEX] [INFO] IIFE');

                        const sockets = [];
                        const processedSockets = [];
                        const nativeWebSocket = window.WebSocket;
                        const prefix = '[TELVIDEX]001100';

                        console.log('[TELVIDEX] [INFO] websocket is patched');
                        window.WebSocket = function (...args) {
                            const socket = new nativeWebSocket(...args);                                            
                            console.log('[TELVIDEX] [INFO] socket found:', socket);

                            if(socket.url) {
                                sockets.push(socket);
                            }    
                            window.chrome.webview.postMessage('[TELVIDEX]001200' + 'opened ' + (socket.url ?? 'null'));                       

                            return socket;
                        };

                        for(let prop in nativeWebSocket) {
                            window.WebSocket[prop]=nativeWebSocket[prop];
                        }

                        setInterval(() => {
                            sockets.forEach(socket => {
                                if (processedSockets.includes(socket)) {
                                    return;
                                }

                                socket.addEventListener('message', (e) => {
                                    if (e.data instanceof ArrayBuffer) {
                                        const base64Str = btoa(String.fromCharCode.apply(null, new Uint8Array(e.data)));
                                        window.chrome.webview.postMessage(base64Str);
                                    }
                                });
                                processedSockets.push(socket);
                            });
                        }, 1000);

                        let needCheckOnConnected = true;
                        setInterval(() => {                          
                            if (needCheckOnConnected) {
                                const opened = processedSockets.some(ws => ws.readyState === WebSocket.OPEN);
                                if (opened) {
                                    console.log('[TELVIDEX] [INFO] on ws opened');
                                    needCheckOnConnected = false;
                                    window.chrome.webview.postMessage(prefix + '1');
                                    return;
                                }
                            } else {
                                const allClosed = processedSockets.every(ws => ws.readyState !== WebSocket.OPEN);
                                if (allClosed) {
                                    console.log('[TELVIDEX] [INFO] on ws closed');
                                    needCheckOnConnected = true;
                                    window.chrome.webview.postMessage(prefix + '0');
                                    return;
                                }
                            }
                        }, 200);
                    })();
                ";
                HelperLog.LogWithConsole("CoreWebView2_DOMContentLoaded starts");
                await Browser.CoreWebView2.ExecuteScriptAsync(script2);
                HelperLog.LogWithConsole("CoreWebView2_DOMContentLoaded ends");
            });
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var base64 = e.TryGetWebMessageAsString();
                // Empty messages are logged within the limited budget and dropped.
                if (string.IsNullOrEmpty(base64))
                {
                    LimitedLogError("CoreWebView2_WebMessageReceived process socket msg error: null or empty string");
                    return;
                }
                if (base64.StartsWith(customMessagePrefix))
                {
                    HandleCustomBrowserMessage(base64);
                    return;
                }
                // A malformed base64 string makes FromBase64String throw, so it reaches the catch
                // below rather than the limited decoding log.
                var result1 = TikTokDecoder.Decoder.DecodeFrame(Convert.FromBase64String(base64));
                if (result1.HasError)
                {
                    // The raw base64 is logged with the error so failing frames can be inspected,
                    // limited to five such lines.
                    LimitedLogDecodingError("CoreWebView2_WebMessageReceived decode frame error: " + result1.error, base64);
                    return;
                }
                var result2 = TikTokDecoder.Decoder.DecodeMessage(result1.value);
                if (result2.HasError)
                {
                    LimitedLogDecodingError("CoreWebView2_WebMessageReceived decode response error: " + result2.error, base64);
                    return;
                }
                var messageList = result2.value.MessagesList;
                if (messageList == null || messageList.Count == 0)
                {
                    LimitedLogError("CoreWebView2_WebMessageReceived response MessagesList error: null or empty");
                    return;
                }
                // An error from one message is logged without a limit, and the rest of the list is
                // still handled.
                foreach (var msg in messageList)
                {
                    string error = handler.HandleMessage(msg);
                    if (error != null)
                    {
                        HelperLog.LogWithConsole("CoreWebView2_WebMessageReceived process msg error: " + error);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CoreWebView2_WebMessageReceived unexpected msg: {ex}");
            }
        }

        /// <summary>
        /// Reads a custom message after the prefix as a three-character version, a three-character
        /// type and a free-form rest. For example, the script's connected message is the prefix
        /// plus 001, 100 and 1. Version 001 passes, type 100 selects the status branch, and status
        /// 1 calls onChatConnected only if the last status was disconnected. Type 200 carries debug
        /// text, such as opened plus a socket URL, and is only logged. Unknown types and statuses
        /// are ignored.
        /// </summary>
        private void HandleCustomBrowserMessage(string msg)
        {
            HelperLog.LogWithConsole("HandleCustomBrowserMessage custom msg: " + msg);
            var memStream = new MemoryStream(Encoding.UTF8.GetBytes(msg));
            // Seeking before the StreamReader reads anything means it starts decoding right after
            // the prefix.
            memStream.Seek(customMessagePrefix.Length, SeekOrigin.Begin);
            using (var streamReader = new StreamReader(memStream))
            {
                var version = ReadSymbols(streamReader, 3);
                if (version != "001")
                {
                    HelperLog.LogWithConsole("HandleCustomBrowserMessage custom msg error: unsupported version");
                    return;
                }
                var typeId = ReadSymbols(streamReader, 3);
                switch (typeId)
                {
                    case "200":
                        var txt = ReadSymbols(streamReader);
                        HelperLog.LogWithConsole("HandleCustomBrowserMessage debug msg: " + txt);
                        break;
                    case "100":
                        var status = ReadSymbols(streamReader);
                        switch (status)
                        {
                            case "1":
                                if (!lastStatusWasConnected)
                                {
                                    lastStatusWasConnected = true;
                                    onChatConnected?.Invoke();
                                }
                                break;
                            case "0":
                                if (lastStatusWasConnected)
                                {
                                    lastStatusWasConnected = false;
                                    onChatDisconnected?.Invoke();
                                }
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads count characters, or fewer if the stream ends first; a negative count reads
        /// everything left and zero reads nothing. A short message therefore gives a shorter
        /// version or type string, which fails the comparisons above instead of throwing.
        /// </summary>
        private string ReadSymbols(StreamReader sr, int count = -1)
        {
            if (count == 0)
            {
                return "";
            }
            else if (count <= -1)
            {
                return sr.ReadToEnd();
            }
            else
            {
                var buffer = new char[count];
                int charactersRead = sr.Read(buffer, 0, count);
                if (charactersRead == 0)
                {
                    return "";
                }
                else
                {
                    return new string(buffer, 0, charactersRead);
                }
            }
        }

        private void LimitedLogError(string error)
        {
            if (logLimit > 0)
            {
                logLimit--;
                HelperLog.LogWithConsole("verbose error: " + error);
            }
        }

        /// <summary>
        /// Works like LimitedLogError but has its own budget and appends the source string.
        /// </summary>
        private void LimitedLogDecodingError(string error, string base64)
        {
            if (logLimitDecoding > 0)
            {
                logLimitDecoding--;
                HelperLog.LogWithConsole("verbose decoding error: " + error + ", source: " + base64);
            }
        }
    }
}
