/*
 * Console command player_invert that flips the mouse Y-invert toggle in the control settings for a
 * number of seconds, then sets it back. It reaches the settings object and the toggle through
 * reflection on non-public fields. The settings are stored in a field, which GetMouseToggle then
 * reads. The original invert value is saved only when no effect is active, so repeated calls keep
 * the first saved value, and the finish action restores that value.
 */
using brivavel.Helper;
using brivavel.Patch;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace brivavel.Command
{
    class PlayerInvert : IConsoleCommand
    {
        /// <summary>
        /// Invert setting before the effect. The effect applies the opposite value, and the timer
        /// restores this one.
        /// </summary>
        private bool basePlayerInvert;
        private Settings settings;
        private bool isActive;
        public string Id => "player_invert";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            // Duration in seconds; 10 is passed to the reader as the fallback value.
            int time = CommandArgsReaderFactory.Reader.ReadInt(argEnu, 10);

            // Must be assigned before ChangeMouseInvert, because GetMouseToggle reads this field.
            settings = GetSettings();

            if (!isActive)
            {
                basePlayerInvert = settings.controls.InvertMouseY;
                isActive = true;
            }
            LoggerFactory.Logger.Log(String.Format("basePlayerInvert {0}", basePlayerInvert));
            ChangeMouseInvert(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        Settings GetSettings()
        {
            try {
                // Reads the private instance field 'settings' from the player's current model. Any
                // exception, such as a null field lookup, is logged and null is returned.
                var currentModelField = typeof(CharacterModelModifications).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic);
                var result = currentModelField.GetValue(Game.Player.currentModel) as Settings;
                return result;
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"GetSettings {ex}");
                return null;
            }
        }

        Toggle GetMouseToggle()
        {
            try {
                // Same reflection pattern, used for the private toggle on the controls settings
                // box. If the settings field is null, the exception raised here is logged and the
                // method returns null.
                var field = typeof(ControlsSettingsBox).GetField("mouseInvertYToggle", BindingFlags.Instance | BindingFlags.NonPublic);
                var result = field.GetValue(settings.controls);
                return result as Toggle;
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"GetMouseToggle {ex}");
                return null;
            }
        }

        public void ChangeMouseInvert(int timer)
        {
            var toggle = GetMouseToggle();

            // The toggle is changed only when both lookups succeeded; the timer is scheduled in
            // either case.
            if (settings != null && toggle != null) {
                // Setting isOn on a Unity Toggle also fires its value-changed callbacks. The value
                // applied is the inverse of the saved one, so a saved false gives true.
                toggle.isOn = !basePlayerInvert;
                LoggerFactory.Logger.Log(String.Format("Player's mouse invert {0}", !basePlayerInvert));
            }

            ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    toggle.isOn = basePlayerInvert;
                    isActive = false;
                    LoggerFactory.Logger.Log(String.Format("Player's mouse invert set to {0}", basePlayerInvert));
                }
            }, false);
        }
    }
}
