/*
 * Checks which event sender each game model is built with, without building the models:
 * ReadComplexVM loads ComplexVM.cs as text with its line comments removed, ReadGameSenders cuts
 * out GenerateGameModels' body and each gameModels.Add entry (or the Generate* method that entry
 * calls), and DescribeSenders turns every sender constructed there into one flat string. The first
 * test compares those strings with the Expected table. The second checks that each model key
 * parses as a GameNames member other than is_empty, and that a lowercase game name written right
 * after a sender type matches that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HelperIO;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// ComplexVM's game models can't be built here (they touch WPF types Mono lacks), so each
    /// game's sender is read from ComplexVM.GenerateGameModels' source: the model key, the GameNames
    /// member its sender is made with, and the room (port, path) or file the game's mod reads.
    /// </summary>
    public class GameSendersTests
    {
        /// <summary>
        /// Each value is the sender type followed by the tokens of its arguments in source order,
        /// and separate senders of one model are joined by " | ", as hytale shows. A sender nested
        /// inside another's arguments contributes only its type name and tokens to the outer
        /// string, as in forest2.
        /// </summary>
        private static readonly Dictionary<string, string> Expected = new Dictionary<string, string>
        {
            ["ugc"] = "WebSocketUGC_Sender 13715 /garvivik_jumpscare",
            ["jumpscare"] = "WebSocketJumpscareSenderWithAlerts jumpscare 13715 /garvivik_jumpscare",
            ["doom_eternal"] = "WebSocketSender doom_eternal 13715 /garvivik_doom_eternal",
            ["gta_sa_de"] = "WebSocketSender gta_sa_de 13715 /garvivik_gta_sa_de",
            ["zomboid"] = "FileSender",
            ["peak"] = "WebSocketSender peak 13715 /garvivik_peak",
            ["repo"] = "WebSocketSender repo 13715 /garvivik_repo",
            ["pratfall"] = "WebSocketSender pratfall 13715 /garvivik_pratfall",
            ["mc_fabric"] = "VersionedWebSocketSender mc_fabric 13715 /garvivik_mc_fabric",
            ["minecraft"] = "WebSocketSender minecraft 13715 /garvivik",
            ["gta5_challenge"] = "WebSocketSender gta5_challenge 13715 /garvivik_gta5_challenge",
            ["gta5"] = "WebSocketSender gta5 13719 /garvivik_gta5",
            ["gta5_modes"] = "VersionedWebSocketSender gta5_modes 13715 /garvivik_gta5_modes",
            ["sbgolf"] = "WebSocketSender sbgolf 13715 /garvivik_sbgolf",
            ["hytale"] = "VersionedWebSocketSender hytale 13715 /garvivik_hytale | EventSender.ServerMod.WebSocketSender hytale",
            ["ghost_exile"] = "WebSocketSender ghost_exile 13715 /garvivik_ghost_exile",
            ["eldenring"] = "WebSocketSender eldenring 13715 /garvivik_mod_console",
            ["stalker_anom"] = "FileSender gamedata scripts garvivik events.txt",
            ["valheim"] = "WebSocketSender valheim 13715 /garvivik_valheim",
            ["skyrim"] = "FileSender events.txt",
            ["forest2"] = "MultiFileSender MemoryFileSender garvivik_events_file garvivik_events_mutex 10000 FileSender sons_of_the_forest.txt",
            ["forest"] = "FileSender GarviVik_InteractiveModData events.txt",
            ["witcher3"] = "WitcherSender.NetSender",
            ["dst"] = "FileSender data BitsForTricks events.txt",
            ["raft"] = "WebSocketSender raft 13715 /garvivik_raft",
            ["greenhell"] = "WebSocketSender greenhell 13715 /garvivik_greenhell",
            ["dota2"] = "MockedSender",
            ["ror2"] = "WebSocketSender ror2 13715 /garvivik_ror2",
            ["hades2"] = "FileSender hades2 events.txt",
            ["hades"] = "FileSender Content Mods GarviVik Events.txt",
            ["rl2"] = "FileSender GarviVik_InteractiveModData events.txt",
            ["etg"] = "FileSender BitsForTricks_InteractiveModData events.txt",
            ["gta_sa"] = "FileSender events.txt",
        };

        /// <summary>
        /// Walks up from the test output folder to the folder holding InteractiveGame.sln, so the
        /// client's source is found wherever the build output sits below it.
        /// </summary>
        private static string ReadComplexVM()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "InteractiveGame.sln")))
                dir = dir.Parent;
            string text = File.ReadAllText(Path.Combine(dir.FullName, "InteractiveGameClientWPF", "src", "Feature", "ComplexVM.cs"));
            // Removing everything from "//" to the end of the line keeps commented-out Add calls
            // or senders out of the results.
            return Regex.Replace(text, @"//[^\n]*", "");
        }

        /// <summary>Text from the bracket at start to its match.</summary>
        private static string Balanced(string text, int start, char open, char close)
        {
            // The character at start must be the opening bracket. Depth counts open minus close
            // brackets, and the first close that brings it back to zero ends the span, both
            // brackets included. For "f(a(b))" with start 1, depth goes 1, 2, 1, 0 and "(a(b))" is
            // returned.
            int depth = 0;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == open) depth++;
                else if (text[i] == close && --depth == 0) return text.Substring(start, i - start + 1);
            }
            // The end of the text was reached while depth was still above zero.
            throw new InvalidOperationException("unbalanced at " + start);
        }

        /// <summary>Each sender made in the text: its type, then the GameNames members, numbers and strings of its arguments.</summary>
        private static string DescribeSenders(string text)
        {
            // end marks where the last described sender's argument list closed.
            var senders = new List<string>();
            int end = 0;
            foreach (Match m in Regex.Matches(text, @"new\s+([\w.]*Sender\w*)\s*\("))
            {
                // A match inside an argument list already described is a nested sender; it is
                // skipped so it appears only within its outer sender's description.
                if (m.Index < end) continue;
                // m.Index + m.Length - 1 is the position of the "(" the pattern ended on.
                string args = Balanced(text, m.Index + m.Length - 1, '(', ')');
                // Sets end to the position just after the matching ")".
                end = m.Index + m.Length - 1 + args.Length;
                // Four alternatives, taken in source order: the type of a nested new, a GameNames
                // member, the contents of a string literal, and a standalone integer. For new
                // WebSocketSender(GameNames.peak, 13715, "/garvivik_peak") this yields peak, 13715
                // and /garvivik_peak.
                var tokens = Regex.Matches(args, @"new\s+([\w.]+)|GameNames\.(\w+)|""([^""]*)""|\b(\d+)\b")
                    .Cast<Match>()
                    .Select(t => t.Groups.Cast<Group>().Skip(1).First(g => g.Success).Value);
                senders.Add(string.Join(" ", new[] { m.Groups[1].Value }.Concat(tokens)));
            }
            return string.Join(" | ", senders);
        }

        /// <summary>
        /// Maps each model key to its DescribeSenders string.
        /// </summary>
        private static Dictionary<string, string> ReadGameSenders()
        {
            string source = ReadComplexVM();
            // Finds the method's signature, takes the first "{" after it, and cuts out the
            // balanced method body.
            string body = Balanced(source, source.IndexOf('{', source.IndexOf("Dictionary<GameNames, GameSettingsModel> GenerateGameModels()", StringComparison.Ordinal)), '{', '}');
            var result = new Dictionary<string, string>();
            // Only Add calls whose first argument is GameNames.X are read, and X becomes the key.
            foreach (Match add in Regex.Matches(body, @"gameModels\.Add\(\s*GameNames\.(\w+)\s*,"))
            {
                // add.Index plus the length of "gameModels.Add" is the position of the call's "(".
                string entry = Balanced(body, add.Index + "gameModels.Add".Length, '(', ')');
                // When the entry only calls a parameterless Generate* method, the senders are
                // built inside that method, so its body is read instead.
                Match call = Regex.Match(entry, @"^\(\s*GameNames\.\w+\s*,\s*(Generate\w+)\(\)\s*\)$");
                if (call.Success)
                {
                    // Matches the declaration, not the call: the name and "()" must be followed by
                    // "{", or by an expression-bodied "=> new ..." up to its first "{". The call
                    // site is followed by ")" and does not match.
                    Match decl = Regex.Match(source, @"\b" + call.Groups[1].Value + @"\(\)\s*(=>\s*new[^{]*)?\{");
                    entry = Balanced(source, decl.Index + decl.Length - 1, '{', '}');
                }
                // Dictionary.Add throws on a repeated key, so a game added twice fails the test.
                result.Add(add.Groups[1].Value, DescribeSenders(entry));
            }
            return result;
        }

        [Fact]
        public void EachGameIsSentToItsModsRoomOrFile()
        {
            Dictionary<string, string> actual = ReadGameSenders();
            // Sorting both sides by key makes the comparison ignore declaration order, while a
            // missing, extra or different entry still fails.
            Assert.Equal(Expected.OrderBy(p => p.Key), actual.OrderBy(p => p.Key));
        }

        [Fact]
        public void ModelKeysAndSenderGamesAreEnumMembersAndAgree()
        {
            foreach (var pair in ReadGameSenders())
            {
                // The false argument makes the parse case-sensitive, so the key must match a
                // member's spelling exactly.
                Assert.True(Enum.TryParse(pair.Key, false, out GameNames key), pair.Key);
                Assert.NotEqual(GameNames.is_empty, key);
                // The lookbehind takes the word right after "Sender " when it starts with a
                // lowercase letter, for example "peak" in "WebSocketSender peak 13715 ...". Type
                // names, which start uppercase, and numbers are not taken.
                foreach (Match named in Regex.Matches(pair.Value, @"(?<=Sender )([a-z]\w*)"))
                {
                    // Words that are not GameNames members, such as folder names given to
                    // FileSender, are ignored; only game names are compared with the key.
                    if (Enum.TryParse(named.Value, false, out GameNames senderGame))
                        Assert.Equal(key, senderGame);
                }
            }
        }
    }
}
