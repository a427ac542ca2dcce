// Stand-in for Mirror (Unity networking library), not Mirror: no transport and no sockets. A session is a
// folder that the game processes on this machine share. The host listens on it (NetworkServer.Listen) and is
// its own client; another process joins as client n (NetworkClient.Connect). A command is a line appended to
// the server's inbox there (server.net), an RPC a line appended to each joined client's inbox (<n>.net); the
// host's own client runs it at once. Each process reads its inbox every frame and calls the method by name on
// the NetworkBehaviour of the object with that netId. Without a folder the host is alone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>An object the session knows by netId; every process builds its copy under the same id.</summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        private uint id;

        public uint netId
        {
            get { return id; }
            set { spawned.Remove(id); id = value; spawned[value] = this; }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public uint netId => GetComponent<NetworkIdentity>()?.netId ?? 0;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        /// <summary>This process controls the object (its local player's objects, or all on the host).</summary>
        public bool authority { get; set; }

        /// <summary>A [Command]: the server runs method on its copy of this object.</summary>
        protected void SendCommandInternal(string method, params object[] args)
        {
            if (NetworkServer.active) Session.Invoke(netId, method, args);
            else Session.Append("server", netId, method, args);
        }

        /// <summary>A [ClientRpc], from the server: every client runs method on its copy of this object.</summary>
        protected void SendRPCInternal(string method, params object[] args)
        {
            if (!NetworkServer.active) return;
            foreach (var client in Session.Clients()) Session.Append(client, netId, method, args);
            if (NetworkClient.active) Session.Invoke(netId, method, args);
        }
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }

        /// <summary>Starts the host (server and its own client) on the session folder; null: alone.</summary>
        public static void Listen(string folder)
        {
            active = true;
            Session.Open(folder, "server");
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }

        /// <summary>Joins the session in folder as client number n.</summary>
        public static void Connect(string folder, int n)
        {
            active = true;
            Session.Open(folder, n.ToString(CultureInfo.InvariantCulture));
        }
    }

    internal static class Session
    {
        private static string folder, inbox;
        private static long read;

        internal static void Open(string sessionFolder, string name)
        {
            NetworkClient.active = true;
            if (sessionFolder == null) return;
            folder = sessionFolder;
            Directory.CreateDirectory(folder);
            inbox = Path.Combine(folder, name + ".net");
            using (var s = new FileStream(inbox, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)) read = s.Length;
            var loop = new GameObject("NetworkLoop");
            UnityEngine.Object.DontDestroyOnLoad(loop);
            loop.AddComponent<NetworkLoop>();
        }

        internal static IEnumerable<string> Clients() => folder == null ? new string[0] :
            Directory.GetFiles(folder, "*.net").Select(Path.GetFileNameWithoutExtension).Where(n => n != "server");

        internal static void Append(string to, uint netId, string method, object[] args)
        {
            if (folder == null) return;
            var line = new StringBuilder().Append(netId).Append('\t').Append(method);
            foreach (var a in args) line.Append('\t').Append(Encode(a));
            var bytes = Encoding.UTF8.GetBytes(line.Append('\n').ToString());
            using (var s = new FileStream(Path.Combine(folder, to + ".net"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Runs the messages that arrived since the last call (whole lines only).</summary>
        internal static void Receive()
        {
            string text;
            using (var s = new FileStream(inbox, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (s.Length <= read) return;
                s.Position = read;
                var bytes = new byte[s.Length - read];
                text = Encoding.UTF8.GetString(bytes, 0, s.Read(bytes, 0, bytes.Length));
            }
            int end = text.LastIndexOf('\n');
            if (end < 0) return;
            read += Encoding.UTF8.GetByteCount(text.Substring(0, end + 1));
            foreach (var parts in text.Substring(0, end).Split('\n').Select(l => l.Split('\t')))
                Call(uint.Parse(parts[0]), parts[1], ps => parts.Skip(2).Select((a, i) => Decode(a, ps[i].ParameterType)).ToArray());
        }

        internal static void Invoke(uint netId, string method, object[] args) => Call(netId, method, ps => args);

        /// <summary>Calls method on the object's behaviours with the arguments made for its parameters.</summary>
        private static void Call(uint netId, string method, Func<ParameterInfo[], object[]> args)
        {
            if (!NetworkIdentity.spawned.TryGetValue(netId, out var identity) || !identity)
            {
                Debug.LogWarning($"Spawned object not found when handling message {method} for netId={netId}");
                return;
            }
            foreach (var b in identity.GetComponents<NetworkBehaviour>())
            {
                var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                try
                {
                    m.Invoke(b, args(m.GetParameters()));
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
            Debug.LogError($"netId={netId} has no method {method}");
        }

        private static string Encode(object a)
        {
            switch (a)
            {
                case null: return "n:";
                case NetworkBehaviour b: return "o:" + b.netId;
                case IFormattable f: return "v:" + f.ToString(null, CultureInfo.InvariantCulture);
                default: return "s:" + Uri.EscapeDataString(a.ToString());
            }
        }

        private static object Decode(string s, Type type)
        {
            string v = s.Substring(2);
            switch (s[0])
            {
                case 'n': return null;
                case 'o': return NetworkIdentity.spawned.TryGetValue(uint.Parse(v), out var id) ? id.GetComponent(type) : null;
                case 'v': return type.IsEnum ? Enum.Parse(type, v) : Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
                default: return Uri.UnescapeDataString(v);
            }
        }
    }

    /// <summary>The object Mirror keeps in every scene: it takes in the session's messages each frame.</summary>
    public sealed class NetworkLoop : MonoBehaviour
    {
        private void Update() => Session.Receive();
    }
}
