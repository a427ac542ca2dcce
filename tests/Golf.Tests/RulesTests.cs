/*
 * Calls the mod's network and command code directly in the test process to check rules that full
 * game runs would take long to reach. The static constructor points ModLoader.Preloader's private
 * baseFolderFullPath at a scratch folder before any test runs. Player builds a GameObject that has
 * an inventory and a PlayerInfo for a given guid. Message builds the chat text the network code
 * reads, taking its marks from ChaosModNetwork's private fields through reflection. The tests set
 * static GameManager state themselves, such as the local player and the remote players, before
 * calling the code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using brivavel.Commands.Interfaces;
using brivavel.Services;
using EventsIO.Interfaces;
using ModHelper;
using UnityEngine;
using Xunit;

namespace Golf.Tests
{
    /// <summary>Rules the jobs rest on, run in this process (a client of no session: the stand-in's server is off) against the stand-ins.</summary>
    public class RulesTests
    {
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "rules");

        static RulesTests()
        {
            // The mod's folder is the one ModLoader's preloader found; here a scratch folder.
            Directory.CreateDirectory(Folder);
            // Reflection is needed because the field is private and static. If the field is
            // renamed, GetField returns null, SetValue throws, and the type initializer fails for
            // every test in the class.
            typeof(ModLoader.Preloader).GetField("baseFolderFullPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Folder);
        }

        private static PlayerInfo Player(ulong guid)
        {
            // The object's name is also used as the player name. For example, guid 2 gives "Player
            // 2", which is how the game output lines name the player.
            var go = new GameObject("Player " + guid);
            // The inventory gives the player the slots that give_item fills and that the tests
            // read.
            go.AddComponent<PlayerInventory>();
            var info = go.AddComponent<PlayerInfo>();
            info.PlayerId = new PlayerId { Guid = guid, PlayerName = go.name };
            return info;
        }

        /// <summary>The mod's chat message: its marks read from the code, then side|player|event|lang|user.</summary>
        private static string Message(string side, ulong player, string eventId)
        {
            // A local function that reads a private static string field of ChaosModNetwork by its
            // name.
            string Mark(string name) => (string)typeof(ChaosModNetwork).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // For example, Message("2", 2, "for_me") gives the prefix mark, then
            // 2|2|for_me|en|viewer, then the check mark.
            return $"{Mark("CHAT_PREFIX")}{side}|{player}|{eventId}|en|viewer{Mark("CHECK_BLOCK")}";
        }

        [Fact]
        public void OnAClientPlayersChatStaysAndOnlyEventsForThisPlayerOrEveryoneRun()
        {
            // The local player has guid 2, so messages addressed to player 2 are for this player.
            GameManager.LocalPlayerInfo = Player(2);
            var ran = new List<string>();

            // Ordinary chat returns false, so it stays in the chat.
            Assert.False(ChaosModNetwork.HandleChatMessage("gg", null));
            // Without the first character of the prefix, the text is not read as a mod message and
            // is left in the chat.
            Assert.False(ChaosModNetwork.HandleChatMessage(Message("2", 2, "typed").Substring(1), null));
            // Every mod message returns true, so it is kept out of the chat, even when it will not
            // run on this player.
            Assert.True(ChaosModNetwork.HandleChatMessage(Message("1", 2, "for_the_host"), null));
            Assert.True(ChaosModNetwork.HandleChatMessage(Message("2", 3, "for_player_3"), null));
            Assert.True(ChaosModNetwork.HandleChatMessage(Message("2", 2, "for_me"), null));
            Assert.True(ChaosModNetwork.HandleChatMessage(Message("2", ChaosModNetwork.ANY_PLAYER_ID, "for_all"), null));
            // Processing the queue hands each event that runs here to the callback, which records
            // its id and username.
            ChaosModNetwork.ProcessNetworkEvents(null, null, data => ran.Add(data.EventID + " " + data.Username));

            // Only the side 2 messages for guid 2 or for everyone ran, in the order they arrived.
            // The host-side message and player 3's message did not run.
            Assert.Equal(new[] { "for_me viewer", "for_all viewer" }, ran);
        }

        [Fact]
        public void HostGivesTheOtherPlayersTheirPartOnlyWhenTheClientSaysAllAndCapsUsesAtTheItemsMaximum()
        {
            ServiceProvider.inst.RegisterEventEmitter(new EventEmitter());
            // The landmine's maximum is 3 uses, which is less than the 5 that the mine command
            // asks for.
            GameManager.AllItems.items[ItemType.Landmine] = new ItemData { MaxUses = 3 };
            GameManager.LocalPlayerInfo = Player(1);
            var other = Player(2);
            GameManager.RemotePlayers.Clear();
            GameManager.RemotePlayers.Add(other);
            var path = Path.Combine(Folder, "commands.data");
            // Two commands: mine gives five landmines, and unknown names an item that is not a
            // known item type.
            File.WriteAllText(path, "{\"mine\": \"give_item Landmine 5\", \"unknown\": \"give_item Nothing\"}");
            var manager = new HelperCommandManagerFormatted(brivavel.Utils.logger);
            manager.InitFromFile(path);
            var commands = typeof(brivavel.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(IInternalStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IInternalStandaloneCommand)Activator.CreateInstance(t)).ToDictionary(c => c.Id);
            // Builds the event data the way a network message would carry it, with lang en and
            // username viewer.
            IEventsData Event(string id) => new ChaosModNetwork.DataSource { eventID = id, lang = "en", username = "viewer" }.ToEventData();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                SettingsManager.QueueUpdateSettings(new SettingsData { applyEffectsToAll = false });
                // OnUpdate applies the settings that were queued.
                SettingsManager.OnUpdate();
                ChaosModNetwork.ActivateNetworkEventByHost(manager, commands, Event("mine"));
                // With applyEffectsToAll off, the host gives the other player nothing, so slot 0
                // stays empty.
                Assert.Equal(ItemType.None, other.Inventory.slots[0]);

                SettingsManager.QueueUpdateSettings(new SettingsData { applyEffectsToAll = true });
                SettingsManager.OnUpdate();
                // With applyEffectsToAll on, the other player gets the landmine, capped from 5
                // requested to the maximum of 3 uses.
                ChaosModNetwork.ActivateNetworkEventByHost(manager, commands, Event("mine"));
                ChaosModNetwork.ActivateNetworkEventByHost(manager, commands, Event("unknown"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[game] Player 2 got Landmine (3 uses) in slot 0", output.ToString());
            Assert.NotEqual(ItemType.None, other.Inventory.slots[1]);
            // The host's own slot 0 stays empty, so these host calls act only for the other
            // players.
            Assert.Equal(ItemType.None, GameManager.LocalPlayerInfo.Inventory.slots[0]);
        }
    }
}
