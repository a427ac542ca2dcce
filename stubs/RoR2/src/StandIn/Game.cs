// Stand-in for what the game itself does as it starts and loads its scenes, not the game: it loads a small set of
// content into the catalogs, and on a stage starts a run with two players (the first one local) and two monsters.
// A host calls BuildScene when it loads a scene (examples/DoorstopHost: --game "RoR2.StandIn.Game.BuildScene, RoR2").
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace RoR2.StandIn
{
    public static class Game
    {
        private static readonly string[][] items =
        {
            new[] { "Hoof", "Goat Hoof" }, new[] { "Syringe", "Syringe" }, new[] { "Bear", "Tougher Times" },
            new[] { "BoostHp", "Health Boost" }, new[] { "BoostDamage", "Damage Boost" }
        };
        private static readonly string[][] equipment =
        {
            new[] { "Meteor", "Glowing Meteorite" }, new[] { "Blackhole", "Primordial Cube" }, new[] { "AffixRed", "Ifrit's Distinction" }
        };

        /// <summary>Builds a scene's objects: the content once, and a run on a stage (any scene but intro, title and lobby).</summary>
        public static void BuildScene(string scene)
        {
            if (MasterCatalog.masters == null) LoadContent();
            if (scene == "intro" || scene == "title" || scene == "lobby") return;

            new GameObject("Run").AddComponent<Run>();
            // Both users get the PlayerMaster with a fixed body, Commando for the local one and
            // Huntress for the other, whereas in the game a player's body comes from the survivor
            // they picked.
            AddPlayer("Player1", true, "CommandoBody", Vector3.zero);
            AddPlayer("Player2", false, "HuntressBody", new Vector3(3f, 0f, 0f));
            // The run gets exactly these two monsters at fixed spots and no others, whereas the
            // game's combat directors keep spawning monsters during a stage.
            SpawnMaster("LemurianMaster", null, new Vector3(20f, 0f, 0f));
            SpawnMaster("BeetleMaster", null, new Vector3(-20f, 0f, 0f));
        }

        private static void LoadContent()
        {
            var language = new Language();
            foreach (var item in items)
            {
                var def = new ItemDef { name = item[0], nameToken = Token("ITEM", item[0]), itemIndex = (ItemIndex)ItemCatalog.defs.Count };
                ItemCatalog.defs.Add(def);
                language.strings[def.nameToken] = item[1];
            }
            foreach (var item in equipment)
            {
                var def = new EquipmentDef { name = item[0], nameToken = Token("EQUIPMENT", item[0]), equipmentIndex = (EquipmentIndex)EquipmentCatalog.defs.Count };
                EquipmentCatalog.defs.Add(def);
                language.strings[def.nameToken] = item[1];
            }
            Language.currentLanguage = language;
            RoR2Content.Items.BoostHp = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("BoostHp"));
            RoR2Content.Items.BoostDamage = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("BoostDamage"));

            var fire = new EliteDef
            {
                eliteIndex = 0, eliteEquipmentDef = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("AffixRed")),
                healthBoostCoefficient = 4f, damageBoostCoefficient = 2f
            };
            EliteCatalog.defs.Add(fire);
            // A single tier holds only this fire elite, whereas the game's director picks among
            // several tiers, each with several elite types.
            CombatDirector.eliteTiers = new[] { new CombatDirector.EliteTierDef { eliteTypes = new[] { fire } } };

            foreach (var body in new[] { "CommandoBody", "HuntressBody", "LemurianBody", "BeetleBody" })
            {
                var prefab = Prefab("Prefabs/CharacterBodies/" + body, typeof(TeamComponent), typeof(HealthComponent), typeof(CharacterBody));
                prefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)BodyCatalog.bodies.Count;
                BodyCatalog.bodies.Add(prefab.GetComponent<CharacterBody>());
            }
            MasterCatalog.masters = new List<CharacterMaster>
            {
                Master("PlayerMaster", "CommandoBody", TeamIndex.Player, typeof(PlayerCharacterMasterController)),
                Master("LemurianMaster", "LemurianBody", TeamIndex.Monster, typeof(CharacterAI.BaseAI)),
                Master("BeetleMaster", "BeetleBody", TeamIndex.Monster, typeof(CharacterAI.BaseAI))
            };
        }

        private static string Token(string kind, string name) => $"{kind}_{name.ToUpperInvariant()}_NAME";

        private static GameObject Prefab(string path, params Type[] components)
        {
            var prefab = Player.AddPrefab(path);
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }

        private static CharacterMaster Master(string name, string body, TeamIndex team, Type controller)
        {
            var master = Prefab("Prefabs/CharacterMasters/" + name, typeof(Inventory), typeof(CharacterMaster), controller).GetComponent<CharacterMaster>();
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(body);
            master.teamIndex = team;
            return master;
        }

        private static CharacterMaster SpawnMaster(string name, string body, Vector3 position, string userName = null)
        {
            var master = Object.Instantiate(MasterCatalog.FindMasterPrefab(name), position, Quaternion.identity).GetComponent<CharacterMaster>();
            if (body != null) master.bodyPrefab = BodyCatalog.FindBodyPrefab(body);
            if (userName != null) master.name = userName;
            master.SpawnBody(position, Quaternion.identity);
            return master;
        }

        private static void AddPlayer(string userName, bool isLocal, string body, Vector3 position)
        {
            var master = SpawnMaster("PlayerMaster", body, position, userName);
            var go = new GameObject("NetworkUser " + userName);
            go.SetActive(false);
            var user = go.AddComponent<NetworkUser>();
            user.userName = userName;
            user.isLocalPlayer = isLocal;
            user.master = master;
            master.GetComponent<PlayerCharacterMasterController>().networkUser = user;
            go.SetActive(true);
        }
    }
}
