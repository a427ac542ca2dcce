// Stand-in for what The Forest itself does as it loads its world scene (ForestMain_v08), not the game: the items
// and prefabs once; then the local player (none on a dedicated server), two trees, three cannibals (one far off)
// and a baby, and on a dedicated server its CoopServerCallbacks. A host calls BuildScene for each scene it loads
// (examples/DoorstopHost: --game "TheForest.StandIn.Game.BuildScene, Assembly-CSharp").
using TheForest.Items;
using TheForest.Items.Inventory;
using TheForest.Items.Special;
using TheForest.Player.Clothing;
using TheForest.Utils;
using TheForest.Utils.Scene;
using TheForest.Weather;
using UnityEngine;
using StandInPlayer = UnityEngine.StandIn.Player;

namespace TheForest.StandIn
{
    public static class Game
    {
        public const string WorldScene = "ForestMain_v08";

        /// <summary>The game's log: what happens in the world.</summary>
        internal static void Log(string message) => Debug.Log("[game] " + message);

        public static void BuildScene(string scene)
        {
            if (ItemDatabase.Items.Count == 0) LoadContent();
            if (scene != WorldScene) return;
            MutantControler.activeCannibals.Clear();
            MutantControler.activeBabies.Clear();
            MutantControler.activeInstantSpawnedCannibals.Clear();

            if (BoltNetwork.isServer) new GameObject("CoopServer").AddComponent<CoopServerCallbacks>();
            else AddPlayer();
            AddTree("tree 1", new Vector3(4f, 0f, 4f));
            AddTree("tree 2", new Vector3(-6f, 0f, 8f));
            MutantControler.activeCannibals.Add(new GameObject("cannibal 1", typeof(EnemyHealth)) { transform = { position = new Vector3(0f, 0f, 10f) } });
            MutantControler.activeCannibals.Add(new GameObject("cannibal 2", typeof(EnemyHealth)) { transform = { position = new Vector3(-8f, 0f, -10f) } });
            MutantControler.activeCannibals.Add(new GameObject("cannibal 3", typeof(EnemyHealth)) { transform = { position = new Vector3(70f, 0f, 0f) } });
            MutantControler.activeBabies.Add(new GameObject("baby 1", typeof(EnemyHealth)) { transform = { position = new Vector3(3f, 0f, -4f) } });
        }

        private static void LoadContent()
        {
            string[] names = { "Log", "Meat", "Booze", "Molotov", "Meds", "Arrows", "Hairspray", "Rock" };
            for (int id = 1; id <= names.Length; id++)
            {
                var pickup = StandInPlayer.AddPrefab("Pickups/" + names[id - 1]);
                pickup.AddComponent<PickUp>();
                pickup.AddComponent<BoltEntity>().prefabId = new PrefabId { Value = id };
                BoltNetwork.prefabs[id] = pickup;
                ItemDatabase.Items.Add(new Item { _id = id, _name = names[id - 1], _pickupPrefab = pickup.transform });
            }
            var meds = ItemDatabase.ItemByName("Meds");
            meds._usedSFX = Item.SFXCommands.PlayHeal;
            meds._usedStatEffect = new[] { new StatEffect { _type = Stat.Health, _amount = 30f } };
            string[] clothes = { "Hoodie", "Jacket", "Shirt" };
            for (int id = 1; id <= clothes.Length; id++) ClothingItemDatabase.Items.Add(new ClothingItem { _id = id, _name = clothes[id - 1] });

            StandInPlayer.AddPrefab("instantMutantSpawnerDC").AddComponent<spawnMutants>();
            var worms = StandInPlayer.AddPrefab("worm_SPAWNER");
            worms.AddComponent<wormHiveController>();
            worms.AddComponent<wormHealth>();
        }

        private static void AddPlayer()
        {
            var player = new GameObject("LocalPlayer");
            player.AddComponent<Rigidbody>();
            player.AddComponent<Animator>();
            player.AddComponent<PlayerStats>();
            player.AddComponent<FirstPersonCharacter>();
            player.AddComponent<PlayerHitReactions>();
            player.AddComponent<LogControler>()._logItemId = ItemDatabase.ItemByName("Log")._id;
            player.GetComponent<LogControler>()._logPrefab = BoltNetwork.prefabs[BoltPrefabs.Log.Value];
            player.AddComponent<PlayerInventory>();
            player.AddComponent<PlayerClothing>();
            player.AddComponent<LocalPlayer>();
        }

        private static void AddTree(string name, Vector3 position)
        {
            var tree = new GameObject(name);
            tree.transform.position = position;
            var entity = tree.AddComponent<BoltEntity>();
            entity.networkId = name;
            entity.state = new TreeCutState();
            tree.AddComponent<TreeHealth>();
        }
    }
}
