/*
 * Fixed list of sample streamer names with a helper that picks one at random.
 */
using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
    public static class TestStreamers
    {
        /// <summary>
        /// The capacity of 34 equals the number of names listed. The list is public and can be
        /// changed at runtime.
        /// </summary>
        public static List<string> Names = new List<string>(34) {
        "PixelFox", "NightOwl", "MossyRock", "TinyKraken", "LazyComet",
        "RustyBolt", "PaperTiger", "QuietStorm", "FrostByte", "SleepyDragon",
        "CoffeeGolem", "MintyBear", "BlueLantern", "IronSprout", "MagicToaster",
        "WobblyKnight", "CloudHopper", "JellyWizard", "SneakyPickle", "RocketSnail",
        "VelvetLynx", "PlasmaDuck", "HappyCactus", "StormyMuffin", "DustyRobot",
        "ClumsyNinja", "GlitterBeast", "TurboTurnip", "LuckyMoth", "CrispyYeti", "SilentBadger",
        "MarbleOtter", "ShinyPebble", "EchoRaven" };

        /// <summary>
        /// Without a Random, a new one is seeded on every call. Pass a shared Random when drawing
        /// many names. Next(Count) picks an index from 0 to Count-1.
        /// </summary>
        public static string GetRandomName(Random rnd = null)
        {
            if (rnd == null)
                rnd = new Random(Utility.RandomUtility.GenerateSeed());

            int usernameIndex = rnd.Next(Names.Count);
            return Names[usernameIndex];
        }
    }
}
