// Stand-in for the client's backend (HerokuHelper's hosts: licence, sessions, subscriptions,
// metrics, versions), a server that can't be had. It listens on 127.0.0.1 and answers the routes
// the client calls: the licence route always refuses, the subscription route answers unpaid,
// events lists are empty, posts are taken and kept in Requests, and files put in Files (or found
// in the folder given to Main) are served under /files/. The client is pointed at it by the
// setting --CustomServerUrl http://127.0.0.1:<port> (HerokuHelper.CustomServerUrl).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    public sealed class BackendServer : IDisposable
    {
        public class Request
        {
            public string Method, Path, Query, Auth, Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public string Url { get; }
        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public BackendServer(int port = 0, string folder = null)
        {
            if (port == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            this.folder = folder;
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var rq = ctx.Request;
                var req = new Request { Method = rq.HttpMethod, Path = rq.Url.AbsolutePath, Query = rq.Url.Query, Auth = rq.Headers["AppAuthorization"] };
                using (var reader = new StreamReader(rq.InputStream))
                    req.Body = reader.ReadToEnd();
                Requests.Enqueue(req);
                Answer(req, out int status, out byte[] body);
                try
                {
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { } // the client gave up
            }
        }

        private void Answer(Request req, out int status, out byte[] body)
        {
            status = 200;
            string json;
            switch (req.Path)
            {
                case "/ping": json = "{\"status\":\"ok\"}"; break;
                case "/check_guid": json = "{\"exists\":false}"; break; // licence: always refused
                case "/api/app/user/validate_ip": json = "{\"is_valid\":false}"; break;
                case "/api/subscriptions/status": json = "{\"isSub\":false}"; break; // unpaid
                case "/api/app/country": json = "{\"status\":\"ok\",\"country_code\":\"US\",\"lang_code\":\"en\"}"; break;
                case "/get_events":
                case "/custom_points/get_events": json = "{\"events\":[]}"; break;
                case "/versions_v3": json = Url + "/files/update_settings.json"; break;
                default:
                    if (req.Path.StartsWith("/files/") && TryGetFile(req.Path.Substring("/files/".Length), out body))
                        return;
                    if (req.Method == "POST" || req.Method == "PUT" || req.Method == "DELETE")
                        json = "{\"status\":\"ok\"}";
                    else
                    {
                        status = 404;
                        json = "{\"status\":\"not found\"}";
                    }
                    break;
            }
            body = Encoding.UTF8.GetBytes(json);
        }

        private bool TryGetFile(string name, out byte[] body)
        {
            if (Files.TryGetValue(name, out body))
                return true;
            string path = folder == null ? null : Path.Combine(folder, name);
            body = path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
            return body != null;
        }

        public void Dispose() => listener.Close();

        /// <summary>Backend.exe [port] [folder of files]: serves until Enter.</summary>
        public static void Main(string[] args)
        {
            using (var server = new BackendServer(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("backend stand-in on " + server.Url);
                Console.ReadLine();
            }
        }
    }
}
