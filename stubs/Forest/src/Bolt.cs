// Stand-in for The Forest's networking (its Bolt events, entities and server callbacks), not Bolt: no server
// and no sockets. A multiplayer session is a folder that the game processes on this machine share (FOREST_SESSION,
// see GameSetup): a client's event for the server is one line appended to <session>/server.events, which the
// dedicated server reads each frame and hands to its CoopServerCallbacks. On the server, or in a single player
// game, an event sent to the server is handled at once in the same process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Bolt;
using TheForest.UI;
using TheForest.Utils.Settings;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bolt
{
    public enum GlobalTargets { OnlyServer }
}

public struct PrefabId
{
    public int Value;
}

public static class BoltPrefabs
{
    public static readonly PrefabId Log = new PrefabId { Value = 1 };
}

/// <summary>A networked object: the same id names it in every process of the session.</summary>
public class BoltEntity : MonoBehaviour
{
    public string networkId;
    public PrefabId prefabId;
    internal object state;

    public T GetState<T>() => (T)state;
}

public static class BoltNetwork
{
    internal static readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

    public static bool isRunning => GameSetup.IsMultiplayer;
    public static bool isClient => GameSetup.IsMpClient;
    public static bool isServer => GameSetup.IsDedicatedServer;

    private static string Inbox => Path.Combine(GameSetup.Session, "server.events");

    internal static BoltEntity FindEntity(string id) => Object.FindObjectsOfType<BoltEntity>().FirstOrDefault(e => e.networkId == id);

    internal static void Send(BoltEvent e)
    {
        if (!isClient)
        {
            Deliver(e);
            return;
        }
        var line = e.GetType().Name + "\t" + string.Join("\t", e.Write());
        for (int tries = 0; ; tries++)
        {
            try
            {
                File.AppendAllText(Inbox, line + "\n", Encoding.UTF8);
                return;
            }
            catch (IOException) when (tries < 50)
            {
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    /// <summary>The server's part each frame: the clients' events, in the order they were sent.</summary>
    internal static void Poll()
    {
        if (!isServer || !File.Exists(Inbox)) return;
        string[] lines;
        try
        {
            using (var fs = new FileStream(Inbox, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                lines = new StreamReader(fs, Encoding.UTF8).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                fs.SetLength(0);
            }
        }
        catch (IOException)
        {
            return;
        }
        foreach (var line in lines)
        {
            var fields = line.Split('\t');
            BoltEvent e = fields[0] == nameof(ChatEvent) ? new ChatEvent() : fields[0] == nameof(DamageTree) ? new DamageTree() : (BoltEvent)new DropItem();
            e.Read(fields.Skip(1).ToArray());
            Deliver(e);
        }
    }

    private static void Deliver(BoltEvent e)
    {
        foreach (var callbacks in Object.FindObjectsOfType<CoopServerCallbacks>()) callbacks.Dispatch(e);
    }

    internal static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    internal static string Text(float f) => f.ToString("R", CultureInfo.InvariantCulture);
}

public abstract class BoltEvent
{
    public void Send() => BoltNetwork.Send(this);

    internal abstract string[] Write();

    internal abstract void Read(string[] fields);
}

public class ChatEvent : BoltEvent
{
    public string Message;

    public static ChatEvent Create(GlobalTargets targets) => new ChatEvent();

    internal override string[] Write() => new[] { Message.Replace('\t', ' ').Replace('\n', ' ') };

    internal override void Read(string[] fields) => Message = fields[0];
}

/// <summary>A player's hit on a tree, for the server, which keeps the tree's cut state.</summary>
public class DamageTree : BoltEvent
{
    public BoltEntity TreeEntity;
    public float Damage;

    public static DamageTree Create(GlobalTargets targets) => new DamageTree();

    internal override string[] Write() => new[] { TreeEntity.networkId, BoltNetwork.Text(Damage) };

    internal override void Read(string[] fields)
    {
        TreeEntity = BoltNetwork.FindEntity(fields[0]);
        Damage = BoltNetwork.Float(fields[1]);
    }
}

/// <summary>An item the server puts into the world.</summary>
public class DropItem : BoltEvent
{
    public PrefabId PrefabId;
    public Vector3 Position;
    public Quaternion Rotation;
    public BoltEntity PreSpawned;

    public static DropItem Create(GlobalTargets targets) => new DropItem();

    internal override string[] Write() => new[] { PrefabId.Value, Position.x, Position.y, Position.z, Rotation.x, Rotation.y, Rotation.z, Rotation.w }
        .Select(v => BoltNetwork.Text(Convert.ToSingle(v))).ToArray();

    internal override void Read(string[] fields)
    {
        var v = fields.Select(BoltNetwork.Float).ToArray();
        PrefabId = new PrefabId { Value = (int)v[0] };
        Position = new Vector3(v[1], v[2], v[3]);
        Rotation = new Quaternion(v[4], v[5], v[6], v[7]);
    }
}

public interface ITreeCutState
{
    float Damage { get; set; }
    float Chunk1 { get; set; }
    float Chunk2 { get; set; }
    float Chunk3 { get; set; }
    float Chunk4 { get; set; }
    int State { get; set; }
}

/// <summary>The server's handlers of the events the players send.</summary>
public class CoopServerCallbacks : MonoBehaviour
{
    private void Update() => BoltNetwork.Poll();

    internal void Dispatch(BoltEvent e)
    {
        switch (e)
        {
            case ChatEvent chat: OnEvent(chat); break;
            case DamageTree damage: OnEvent(damage); break;
            case DropItem drop: OnEvent(drop); break;
        }
    }

    /// <summary>A chat line goes to the players' chat.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEvent(ChatEvent evnt) => ChatBox.AddLine(evnt.Message);

    /// <summary>The hit cuts into the tree; a tree cut through (State 2) falls.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEvent(DamageTree evnt)
    {
        if (!evnt.TreeEntity) return;
        var state = evnt.TreeEntity.GetState<ITreeCutState>();
        state.Damage += evnt.Damage;
        state.State = state.Damage >= TreeHealth.CutThrough ? 2 : 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEvent(DropItem evnt)
    {
        if (BoltNetwork.prefabs.TryGetValue(evnt.PrefabId.Value, out var prefab)) Object.Instantiate(prefab, evnt.Position, evnt.Rotation);
    }
}

public static class DelegateSupport
{
    public static object FastInvoke(System.Reflection.MethodInfo method, object target, object[] args) => method.Invoke(target, args);
}
