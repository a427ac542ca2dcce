/*
 * Sets the game weather to the number given as the first argument, or to a random entry from a
 * fixed list when none is given. The chosen number is remembered so the notification text can name
 * it. The number is cast straight to the Weather enum and also forms the translation key.
 */
using GTA;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class ChangeWeather : IStoryModeConsoleCommand, IPostProcessText
    {
        /// <summary>
        /// Pool for the random choice. It skips 9 and 10, so those are reached only when passed
        /// explicitly.
        /// </summary>
        private readonly int[] weatherTypes = new int[]
        {
            0, //EXTRASUNNY
            1, //CLEAR
            2, //CLOUDS
            3, //SMOG
            4, //FOGGY
            5, //OVERCAST
            6, //RAIN
            7, //THUNDER
            8, //CLEARING
            11, //BLIZZARD
            12, //SNOWLIGHT
        };

        int lastUsedWeatherType;

        public string Id { get { return "change_weather"; } }

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            // -1 is the default when no argument is read and means pick at random. An explicit
            // value is used as given, without a range check.
            var weather = HelperServices.inst.commandArgsReader.ReadInt(argsEnumerator, -1);

            var newWeather = weather == -1 ? weatherTypes[Tools.rnd.Next(weatherTypes.Length)] : weather;
            Tools.Log($"weather: {newWeather}");
            lastUsedWeatherType = newWeather;
            World.Weather = (Weather)newWeather;

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public string PostProcessText(string text, string lang)
        {
            // For example, weather 6 builds the key mod_weather_type_6.
            var typeKey = $"mod_weather_type_{lastUsedWeatherType}";
            var typename = HelperServices.inst.helperNotify.translation.GetTrans(typeKey, lang);
            return text.Replace("%type%", typename);
        }
    }
}
