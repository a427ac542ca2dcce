// Stand-in for what R.E.P.O. does when a level loads, not the game: DoorstopHost's --game calls Build for each
// scene, which makes the level's managers, three rooms with level points, the truck's spawn points, a cart with
// two items, valuables, the players and the prefabs Resources finds (items, a valuable, an enemy, the explosion).
// With PHOTON_ROOM=<folder>, PHOTON_ACTOR=<n>, PHOTON_PLAYERS=<count> set, the process joins that Photon room
// as actor n of count players (multiplayer, actor 1 is the host); otherwise it is a single-player run.
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;

public static class StandInGame
{
    public static void Build(string scene)
    {
        string room = Environment.GetEnvironmentVariable("PHOTON_ROOM");
        int actor = 1, players = 1;
        if (!string.IsNullOrEmpty(room))
        {
            actor = int.Parse(Environment.GetEnvironmentVariable("PHOTON_ACTOR") ?? "1");
            players = int.Parse(Environment.GetEnvironmentVariable("PHOTON_PLAYERS") ?? "2");
            if (!PhotonNetwork.InRoom) PhotonNetwork.JoinRoom(room, actor, players);
        }

        var managers = new GameObject("Level Generator");
        managers.AddComponent<GameManager>().gameMode = PhotonNetwork.InRoom ? 1 : 0;
        managers.AddComponent<RunManager>().levelIsMenu = scene.IndexOf("menu", StringComparison.OrdinalIgnoreCase) >= 0;
        managers.AddComponent<LevelGenerator>().Generated = true;
        managers.AddComponent<EnemyDirector>();
        var stats = managers.AddComponent<StatsManager>();
        managers.AddComponent<PunManager>();
        managers.AddComponent<LocalizationManager>();
        managers.AddComponent<InputManager>();
        new GameObject("Truck Screen").AddComponent<TruckScreenText>();
        new GameObject("Mission UI").AddComponent<MissionUI>();

        var rooms = new[] { new Vector3(0, 0, 0), new Vector3(20, 0, 0), new Vector3(0, 0, 20) };
        foreach (var center in rooms)
        {
            var roomVolume = Make<RoomVolume>("Room", center);
            for (int i = 0; i < 2; i++) Make<LevelPoint>("Level Point", center + new Vector3(2 * i - 1, 0, 2)).Room = roomVolume;
        }
        Make<SpawnPoint>("Spawn Point", new Vector3(-2, 0, -2));
        Make<SpawnPoint>("Spawn Point", new Vector3(2, 0, -2));
        var extraction = Make<ExtractionPoint>("Extraction Point", rooms[1]);
        var round = managers.AddComponent<RoundDirector>();
        round.extractionPointCurrent = extraction;
        round.extractionHaulGoal = extraction.haulGoal = 1000;

        var cart = Make<PhysGrabCart>("Cart", new Vector3(0, 0, 3));
        cart.tag = "Cart";
        cart.physGrabInCart = cart.gameObject.AddComponent<PhysGrabInCart>();
        for (int i = 0; i < 2; i++)
            cart.physGrabInCart.inCartObjects.Add(new PhysGrabInCart.CartObject { physGrabObject = Physical<PhysGrabObject>("Cart Item", cart.transform.position) });
        var diamond = Physical<ValuableObject>("Valuable Diamond", new Vector3(1, 0, 1));
        Physical<ValuableObject>("Valuable Vase", rooms[2]);

        var inventory = managers.AddComponent<Inventory>();
        for (int i = 0; i < 3; i++) inventory.spots.Add(Make<InventorySpot>("Inventory Spot", Vector3.zero));
        inventory.spots[0].CurrentItem = Physical<ItemEquippable>("Item Gun Handgun", Vector3.zero);

        for (int n = 1; n <= players; n++)
        {
            var go = new GameObject("Player " + n);
            go.transform.position = new Vector3(n - 1, 0, 0);
            var view = go.AddComponent<PhotonView>();
            view.OwnerActorNr = n;
            view.ViewID = n * 1000 + 1;
            go.AddComponent<PlayerHealth>();
            var avatar = go.AddComponent<PlayerAvatar>();
            avatar.playerName = "Player " + n;
            avatar.steamID = "7656119800000000" + n;
            avatar.playerHealth = go.GetComponent<PlayerHealth>();
            avatar.physGrabber = go.AddComponent<PhysGrabber>();
            avatar.playerAvatarVisuals = Make<PlayerAvatarVisuals>("Visuals", go.transform.position);
            avatar.localCamera = Make<Camera>("Camera", go.transform.position);
            avatar.tumble = Make<PlayerTumble>("Tumble", go.transform.position);
            avatar.tumble.physGrabObject = Physical<PhysGrabObject>("Tumble Body", go.transform.position);
            if (n != actor) continue;
            var controller = new GameObject("Controller").AddComponent<PlayerController>();
            controller.playerAvatarScript = avatar;
            avatar.physGrabber.Grab(diamond.GetComponent<PhysGrabObject>());
        }

        Item(stats, "Item Grenade Explosive");
        Item(stats, "Item Health Pack Small");
        Prefab("Valuables/01 Tiny/Valuable Ring").AddComponent<ValuableObject>();
        Prefab("Effects/Part Prefab Explosion").AddComponent<ParticlePrefabExplosion>();
        var enemy = Prefab("Enemies/Enemy - Duck");
        var body = new GameObject("Duck");
        body.transform.SetParent(enemy.transform, false);
        body.AddComponent<Enemy>();
        body.AddComponent<EnemyStateInvestigate>();
        enemy.AddComponent<PhotonView>();
        enemy.AddComponent<EnemyParent>();
    }

    private static T Make<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    /// <summary>An object players can grab: a rigidbody, the grab object, the given component.</summary>
    private static T Physical<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObject>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private static GameObject Prefab(string path)
    {
        var go = Player.AddPrefab(path);
        go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObject>();
        return go;
    }

    /// <summary>A shop item: known to the stats, a prefab under Items/ with a battery and a toggle.</summary>
    private static void Item(StatsManager stats, string name)
    {
        stats.itemDictionary[name] = new Item { name = name };
        var go = Prefab("Items/" + name);
        go.AddComponent<PhotonView>();
        go.AddComponent<ItemBattery>();
        go.AddComponent<ItemToggle>();
        go.AddComponent<ItemEquippable>();
        go.AddComponent<PhysGrabObjectImpactDetector>();
    }
}
