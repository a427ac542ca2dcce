/*
 * Changes the camera field of view for a set time, then puts the settings slider back to the value
 * saved earlier. Execute reads the new value (default 50) and the duration in seconds (default
 * 10), and saves the base value only on first activation. ChangeFov applies the new value to the
 * camera and to the graphics settings slider, found by reflection, and schedules a timer task that
 * restores the saved value and clears isActive.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;


namespace brivavel.Command
{
    class PlayerFov : IConsoleCommand
    {
        public string Id	{ get { return "player_fov"; } }

        private float basePlayerFov;
        private bool isActive = false;

		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
			CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            float fov = reader.ReadFloat(argEnumerator, 50);
			int timer = reader.ReadInt(argEnumerator, 10);

            if (!isActive)
            {
                basePlayerFov = Helper.Game.Player.Camera.fieldOfView;
                isActive = true;
            }

            ChangeFov(fov, timer);
            return true;
		}

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private Settings GetSettings()
        {
            try
            {
                // Reads the private instance field named settings of CharacterModelModifications
                // from the player's current model; any failure in this lookup is logged and null
                // is returned.
                return typeof(CharacterModelModifications).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Helper.Game.Player.currentModel) as Settings;
            } catch (Exception e)
            {
                LoggerFactory.Logger.Log($"GetSettings {e}");
                return null;
            }
        }

        public void ChangeFov(float fov, int timer)
        {
            if (Helper.Game.Player != null && Helper.Game.Player.Camera != null)
            {
                Helper.Game.Player.Camera.fieldOfView = fov;
            }
            LoggerFactory.Logger.Log($"Player's FOV set to {fov}");
            
            Settings settings = GetSettings();
            if (settings != null)
            {
                // The slider limits are widened to include the new value, because a Unity Slider
                // clamps its value into its range; for example, fov 120 with max 90 raises max to
                // 120, so the value stays 120.
                if (settings.graphicsBox.FOVSlider.maxValue < fov)
                {
                    settings.graphicsBox.FOVSlider.maxValue = fov;
                }
                if (settings.graphicsBox.FOVSlider.minValue > fov)
                {
                    settings.graphicsBox.FOVSlider.minValue = fov;
                }
                settings.graphicsBox.FOVSlider.value = fov;
                LoggerFactory.Logger.Log($"Player's new FOV {settings.graphicsBox.FOVSlider.value}");
            }

            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    settings.graphicsBox.FOVSlider.value = basePlayerFov;
                    isActive = false;
                    LoggerFactory.Logger.Log($"Player's FOV set to {basePlayerFov}");
                }
            });
        }
    }
}
