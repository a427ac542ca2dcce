// Stand-in for the game's network layer, not the game: packages, network objects (ZDO) and their ids,
// the scene's networked prefabs, the net clock and routed RPCs. Routed RPCs reach this process's handlers
// and, over a TCP link on this machine (StandIn/World.cs sets it up), the other game processes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Valheim.StandIn;

/// <summary>A buffer of written values, read back in the same order.</summary>
public class ZPackage
{
    private readonly MemoryStream stream = new MemoryStream();
    private readonly BinaryWriter writer;
    private readonly BinaryReader reader;

    public ZPackage()
    {
        writer = new BinaryWriter(stream);
        reader = new BinaryReader(stream);
    }

    public ZPackage(byte[] data) : this()
    {
        stream.Write(data, 0, data.Length);
        stream.Position = 0;
    }

    public byte[] GetArray() => stream.ToArray();

    public void Write(string value) => writer.Write(value ?? "");
    public void Write(int value) => writer.Write(value);
    public void Write(uint value) => writer.Write(value);
    public void Write(long value) => writer.Write(value);
    public void Write(bool value) => writer.Write(value);
    public void Write(float value) => writer.Write(value);
    public void Write(double value) => writer.Write(value);

    public void Write(ZPackage package)
    {
        var data = package.GetArray();
        writer.Write(data.Length);
        writer.Write(data);
    }

    public string ReadString() => reader.ReadString();
    public int ReadInt() => reader.ReadInt32();
    public uint ReadUInt() => reader.ReadUInt32();
    public long ReadLong() => reader.ReadInt64();
    public bool ReadBool() => reader.ReadBoolean();
    public float ReadSingle() => reader.ReadSingle();
    public double ReadDouble() => reader.ReadDouble();
    public ZPackage ReadPackage() => new ZPackage(reader.ReadBytes(reader.ReadInt32()));
}

/// <summary>A network object's id: the session that made it and a number within that session.</summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }
    public uint ID { get; }

    public bool IsNone() => UserID == 0L && ID == 0u;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => $"{UserID}:{ID}";
}

/// <summary>A network object's data: its prefab and named values.</summary>
public class ZDO
{
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    internal int prefab;
    public ZDOID m_uid;

    public int GetPrefab() => prefab;

    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public ZDOID GetZDOID(string name) => Get(name, ZDOID.None);

    public void Set(string name, float value) => values[name] = value;
    public void Set(string name, bool value) => values[name] = value;
    public void Set(string name, string value) => values[name] = value;

    private T Get<T>(string name, T defaultValue) => values.TryGetValue(name, out var value) && value is T found ? found : defaultValue;
}

/// <summary>This session's network objects.</summary>
public class ZDOMan
{
    public static ZDOMan instance;
    private readonly Dictionary<ZDOID, ZDO> objects = new Dictionary<ZDOID, ZDO>();
    private uint nextId;

    internal ZDOMan(long sessionID)
    {
        SessionID = sessionID;
    }

    internal long SessionID { get; }

    public ZDO GetZDO(ZDOID id) => objects.TryGetValue(id, out var zdo) ? zdo : null;

    internal ZDO CreateNewZDO(int prefab)
    {
        var zdo = new ZDO { m_uid = new ZDOID(SessionID, ++nextId), prefab = prefab };
        objects[zdo.m_uid] = zdo;
        return zdo;
    }

    internal void DestroyZDO(ZDO zdo) => objects.Remove(zdo.m_uid);
}

/// <summary>Ties a scene object to its network object, made when the object wakes.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.instance?.CreateNewZDO(ZNetScene.GetPrefabName(gameObject).GetStableHashCode());
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Ownership here is fixed to the session that made the object, read from its id. In the game a
    /// network object's owner is kept apart from its id and can pass to another session.
    /// </summary>
    public bool IsOwner() => IsValid() && m_zdo.m_uid.UserID == ZDOMan.instance.SessionID;
    public void Destroy() => ZNetScene.instance.Destroy(gameObject);

    internal void ResetZDO() => m_zdo = null;
}

/// <summary>The networked prefabs; makes and removes network objects.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
    public List<string> GetPrefabNames() => m_prefabs.ConvertAll(p => p.name);

    public void Destroy(GameObject go)
    {
        var view = go.GetComponent<ZNetView>();
        if (view != null && view.IsValid())
        {
            ZDOMan.instance.DestroyZDO(view.GetZDO());
            view.ResetZDO();
        }
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>A copy's name is its prefab's with "(Clone)" after it.</summary>
    internal static string GetPrefabName(GameObject go) => go.name.Replace("(Clone)", "");
}

