// Stand-in for The Forest's world, not the game: the active enemies (cannibals, babies, worms) that die when told,
// the spawner that puts new cannibals into the world on its first frame, trees that fall once cut through, and
// pickups lying in the world. What happens prints as a [game] line.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bolt;
using TheForest.StandIn;
using TheForest.Utils.Scene;
using UnityEngine;

namespace TheForest.Utils.Scene
{
    public static class MutantControler
    {
        public static List<GameObject> activeCannibals = new List<GameObject>();
        public static List<GameObject> activeBabies = new List<GameObject>();
        public static List<GameObject> activeInstantSpawnedCannibals = new List<GameObject>();
    }
}

public class EnemyHealth : MonoBehaviour
{
    private void killThisEnemy()
    {
        Game.Log($"{name} died");
        foreach (var list in new[] { MutantControler.activeCannibals, MutantControler.activeBabies, MutantControler.activeInstantSpawnedCannibals })
            list.Remove(gameObject);
        Destroy(gameObject);
    }
}

/// <summary>Spawns, on its first frame, the amount set for each kind with the traits set, then goes.</summary>
public class spawnMutants : MonoBehaviour
{
    public bool leader;
    public bool paintedTribe;
    public bool pale;
    public bool skinnedTribe;
    public bool spawnInCave;
    public bool useDynamiteMan;
    private int amount_male;
    private int amount_female;
    private int amount_fireman;
    private int amount_pale;
    private int amount_skinny_pale;
    private int amount_baby;

    private void Start()
    {
        var traits = new[] { leader ? "leader" : null, paintedTribe ? "painted" : null, pale ? "pale" : null, skinnedTribe ? "skinned" : null,
            useDynamiteMan ? "dynamite" : null, spawnInCave ? "in a cave" : null }.Where(t => t != null);
        foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.StartsWith("amount_")))
        {
            int amount = (int)field.GetValue(this);
            if (amount <= 0) continue;
            string kind = field.Name.Substring(7);
            for (int i = 0; i < amount; i++)
            {
                var enemy = new GameObject(kind, typeof(EnemyHealth));
                enemy.transform.position = transform.position + new Vector3(i, 0f, 0f);
                (kind == "baby" ? MutantControler.activeBabies : MutantControler.activeInstantSpawnedCannibals).Add(enemy);
            }
            Game.Log($"spawned {amount} {kind} at {transform.position} ({string.Join(", ", traits)})");
        }
        Destroy(gameObject);
    }
}

public class wormHiveController : MonoBehaviour
{
    private void Start() => Game.Log($"worms at {transform.position}");
}

public class wormHealth : MonoBehaviour
{
    public bool dead;

    private void Die()
    {
        dead = true;
        Game.Log("worm died");
    }
}

public class TreeHealth : MonoBehaviour
{
    /// <summary>The damage that cuts a tree through.</summary>
    public const float CutThrough = 16f;
    public float Health = CutThrough;
    public bool Fallen;

    /// <summary>A player's hit: a client leaves the tree to the server.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamageTree(float damage)
    {
        if (Fallen) return;
        if (BoltNetwork.isClient)
        {
            var hit = global::DamageTree.Create(GlobalTargets.OnlyServer);
            hit.TreeEntity = GetComponent<BoltEntity>();
            hit.Damage = damage;
            hit.Send();
            return;
        }
        Health -= damage;
        if (Health <= 0f) DoFallTreeExplosion();
    }

    public void DoFallTreeExplosion()
    {
        if (Fallen) return;
        Fallen = true;
        Game.Log($"{name} falls");
    }

    private void Update()
    {
        if (BoltNetwork.isServer && GetComponent<BoltEntity>().GetState<ITreeCutState>().State == 2) DoFallTreeExplosion();
    }
}

internal class TreeCutState : ITreeCutState
{
    public float Damage { get; set; }
    public float Chunk1 { get; set; }
    public float Chunk2 { get; set; }
    public float Chunk3 { get; set; }
    public float Chunk4 { get; set; }
    public int State { get; set; }
}

/// <summary>An item lying in the world.</summary>
public class PickUp : MonoBehaviour
{
    private void Start() => Game.Log($"{name} at {transform.position}");
}
