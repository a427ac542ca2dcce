/*
 * Fixed lookup from trigger action name to a delay in milliseconds. The entries are grouped under
 * comments naming the effect set each belongs to. An empty or unknown id gives 0.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger
{
    public static class EventsDelayUtility
    {
        /// <summary>
        /// Built once and never changed; values range from 2000 to 14000 ms, and keys use the
        /// default case-sensitive string comparison.
        /// </summary>
        private static readonly Dictionary<string /*TriggerActionName*/, int /*DelayInMs*/> delays = new()
        {
            // Corrupted Save File (Silksong)            
            { "js_old_witch", 5000 },
            { "js_watchers", 4500 },
            { "js_family_photo", 4000 },
            { "js_dark_undead", 4000 },
            { "js_bad_dog", 3500 },
            { "js_zombie_girl", 4000 },
            { "js_insect_creature", 4500 },
            { "js_japanese_sisters", 3500 },
            { "js_soul_eater", 4000 },
            { "js_touching_hands", 3500 },
            { "js_arthropods", 5000 },
            { "js_arachnids", 6000 },
            { "js_shadow_man", 8000 },
            { "js_noise_creature", 14000 },
            { "js_momental_glitch", 3000 },
            { "js_swamp_thing", 4000 },
            { "js_stalker", 4000 },
            { "js_teddy_bear", 4500 },
            { "js_nun", 4000 },
            { "js_clown_face", 4000 },
            // CPU Heater (Clair Obscur)
            { "bo_dead_gpu", 6000 },
            { "bo_bsod", 12000 },
            // Pole Nades
            { "snd_csgo_fake_nade", 5000 },
            { "snd_csgo_fake_bimb", 5000 },
            // Fake Vac Banned (Easy anti-cheat)
            { "hud_fake_ban", 11000 },
            { "hud_eft_fake_ban", 11000 },
            { "hud_csgo_fake_ban", 11000 },
            { "hud_rust_fake_ban", 11000 },
            // Fake HP hit
            { "hud_csgo_fake_hp_hit", 2500 },
            { "hud_rust_fake_hp_hit", 4500 },
            // Flash Dance
            { "hud_flashbang", 2000 },
            // Zombie Village
            { "js_anime_curious_girl", 4000 },
            { "js_anime_ghost", 5400 },
            { "js_anime_girl", 5500 },
            { "js_anime_psycho_boy", 8000 },
            { "js_anime_psychopath", 4500 },
        };

        public static int GetEventDelayInMs(string eventID)
        {
            // "hud_flashbang" gives 2000, while "HUD_FLASHBANG" gives 0 because the lookup is
            // case-sensitive.
            if (string.IsNullOrEmpty(eventID) || !delays.ContainsKey(eventID))
                return 0;
            return delays[eventID];
        }
    }
}
