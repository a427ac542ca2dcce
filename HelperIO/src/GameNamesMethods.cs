/*
 * Turns a GameNames value into the name shown to users, through a static table that is filled once
 * and only read afterwards. Any value without a usable entry yields the marker string
 * "game_name_err" instead of throwing.
 */
using System.Collections.Generic;

namespace HelperIO
{
    public static class GameNamesMethods
    {
        /// <summary>
        /// Holds one entry per GameNames member except is_empty; a new enum member needs a matching
        /// line here, or GetPrettyName returns the error marker for it.
        /// </summary>
        private static readonly Dictionary<GameNames, string> gameNamesDict = new Dictionary<GameNames, string>
        {
            { GameNames.gta5, "GTA V Legacy" },
            { GameNames.gta5_challenge, "GTA V King Of The Hill" },
            { GameNames.gta_sa, "GTA: San Andreas" },
            { GameNames.minecraft, "Minecraft Forge" },
            { GameNames.mc_fabric, "Minecraft Fabric" },
            { GameNames.stalker_anom, "S.T.A.L.K.E.R.: Anomaly" },
            { GameNames.ror2, "Risk of Rain 2" },
            { GameNames.witcher3, "The Witcher 3" },
            { GameNames.etg, "Enter The Gungeon" },
            { GameNames.valheim, "Valheim" },
            { GameNames.skyrim, "TES: Skyrim AE//SE" },
            { GameNames.dota2, "Dota 2" },
            { GameNames.dst, "Don't Starve Together" },
            { GameNames.forest, "The Forest" },
            { GameNames.forest2, "Sons of the Forest" },
            { GameNames.rl2, "Rogue Legacy 2" },
            { GameNames.hades, "Hades" },
            { GameNames.raft, "Raft" },
            { GameNames.jumpscare, "Jumpscares" },
            { GameNames.eldenring, "Elden Ring" },
            { GameNames.ugc, "Chaos Craft" },
            { GameNames.greenhell, "Green Hell" },
            { GameNames.hades2, "Hades II" },
            { GameNames.repo, "R.E.P.O." },
            { GameNames.peak, "PEAK" },
            { GameNames.ghost_exile, "Ghost Exile" },
            { GameNames.hytale, "Hytale" },
            { GameNames.pratfall, "Pratfall" },
            { GameNames.sbgolf, "Super Battle Golf" },
            { GameNames.zomboid, "Project Zomboid" },
            { GameNames.gta5_modes, "GTA5 Modes" },
            { GameNames.gta_sa_de, "GTA: San Andreas - The Definitive Edition" },
            { GameNames.doom_eternal, "Doom Eternal" }
        };

        public static string GetPrettyName(this GameNames gameName)
        {
            // Misses cover is_empty and any integer cast to GameNames outside the defined members,
            // e.g. (GameNames)99.
            if (gameNamesDict.TryGetValue(gameName, out var pretty) == false)
            {
                return "game_name_err";
            }

            // An entry whose text is null, empty or only whitespace is treated like a missing one.
            return string.IsNullOrWhiteSpace(pretty) == false ? pretty : "game_name_err";
        }
    }
}
