/*
 * Runs a small HttpListener on a background thread that serves a local auth page and captures an
 * access_token from the query string of requests to it. Start stops any earlier instance and then
 * launches InitThread, which loads the page bytes, creates the listener under locker and handles
 * one request per ProcessNextRequest call until its token is cancelled. DonPageFetchToken stores
 * the captured token under donAsyncLocker, and WaitDonToken polls for it and then hands it over
 * once, clearing it. Stop and a thread failure both end up in InternalStop, which cancels the
 * token and stops the listener.
 */
using HelperIO;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using InteractiveGameClientWPF.Utility;
using static InteractiveGameClientWPF.HelperUI.Tools;

namespace InteractiveGameClientWPF.Service
{
    public class LocalServer
    {
        /// <summary>
        /// Guards tokenSource, listener and donAuthPage, which the public Start/Stop calls and the
        /// server thread all touch.
        /// </summary>
        private readonly object locker = new object();
        private CancellationTokenSource tokenSource;
        private Thread serverThread;
        private HttpListener listener;
        public const string CHAOS_ROUTE = "http://localhost:13718/chaostricks/";
        public const string DON_AUTH_URL = CHAOS_ROUTE + "donauth.html";
        /// <summary>
        /// A SemaphoreSlim instead of lock because WaitDonToken and ResetDonToken await it, while
        /// the server thread takes it with a blocking Wait.
        /// </summary>
        private readonly SemaphoreSlim donAsyncLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by the server thread when a token arrives; WaitDonToken reads it without taking the
        /// semaphore while it polls.
        /// </summary>
        private bool isDonTokenReady;
        private string donToken;
        private byte[] donAuthPage;

