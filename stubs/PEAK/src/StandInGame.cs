// Stand-in for what PEAK does when a scene loads, not the game: DoorstopHost's --game calls Build for each scene.
// The first call makes what the game keeps across scenes (its settings, the prefabs Resources finds: items,
// ticks, hazards, creatures, effects) and a screen log printing each text as it appears on screen ([screen])
// and as it leaves ([screen off]). "Title" and "Airport" hold nothing more; any other scene is a level on the
// mountain: the map's statues, the wind zone, the eruption spawner, a jellyfish, the game's helper and the
// players' characters, each with a rope in hand, a flare and a backpack. With PHOTON_ROOM=<folder>,
// PHOTON_ACTOR=<n>, PHOTON_PLAYERS=<count> set, the process joins that Photon room as actor n of count players
// (actor 1 is the master); otherwise it plays alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public static class StandInGame
{
    private static readonly string[] ItemNames = { "Rope", "Flare", "Apple", "Backpack", "Rocketpack" };

    public static void Build(string scene)
    {
        Debug.Log($"[game] scene {scene}");
        string room = Environment.GetEnvironmentVariable("PHOTON_ROOM");
        int actor = 1, players = 1;
        if (!string.IsNullOrEmpty(room))
        {
            actor = int.Parse(Environment.GetEnvironmentVariable("PHOTON_ACTOR") ?? "1");
            players = int.Parse(Environment.GetEnvironmentVariable("PHOTON_PLAYERS") ?? "2");
            if (!PhotonNetwork.InRoom) PhotonNetwork.JoinRoom(room, actor, players);
        }
        if (GameHandler.Instance == null)
        {
            var kept = new GameObject("GameHandler");
            UnityEngine.Object.DontDestroyOnLoad(kept);
            kept.AddComponent<GameHandler>();
            kept.AddComponent<ScreenLog>();
            MakePrefabs();
        }
        if (scene == "Title" || scene == "Airport") return;

        var map = new GameObject("Map").AddComponent<MapHandler>();
        map.statues = new[] { Make<ScoutStatue>("Statue", new Vector3(0, 10, 40)), Make<ScoutStatue>("Statue", new Vector3(0, 30, 90)) };
        foreach (var statue in map.statues) statue.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        Make<WindChillZone>("Wind Zone", Vector3.zero);
        Make<EruptionSpawner>("Eruption Spawner", new Vector3(0, 0, 60));
        Make<SlipperyJellyfish>("Jellyfish", new Vector3(5, 0, 5));
        var helper = new GameObject("GameUtils");
        helper.AddComponent<PhotonView>().ViewID = 900;
        helper.AddComponent<GameUtils>();

        for (int n = 1; n <= players; n++)
        {
            var go = new GameObject("Player " + n);
            go.transform.position = new Vector3(3 * (n - 1), 0, 0);
            var view = go.AddComponent<PhotonView>();
            view.OwnerActorNr = n;
            view.ViewID = n * 1000 + 1;
            go.AddComponent<CharacterInput>();
            go.AddComponent<CharacterMovement>();
            go.AddComponent<CharacterRagdoll>();
            go.AddComponent<CharacterAfflictions>();
            go.AddComponent<CharacterItems>();
            go.AddComponent<CharacterClimbing>();
            go.AddComponent<CharacterRopeHandling>();
            go.AddComponent<CharacterVineClimbing>();
            go.AddComponent<CharacterBalloons>();
            go.AddComponent<CharacterCustomization>();
            go.AddComponent<CharacterAnimations>();
            var inventory = go.AddComponent<PlayerInventory>();
            inventory.itemSlots[0].SetItem(ItemPrefab("Rope"), null);
            inventory.itemSlots[1].SetItem(ItemPrefab("Flare"), null);
            inventory.backpackSlot.SetItem(ItemPrefab("Backpack"), null);
            inventory.backpackSlot.backpackType = BackpackSlot.BackpackType.Backpack;
            var character = go.AddComponent<Character>();
            character.characterName = go.name;
            character.refs.items.EquipSlot(Optionable<byte>.Some(0));
        }
    }

    private static Item ItemPrefab(string name) => Resources.Load<GameObject>("0_Items/" + name).GetComponent<Item>();

    private static T Make<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    private static GameObject Prefab(string path, bool networked = true)
    {
        var go = UnityEngine.StandIn.Player.AddPrefab(path);
        if (networked) go.AddComponent<PhotonView>();
        return go;
    }

    private static void MakePrefabs()
    {
        for (int i = 0; i < ItemNames.Length; i++)
        {
            var go = Prefab("0_Items/" + ItemNames[i]);
            go.AddComponent<Rigidbody>();
            var item = go.AddComponent<Item>();
            item.itemID = (ushort)i;
            ItemDatabase.Add(item);
        }
        var explosion = Prefab("Explosion", false);
        explosion.AddComponent<Spawned>();
        Resources.Load<GameObject>("0_Items/Rocketpack").AddComponent<Rocketpack>().explosionPrefab = explosion;
        Prefab("BugfixOnYou").AddComponent<Bugfix>();
        Prefab("Tornado").AddComponent<Tornado>();
        Prefab("BeeSwarm").AddComponent<BeeSwarm>();
        Prefab("Character_Scoutmaster").AddComponent<Scoutmaster>();
        foreach (var path in new[] { "Tumbleweed", "BeeSwarm", "Character_Scoutmaster", "VFX_SporeExploExploEdibleSpawn", "VFX_SporeExploExploEdibleSpawn_NoKnockback" })
            (Resources.Load<GameObject>(path) ?? Prefab(path, false)).AddComponent<Spawned>();
    }

    /// <summary>Prints each text (without its rich-text tags) that appears on screen or leaves it.</summary>
    private sealed class ScreenLog : MonoBehaviour
    {
        private HashSet<string> shown = new HashSet<string>();

        private void Update()
        {
            var now = new HashSet<string>(UnityEngine.StandIn.Player.GuiDrawn.Where(d => !string.IsNullOrEmpty(d.text)).Select(d => Regex.Replace(d.text, "<[^>]+>", "")));
            foreach (var text in now.Except(shown)) Debug.Log("[screen] " + text);
            foreach (var text in shown.Except(now)) Debug.Log("[screen off] " + text);
            shown = now;
        }
    }
}
