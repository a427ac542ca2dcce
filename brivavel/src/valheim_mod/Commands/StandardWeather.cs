/*
 * Console command that forces one of a fixed list of environment names for a time. Execute packs
 * the weather name and duration in milliseconds into a routed RPC. ChangeWeather applies them by
 * setting EnvMan's debug environment and appending a timer under "weather". That timer clears the
 * environment only if neither shared rain event is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class StandardWeather : IConsoleCommand {
        /// <summary>
        /// The only names that validation accepts. Contains compares them exactly and
        /// case-sensitively.
        /// </summary>
        readonly string[] weatherList = {
            "Clear",
            "Twilight_Clear",
            "Misty",
            "Darklands_dark",
            "GDKing",
            "Rain",
            "LightRain",
            "ThunderStorm",
            "Eikthyr",
            "GoblinKing",
            "nofogts",
            "SwampRain",
            "Bonemass",
            "Snow",
            "Twilight_Snow",
            "Twilight_SnowStorm",
            "SnowStorm",
            "Moder",
            "Ashlands_ashrain",
            "Crypt",
            "SunkenCrypt",
        };

        const string constID = "weather";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            // One enumerator is shared, so the duration is read from the argument after the
            // weather name.
            var enumArgs = args?.GetEnumerator();
            var weather = CommandsArgsReader.ReadString(enumArgs, "");
            var timer = CommandsArgsReader.ReadInt(enumArgs, 20000);
            ZPackage package = new ZPackage();
            package.Write(weather);
            package.Write(timer);
            ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_StandardWeather", package);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            // Both checks use the same enumerator. The integer check only runs, and only reads the
            // next argument, when the name check passes.
            return CommandsValidator.IsValidString(enumerator, (name) => weatherList.Contains(name), false) && CommandsValidator.IsValidInt(enumerator, 0, 500000, false);
        }

        /// <summary>
        /// In the Mountain biome, Rain becomes Snow and ThunderStorm becomes SnowStorm, compared
        /// case-insensitively. The log line is written for any weather in that biome, even one left
        /// unchanged.
        /// </summary>
        public static void ChangeWeather(string weather, int timer) {
            // fix for biome
            if (GameProxy.CurrentPlayer.GetCurrentBiome() == Heightmap.Biome.Mountain) {
                if (string.Equals(weather, "Rain", StringComparison.InvariantCultureIgnoreCase)) {
                    weather = "Snow";
                } else if (string.Equals(weather, "ThunderStorm", StringComparison.InvariantCultureIgnoreCase)) {
                    weather = "SnowStorm";
                }
                LoggerFactory.Logger.Log($"fixed weather {weather}");
            }
            EnvMan.instance.m_debugEnv = weather;
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData {
                id = constID,
                durationInSec = timer / 1000f,
                finishAction = () => {
                    // Keeps a shorter standard weather from clearing the environment while the
                    // meteor or acid rain is still forcing its own.
                    if (InteractiveMod.sharedMeteorRain.isActive == false && InteractiveMod.sharedAcidRain.isActive == false) {
                        EnvMan.instance.m_debugEnv = string.Empty;
                    }
                }
            }, true);
        }
    }
}
