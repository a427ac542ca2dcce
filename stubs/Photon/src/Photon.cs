// Stand-in for Photon PUN (Photon.Pun) and Realtime (Photon.Realtime), not Photon: no cloud and no server. A
// room is a folder that the players' processes share: PhotonNetwork.JoinRoom(folder, actor, players) enters
// it, the lowest actor number is the master client, and an RPC for another player is one line appended to
// that player's inbox file there (<actor>.rpc). Each process's handler object reads its own inbox every frame
// and calls the [PunRPC] method by name on the components of the PhotonView with that ViewID. Outside a room
// (offline) an RPC runs only locally, and room objects are plain local copies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
            NickName = "Player " + actorNumber;
        }

        public int ActorNumber { get; }
        public bool IsLocal { get; }
        public string NickName { get; set; }
        public bool IsMasterClient => Pun.PhotonNetwork.MasterClient == this;
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private int viewId;

        public int ViewID
        {
            get { return viewId; }
            set { views.Remove(viewId); viewId = value; if (value != 0) views[value] = this; }
        }

        /// <summary>Actor number of the owner; 0 is the room (the master client controls it).</summary>
        public int OwnerActorNr { get; set; }
        public bool IsMine => !PhotonNetwork.InRoom || (OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber);
        public Player Owner => PhotonNetwork.PlayerList.FirstOrDefault(p => p.ActorNumber == OwnerActorNr);

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.SendRpc(this, methodName, target, parameters ?? new object[0]);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) =>
            PhotonNetwork.Send(targetPlayer.ActorNumber, ViewID, methodName, parameters ?? new object[0]);

        /// <summary>Calls the [PunRPC] method of that name on this object's components.</summary>
        internal void Receive(string methodName, object[] args)
        {
            foreach (var c in GetComponents<MonoBehaviour>())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.GetCustomAttributes(typeof(PunRPC), true).Length > 0 && x.GetParameters().Length == args.Length);
                if (m == null) continue;
                try
                {
                    m.Invoke(c, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
            Debug.LogError($"PhotonView with ID {ViewID} has no RPC method {methodName}");
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public static class PhotonNetwork
    {
        private static string roomFolder;
        private static long inboxRead;
        private static int nextViewId = 1;

        public static bool InRoom => roomFolder != null;
        public static bool OfflineMode => !InRoom;
        public static Player LocalPlayer { get; private set; } = new Player(1, true);
        public static Player[] PlayerList { get; private set; } = { LocalPlayer };
        public static Player MasterClient => PlayerList.OrderBy(p => p.ActorNumber).First();
        public static bool IsMasterClient => MasterClient == LocalPlayer;

        /// <summary>Enters the room kept in folder as this actor, with players 1..playerCount in it.</summary>
        public static void JoinRoom(string folder, int actorNumber, int playerCount)
        {
            Directory.CreateDirectory(folder);
            roomFolder = folder;
            LocalPlayer = new Player(actorNumber, true);
            PlayerList = Enumerable.Range(1, playerCount).Select(n => n == actorNumber ? LocalPlayer : new Player(n, false)).ToArray();
            var inbox = Inbox(actorNumber);
            inboxRead = File.Exists(inbox) ? new FileInfo(inbox).Length : 0;
            var handler = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(handler);
            handler.AddComponent<PhotonHandler>();
        }

        /// <summary>Room objects come from Resources by path; every copy gets a new ViewID owned by the room.</summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError($"PhotonNetwork.InstantiateRoomObject: no prefab at Resources path '{prefabName}'");
                return null;
            }
            var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.OwnerActorNr = 0;
                view.ViewID = LocalPlayer.ActorNumber * 100000 + nextViewId++;
            }
            return go;
        }

        internal static void SendRpc(PhotonView view, string method, RpcTarget target, object[] args)
        {
            bool toSelf = target == RpcTarget.MasterClient ? IsMasterClient : target != RpcTarget.Others && target != RpcTarget.OthersBuffered;
            if (toSelf) view.Receive(method, args);
            foreach (var p in PlayerList.Where(p => p != LocalPlayer && (target != RpcTarget.MasterClient || p == MasterClient)))
                Send(p.ActorNumber, view.ViewID, method, args);
        }

        internal static void Send(int actor, int viewId, string method, object[] args)
        {
            if (!InRoom) return;
            var line = new StringBuilder().Append(viewId).Append('\t').Append(method);
            foreach (var a in args) line.Append('\t').Append(Encode(a));
            using (var s = new FileStream(Inbox(actor), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                var bytes = Encoding.UTF8.GetBytes(line.Append('\n').ToString());
                s.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>Runs the RPCs that arrived in this player's inbox since the last call (whole lines only).</summary>
        internal static void Dispatch()
        {
            var inbox = Inbox(LocalPlayer.ActorNumber);
            if (!File.Exists(inbox)) return;
            string text;
            using (var s = new FileStream(inbox, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (s.Length <= inboxRead) return;
                s.Position = inboxRead;
                var bytes = new byte[s.Length - inboxRead];
                int n = s.Read(bytes, 0, bytes.Length);
                text = Encoding.UTF8.GetString(bytes, 0, n);
            }
            int end = text.LastIndexOf('\n');
            if (end < 0) return;
            inboxRead += Encoding.UTF8.GetByteCount(text.Substring(0, end + 1));
            foreach (var line in text.Substring(0, end).Split('\n'))
            {
                var parts = line.Split('\t');
                if (PhotonView.views.TryGetValue(int.Parse(parts[0]), out var view) && view)
                    view.Receive(parts[1], parts.Skip(2).Select(Decode).ToArray());
                else
                    Debug.LogError($"Received RPC \"{parts[1]}\" for viewID {parts[0]} but this PhotonView does not exist!");
            }
        }

        private static string Inbox(int actor) => Path.Combine(roomFolder, actor + ".rpc");

        private static string Encode(object a)
        {
            switch (a)
            {
                case null: return "n:";
                case int i: return "i:" + i.ToString(CultureInfo.InvariantCulture);
                case float f: return "f:" + f.ToString("R", CultureInfo.InvariantCulture);
                case bool b: return "b:" + b;
                default: return "s:" + Uri.EscapeDataString(a.ToString());
            }
        }

        private static object Decode(string s)
        {
            string v = s.Substring(2);
            switch (s[0])
            {
                case 'i': return int.Parse(v, CultureInfo.InvariantCulture);
                case 'f': return float.Parse(v, CultureInfo.InvariantCulture);
                case 'b': return bool.Parse(v);
                case 's': return Uri.UnescapeDataString(v);
                default: return null;
            }
        }
    }

    /// <summary>The object PUN keeps in every scene: it takes in the network's messages each frame.</summary>
    public sealed class PhotonHandler : MonoBehaviour
    {
        private void Update() => PhotonNetwork.Dispatch();
    }
}