/// <summary>The session: server or client, the net clock, and the routed RPCs it takes each frame.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    internal bool isServer = true;
    private double netTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        long session = new System.Random().Next(1, int.MaxValue);
        ZDOMan.instance = new ZDOMan(session);
        ZRoutedRpc.instance = new ZRoutedRpc(session);
    }

    private void Update()
    {
        netTime += Time.deltaTime;
        ZRoutedRpc.instance.HandleReceived();
    }

    private void OnDestroy() => ZRoutedRpc.instance.Close();

    public bool IsServer() => isServer;
    public double GetTimeSeconds() => netTime;

    public void SetNetTime(double time)
    {
        netTime = time;
        World.Log($"ZNet: time set to {time:0}");
    }
}

/// <summary>Named RPCs sent to one session or to all (Everybody), this one included.</summary>
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;

    private readonly long id;
    private readonly Dictionary<string, Action<long, ZPackage[]>> functions = new Dictionary<string, Action<long, ZPackage[]>>();
    private readonly List<NetworkStream> peers = new List<NetworkStream>();
    private readonly ConcurrentQueue<KeyValuePair<NetworkStream, byte[]>> received = new ConcurrentQueue<KeyValuePair<NetworkStream, byte[]>>();
    private TcpListener listener;

    internal ZRoutedRpc(long id)
    {
        this.id = id;
    }

    public void Register(string name, Action<long> f) => functions[name] = (sender, args) => f(sender);

    /// <summary>
    /// Only a package works as the parameter here, because the first argument is cast to T. The
    /// game reads parameters of other types, such as numbers and strings, out of the message.
    /// </summary>
    public void Register<T>(string name, Action<long, T> f) => functions[name] = (sender, args) => f(sender, (T)(object)args[0]);

    /// <summary>The parameters are packages, as the mods send them.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        var message = new ZPackage();
        message.Write(id);
        message.Write(targetPeerID);
        message.Write(methodName);
        message.Write(parameters.Length);
        foreach (ZPackage parameter in parameters) message.Write(parameter);
        var data = message.GetArray();
        if (targetPeerID != id) Send(data, null);
        if (targetPeerID == Everybody || targetPeerID == id) Handle(data);
    }

    private void Handle(byte[] data)
    {
        var message = new ZPackage(data);
        long sender = message.ReadLong();
        long target = message.ReadLong();
        string method = message.ReadString();
        var args = new ZPackage[message.ReadInt()];
        for (int i = 0; i < args.Length; i++) args[i] = message.ReadPackage();
        if (target != Everybody && target != id) return;
        if (functions.TryGetValue(method, out var f)) f(sender, args);
        else World.Log($"ZRoutedRpc: no function {method}");
    }

    /// <summary>Runs on the main thread what the other sessions sent; a server passes it on to its other clients.</summary>
    internal void HandleReceived()
    {
        while (received.TryDequeue(out var item))
        {
            if (ZNet.instance.IsServer()) Send(item.Value, item.Key);
            Handle(item.Value);
        }
    }

    private void Send(byte[] data, NetworkStream except)
    {
        lock (peers)
            foreach (var peer in peers)
            {
                if (peer == except) continue;
                try
                {
                    peer.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    peer.Write(data, 0, data.Length);
                }
                catch (IOException)
                {
                }
            }
    }

    internal void Listen(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true) AddPeer(listener.AcceptTcpClient());
            }
            catch (SocketException)
            {
            }
        }) { IsBackground = true }.Start();
    }

    internal void Connect(int port)
    {
        new Thread(() =>
        {
            while (true)
            {
                try
                {
                    AddPeer(new TcpClient("127.0.0.1", port));
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }) { IsBackground = true }.Start();
    }

    private void AddPeer(TcpClient client)
    {
        var stream = client.GetStream();
        lock (peers) peers.Add(stream);
        World.Log("ZNet: peer connected");
        new Thread(() =>
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    var data = reader.ReadBytes(reader.ReadInt32());
                    received.Enqueue(new KeyValuePair<NetworkStream, byte[]>(stream, data));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (peers) peers.Remove(stream);
        }) { IsBackground = true }.Start();
    }

    internal void Close()
    {
        listener?.Stop();
        lock (peers)
            foreach (var peer in peers) peer.Close();
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every process and run.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = (hash * 33) ^ c;
            return hash;
        }
    }
}
