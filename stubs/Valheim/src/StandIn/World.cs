// Stand-in for the game's own scenes, not the game: what its world scene ("main") holds when a player
// has entered a world: the session's manager objects, the prefabs the mods use and the local player.
// A host calls Build for each scene it loads (examples/BepInExHost: --game Valheim.StandIn.World.Build).
// Options from the command line: --player NAME; --listen PORT (a server others join) or --connect PORT
// (a client of the server on this machine at PORT); with neither, a single-player server.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valheim.StandIn
{
    public static class World
    {
        /// <summary>The game's log: what happens in the world.</summary>
        internal static void Log(string message) => Debug.Log("[game] " + message);

        public static void Build(string scene)
        {
            if (scene != "main") return;
            var args = new List<string>(Environment.GetCommandLineArgs());
            string Option(string name)
            {
                int i = args.IndexOf(name);
                return i >= 0 && i + 1 < args.Count ? args[i + 1] : null;
            }

            var main = new GameObject("_GameMain");
            var net = main.AddComponent<ZNet>();
            if (Option("--listen") != null) ZRoutedRpc.instance.Listen(int.Parse(Option("--listen")));
            if (Option("--connect") != null)
            {
                net.isServer = false;
                ZRoutedRpc.instance.Connect(int.Parse(Option("--connect")));
            }
            var scene_ = main.AddComponent<ZNetScene>();
            var db = main.AddComponent<ObjectDB>();
            main.AddComponent<ZoneSystem>();
            var env = main.AddComponent<EnvMan>();
            foreach (var name in new[] { "Clear", "Rain", "LightRain", "ThunderStorm", "Misty", "Snow", "SnowStorm", "Bonemass", "Ashlands_ashrain", "GDKing" })
                env.m_environments.Add(new EnvSetup { m_name = name });
            main.AddComponent<Game>();
            main.AddComponent<MessageHud>();
            main.AddComponent<Console>();
            main.AddComponent<EnemyHud>();

            // Items
            var wood = Item("Wood", ItemDrop.ItemData.ItemType.Material, 50);
            var stone = Item("Stone", ItemDrop.ItemData.ItemType.Material, 50);
            var sword = Item("SwordIron", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
            sword.m_shared.m_damages.m_slash = 55f;
            sword.m_shared.m_maxDurability = 200f;
            var bow = Item("Bow", ItemDrop.ItemData.ItemType.Bow, 1);
            bow.m_shared.m_skillType = Skills.SkillType.Bows;
            bow.m_shared.m_ammoType = "$ammo_arrows";
            bow.m_shared.m_damages.m_pierce = 22f;
            var arrow = Item("ArrowWood", ItemDrop.ItemData.ItemType.Ammo, 100);
            arrow.m_shared.m_ammoType = "$ammo_arrows";
            arrow.m_shared.m_damages.m_pierce = 22f;
            var armor = Item("ArmorLeatherChest", ItemDrop.ItemData.ItemType.Chest, 1);
            armor.m_shared.m_armor = 2f;
            var unarmed = Item("PlayerUnarmed", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
            unarmed.m_shared.m_skillType = Skills.SkillType.Unarmed;
            unarmed.m_shared.m_damages.m_blunt = 6f;
            foreach (var item in new[] { wood, stone, sword, bow, arrow, armor })
                db.m_items.Add(item.m_dropPrefab);
            foreach (var name in new[] { "Burning", "Poison", "Rested", "Wet" })
                db.m_StatusEffects.Add(new StatusEffectEntry(name));

            // Creatures
            var skeleton = Prefab("Skeleton", typeof(ZNetView), typeof(Humanoid), typeof(CharacterDrop)).GetComponent<Humanoid>();
            skeleton.m_name = "Skeleton";
            skeleton.m_health = 40f;
            skeleton.m_randomWeapon = new[] { sword.m_dropPrefab };
            skeleton.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = stone.m_dropPrefab, m_amountMax = 2 });
            foreach (var name in new[] { "Boar", "Deer" })
            {
                var animal = Prefab(name, typeof(ZNetView), typeof(Character), typeof(AnimalAI), typeof(CharacterDrop)).GetComponent<Character>();
                animal.m_name = name;
                animal.m_health = 10f;
                animal.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = wood.m_dropPrefab });
            }

            // Effects and attacks
            foreach (var name in new[] { "vfx_spawn_small", "vfx_offering", "vfx_ghost_death", "vfx_GoblinShield", "fx_gdking_rootspawn", "paved_road" })
                Prefab(name, typeof(ZNetView));
            var nova = Prefab("aoe_nova", typeof(ZNetView), typeof(Aoe)).GetComponent<Aoe>();
            nova.m_damage.m_fire = 10f;
            var ooze = Prefab("oozebomb_explosion", typeof(ZNetView), typeof(Aoe)).GetComponent<Aoe>();
            ooze.m_damage.m_poison = 10f;
            var meteor = Prefab("projectile_meteor", typeof(ZNetView), typeof(Projectile)).GetComponent<Projectile>();
            meteor.m_damage.m_blunt = 40f;
            meteor.m_damage.m_fire = 40f;
            var throwProjectile = Prefab("bonemass_throw_projectile", typeof(ZNetView), typeof(Projectile)).GetComponent<Projectile>();
            throwProjectile.m_damage.m_poison = 30f;

            // The local player, on the ground at the world's centre, with a sword and armor on.
            var playerPrefab = Prefab("Player", typeof(ZNetView), typeof(Player)).GetComponent<Player>();
            playerPrefab.m_name = "Human";
            playerPrefab.m_health = 100f;
            playerPrefab.m_unarmedWeapon = unarmed.m_dropPrefab.GetComponent<ItemDrop>();
            var player = UnityEngine.Object.Instantiate(playerPrefab.gameObject, new Vector3(0f, ZoneSystem.instance.GetSolidHeight(Vector3.zero), 0f),
                Quaternion.identity).GetComponent<Player>();
            player.playerName = Option("--player") ?? "Player";
            foreach (var item in new[] { sword, armor })
                player.GetInventory().AddItem(item.m_dropPrefab, 1);
            foreach (var item in player.GetInventory().GetAllItems())
                item.m_equipped = true;
            Player.m_localPlayer = player;

            void Register(GameObject prefab) => scene_.m_prefabs.Add(prefab);
            GameObject Prefab(string name, params Type[] components)
            {
                var prefab = UnityEngine.StandIn.Player.AddPrefab("prefabs/" + name);
                foreach (var type in components) prefab.AddComponent(type);
                Register(prefab);
                return prefab;
            }
            ItemDrop.ItemData Item(string name, ItemDrop.ItemData.ItemType type, int stackSize)
            {
                var data = Prefab(name, typeof(ZNetView), typeof(ItemDrop)).GetComponent<ItemDrop>().m_itemData;
                data.m_shared.m_name = name;
                data.m_shared.m_itemType = type;
                data.m_shared.m_maxStackSize = stackSize;
                data.m_dropPrefab = ZNetScene.instance.GetPrefab(name);
                return data;
            }
        }
    }
}
