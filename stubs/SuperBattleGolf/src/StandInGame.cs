// Stand-in for what Super Battle Golf does when a scene loads, not the game: DoorstopHost's --game calls Build
// for each scene. A menu scene (its name holds "menu") has no players. A course scene gets the chat, flat
// terrain, the players (the local one seated in a golf cart) and the items' data. The session is Mirror's:
// with MIRROR_SESSION=<folder>, MIRROR_PLAYER=<n> and MIRROR_PLAYERS=<count> set, this process is player n of
// count in the session kept in that folder (player 1 hosts); otherwise it hosts alone, with player 2 on the
// course as the host sees a remote player.
using System;
using Mirror;
using UnityEngine;

public static class StandInGame
{
    public static void Build(string scene)
    {
        string session = Environment.GetEnvironmentVariable("MIRROR_SESSION");
        int local = int.Parse(Environment.GetEnvironmentVariable("MIRROR_PLAYER") ?? "1");
        int players = int.Parse(Environment.GetEnvironmentVariable("MIRROR_PLAYERS") ?? "2");
        if (!NetworkClient.active)
        {
            if (local == 1) NetworkServer.Listen(session);
            else NetworkClient.Connect(session, local);
        }

        GameManager.LocalPlayerInfo = null;
        GameManager.RemotePlayers.Clear();
        if (scene.IndexOf("menu", StringComparison.OrdinalIgnoreCase) >= 0) return;

        var chat = new GameObject("Text Chat");
        chat.AddComponent<NetworkIdentity>().netId = 1;
        chat.AddComponent<TextChatManager>();

        var terrain = new GameObject("Terrain") { layer = LayerSettings.TerrainLayer };
        terrain.transform.position = new Vector3(0, -0.5f, 0);
        terrain.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);

        GameManager.AllItems.items[ItemType.ElectromagneticShield] = new ItemData { MaxUses = 1 };
        GameManager.AllItems.items[ItemType.Landmine] = new ItemData { MaxUses = 3 };
        GameManager.AllItems.items[ItemType.OrbitalLaser] = new ItemData { MaxUses = 1 };

        var cart = new GameObject("Golf Cart") { layer = GameManager.LayerSettings.GolfCartLayer };
        cart.AddComponent<NetworkIdentity>().netId = 2;
        cart.AddComponent<Rigidbody>();
        cart.AddComponent<Entity>();
        cart.AddComponent<GolfCartInfo>().authority = NetworkServer.active;

        for (int n = 1; n <= players; n++)
        {
            var go = new GameObject("Player " + n) { layer = GameManager.LayerSettings.PlayerLayer };
            go.transform.position = new Vector3(4 * (n - 1), 0, 0);
            go.AddComponent<NetworkIdentity>().netId = (uint)(100 + n);
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().center = new Vector3(0, 1, 0);
            var head = new GameObject("Head");
            head.transform.SetParent(go.transform, false);
            head.transform.localPosition = new Vector3(0, 1.6f, 0);
            var info = go.AddComponent<PlayerInfo>();
            info.PlayerId = new PlayerId { Guid = 76561198000000000UL + (ulong)n, PlayerName = go.name };
            info.HeadBone = head.transform;
            go.AddComponent<PlayerMovement>();
            go.AddComponent<PlayerInventory>();
            go.AddComponent<PlayerSpectator>();
            go.AddComponent<PlayerAudio>();
            go.AddComponent<Hittable>();
            foreach (var b in go.GetComponents<NetworkBehaviour>()) b.authority = n == local;
            if (n != local)
            {
                GameManager.RemotePlayers.Add(info);
                continue;
            }
            GameManager.LocalPlayerInfo = info;
            info.ActiveGolfCartSeat = new GolfCartSeat { golfCart = cart.GetComponent<GolfCartInfo>() };
        }
    }
}
