/*
 * Switches the weather to one picked at random from a '|'-separated list and, when a timer is
 * given, schedules a return to the weather that was current before. The first call saves that
 * weather and sets isActive; calls made before the timer fires keep the saved value, so the
 * restore goes back to the weather from before the whole run.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace brivavel.Command
{
    class ChangeWeather : IConsoleCommand
    {
        public string Id	{ get { return "change_weather"; } }
        private Weather prevWeather;
        private bool isActive = false;

		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
			CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            // A missing first argument gives the single entry "Default"; for example "A|B" gives
            // two entries and one of them is chosen.
            string[] weatherList = reader.ReadString(argEnumerator, "Default").Split('|');
            int timer = reader.ReadInt(argEnumerator, 0);

            if (!isActive)
            {
                prevWeather = Helper.Game.WeatherManager.GetCurrentWeather();
                isActive = true;
            }
            
            string randomWeather = ModHelper.UtilityRandom.GetRandomItemFromList(weatherList);

            SetWeather(randomWeather, timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void SetWeather(string weather, int timer)
        {
            Helper.Game.WeatherManager.SetWeather(weather, true);
            LoggerFactory.Logger.Log("Weather is set to " + weather);
            // A timer of 0 schedules no restore and leaves isActive true, so the weather saved on
            // first use is kept for later calls.
            if (timer != 0)
            {
                Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
                {
                    id = Id,
                    durationInSec = timer,
                    finishAction = () =>
                    {
                        Helper.Game.WeatherManager.SetWeather(prevWeather, true);
                        isActive = false;
                        LoggerFactory.Logger.Log("Bad weather ends");
                    }
                });
            }
        }
    }
}
