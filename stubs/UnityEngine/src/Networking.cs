// Stand-in for the Unity engine's web requests (UnityEngine.Networking), not the engine: a request reads a
// local file (file:// URL or path) or downloads with the framework's WebClient, all at once when sent.
using System;
using System.IO;
using System.Net;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(www.downloadHandler.data);
            return texture;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        public static AudioClip GetContent(UnityWebRequest www) => AudioClip.FromFile(www.downloadHandler.data ?? new byte[0]);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri || uri.IsFile) downloadHandler.data = File.ReadAllBytes(uri.IsAbsoluteUri ? LocalPath(uri) : url);
                else using (var client = new WebClient()) downloadHandler.data = client.DownloadData(uri);
                result = Result.Success;
            }
            catch (Exception e) when (e is IOException || e is WebException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation { isDone = true, webRequest = this };
        }

        // On Unix a file URL names the path after "file://", as in the engine: "file:///" + "/tmp/x" is /tmp/x.
        private string LocalPath(Uri uri) =>
            uri.Host.Length > 0 && Path.DirectorySeparatorChar == '/' ? Uri.UnescapeDataString(url.Substring("file://".Length)) : uri.LocalPath;

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() };
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The multiplayer server: the stand-in has no clients, so a spawned object has no one to be sent to.</summary>
    public static class NetworkServer
    {
        public static void Spawn(GameObject obj) { }
    }
}
