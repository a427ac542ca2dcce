/*
 * Shared helpers for the Core tests. Files hands each test its own folder under a scratch root,
 * and its static constructor clears that root once per test process. It also writes files with
 * their parent folders, hashes text and runs a process to completion. LocalServer listens on a
 * loopback port, and each Answer call accepts exactly one request, records its method, path,
 * AppAuthorization header, query and body, and then replies.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Core.Tests
{
    static class Files
    {
        /// <summary>Scratch folders of one run, under the test bin folder; the last run's are removed first.</summary>
        static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch");

        /// <summary>
        /// A static constructor runs once, before Files is first used, so the previous run's
        /// folders are deleted before any NewDir call creates a new one.
        /// </summary>
        static Files()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        /// <summary>
        /// A GUID in "N" format is 32 hex digits with no dashes, so every call gets a separate
        /// folder and tests running in parallel never share files.
        /// </summary>
        public static string NewDir() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Missing parent folders are created first, so rel may name subfolders such as
        /// "bin/N.dll"; an existing file at that path is overwritten.
        /// </summary>
        public static string Put(string root, string rel, string text)
        {
            var path = Path.Combine(root, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// BitConverter yields text like "0A-1B-…", so stripping the dashes and lowering the case
        /// turns the 16-byte hash into 32 lowercase hex characters.
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// The call blocks until the process ends and ignores its exit code.
        /// </summary>
        public static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                p.WaitForExit();
        }
    }

    /// <summary>One-request-at-a-time HTTP server on 127.0.0.1 standing in for the backend.</summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string Url { get; }

        public class Request
        {
            public string Method, Path, Auth, Body;
            public NameValueCollection Query;
        }

        public LocalServer()
        {
            // Port 0 makes the OS pick a free port; the TcpListener is stopped right away so that
            // HttpListener can bind the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
        }

        /// <summary>Answers the next request with the status (and body, after a delay) and returns what was asked.</summary>
        public async Task<Request> Answer(int status, byte[] body = null, int delayMs = 0)
        {
            // Only one request is taken per call, so a test calls Answer once for each request it
            // expects.
            var ctx = await listener.GetContextAsync();
            var rq = ctx.Request;
            var req = new Request { Method = rq.HttpMethod, Path = rq.Url.AbsolutePath, Auth = rq.Headers["AppAuthorization"], Query = rq.QueryString };
            // The body is read before the delay and the reply, so it is recorded even when the
            // reply fails.
            using (var reader = new StreamReader(rq.InputStream))
                req.Body = reader.ReadToEnd();
            try
            {
                // delayMs holds the reply back, so a client's timeout can be tried against it.
                await Task.Delay(delayMs);
                ctx.Response.StatusCode = status;
                if (body != null)
                {
                    // The length is set before any bytes are written, as HttpListener needs it
                    // before the body starts.
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
            catch (Exception) { } // the client may have given up already
            // The recorded request is returned even when the reply threw.
            return req;
        }

        public void Dispose() => listener.Close();
    }
}