        public void Start()
        {
            lock (locker)
            {
                try
                {
                    // Stopping first means a repeated Start cancels the previous loop and releases
                    // the previous listener before a new thread is created.
                    InternalStop();
                    tokenSource = new CancellationTokenSource();
                    // The token is captured now so the thread keeps watching its own token even
                    // after a later Start replaces tokenSource.
                    var token = tokenSource.Token;
                    serverThread = new Thread(() =>
                    {
                        InitThread(token);
                    })
                    { IsBackground = true };
                    serverThread.Start();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole(string.Format("LocalServer->Start error: {0}", ex));
                }
            }
        }
        /// <summary>
        /// Reads listener without taking locker, so the answer can change as soon as it is
        /// returned.
        /// </summary>
        public bool IsStarted_ThreadUnsafe
        {
            get
            {
                return listener != null;
            }
        }
        public void Stop()
        {
            lock (locker)
            {
                InternalStop();
            }
        }
        /// <summary>
        /// Callers must hold locker. Cancelling only ends the loop at its next check; stopping the
        /// listener is what makes a GetContext call blocked on the server thread throw and return.
        /// </summary>
        private void InternalStop()
        {
            tokenSource.SafeCancelToken();
            tokenSource = null;
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole(string.Format("LocalServer->Stop error: {0}", ex));
                }
                listener = null;
            }
        }
        public string GetTikTokOverlayURL()
        {
            return "https://storage.example/files/tiktok_triggers_overlay.html";
        }

        /// <summary>
        /// The listener is created and published under locker so InternalStop can see it and stop
        /// it, but Prefixes, Start and the request loop run on the local copy without the lock.
        /// </summary>
        private void InitThread(CancellationToken token)
        {
            try
            {
                HelperLog.LogWithConsole("LocalServer->InitThread loading files");
                HttpListener lst;
                lock (locker)
                {
                    donAuthPage = LoadPageFileSafe(GetDonAuthFilePath());
                    listener = new HttpListener();
                    lst = listener;
                }
                // With the debug setting on, no prefix is added, and the loop condition needs at
                // least one prefix, so no requests are handled.
                if (!DebugSettingsFactory.GetSettings().HideDonationAlertsAuthorize)
                {
                    lst.Prefixes.Add(CHAOS_ROUTE);
                    HelperLog.LogWithConsole("LocalServer->InitThread prefixes localhost 8080 chaos auth has finished");
                }
                lst.Start();
                HelperLog.LogWithConsole("LocalServer->InitThread starting has finished");
                while (!token.IsCancellationRequested && lst.Prefixes.Count > 0)
                {
                    ProcessNextRequest(lst, token);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("LocalServer->InitThread error: {0}", ex));
                // Stop takes locker, which this thread does not hold here, and clears listener so
                // IsStarted_ThreadUnsafe reports false after a failure.
                Stop();
            }
        }
        /// <summary>
        /// A missing or unreadable file gives an empty array, so the server still answers the auth
        /// URL, only with an empty body.
        /// </summary>
        private byte[] LoadPageFileSafe(string path)
        {
            try
            {
                return Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("LocalServer->LoadPageFileSafe file {0}, error: {1}", path, ex));
                return new byte[] { };
            }
        }
        /// <summary>
        /// Every handled request gets status 200 with text/html, even when GetPage returns no
        /// bytes. The cancellation checks after GetContext and after GetPage abandon the request
        /// without writing a response once Stop has been called.
        /// </summary>
        private void ProcessNextRequest(HttpListener listener, CancellationToken token)
        {
            try
            {
                // Note: The GetContext method blocks while waiting for a request.
                var context = listener.GetContext();
                if (token.IsCancellationRequested)
                    return;

                byte[] buffer = GetPage(context.Request.Url);
                if (token.IsCancellationRequested)
                    return;

                var response = context.Response;
                response.ContentType = "text/html";
                response.ContentLength64 = buffer.Length;
                response.StatusCode = 200;
                response.OutputStream.Write(buffer, 0, buffer.Length);

                response.OutputStream.Close();
                response.Close();
            }
            catch (HttpListenerException)
            {
                // binded socket can be reused, but old HttpListenerContext has old socket, that already closed when server closed
                HelperLog.LogWithConsole("LocalServer->ProcessNextRequest close old socket");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("LocalServer->ProcessNextRequest error: {0}", ex));
            }
        }

        /// <summary>
        /// Matching is by prefix of AbsoluteUri, so the auth URL with any query string, for example
        /// donauth.html?access_token=abc, still captures the token and gets the page; every other
        /// path gets an empty body.
        /// </summary>
        private byte[] GetPage(Uri uri)
        {
            if (uri.AbsoluteUri.StartsWith(DON_AUTH_URL))
            {
                DonPageFetchToken(uri);
                return donAuthPage;
            }
            return Array.Empty<byte>();
        }
        /// <summary>
        /// Only the path part is logged, and values are logged per key with access_token masked.
        /// ParseQueryString decodes the values, and the first access_token key found is stored
        /// before returning.
        /// </summary>
        private void DonPageFetchToken(Uri uri)
        {
            HelperLog.LogDebugWithConsole("don page fetch uri: " + uri.GetLeftPart(UriPartial.Path));
            if (string.IsNullOrEmpty(uri.Query))
            {
                return;
            }
            NameValueCollection queryParts = HttpUtility.ParseQueryString(uri.Query);
            foreach (var key in queryParts.AllKeys)
            {
                HelperLog.LogDebugWithConsole("key: " + key + ", val: " + (key == "access_token" ? "***" : queryParts[key]));
                if (key == "access_token")
                {
                    // A blocking Wait because this runs on the listener thread, outside any async
                    // method.
                    donAsyncLocker.Wait();
                    try
                    {
                        donToken = queryParts[key];
                        isDonTokenReady = true;
                    }
                    catch
                    {
                        isDonTokenReady = false;
                    }
                    finally
                    {
                        donAsyncLocker.Release();
                    }
                    return;
                }
            }
        }
        private string GetDonAuthFilePath()
        {
            return HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, "internal_pages", "implicit_auth.html");
        }
        /// <summary>
        /// The loop always waits at least one second and checks the flag only after each delay.
        /// With a timeout of 2500 the timer goes 1500, 500, -500, so it waits three seconds at
        /// most. The token is then taken whether or not it arrived, giving null on timeout, and
        /// both fields are cleared so each token is handed out only once.
        /// </summary>
        public async Task<string> WaitDonToken(int timeoutInMs)
        {
            int timer = timeoutInMs;
            do
            {
                await Task.Delay(1000);
                timer -= 1000;
            }
            while (!isDonTokenReady && timer > 0);
            await donAsyncLocker.WaitAsync();
            string result = donToken;
            donToken = null;
            isDonTokenReady = false;
            donAsyncLocker.Release();
            return result;
        }
        /// <summary>
        /// Clears a token captured earlier so the next WaitDonToken cannot return it.
        /// </summary>
        public async Task ResetDonToken()
        {
            await donAsyncLocker.WaitAsync();
            donToken = null;
            isDonTokenReady = false;
            donAsyncLocker.Release();
        }
    }
}
