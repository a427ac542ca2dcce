/*
 * Temporarily overrides the player's X and Y mouse sensitivity and restores it when a timer task
 * keyed by the command id finishes. Execute reads the two new values and a duration and records
 * the baseline once. CreateRunTimer then applies the new values and schedules the restore.
 */
using System.Collections.Generic;
using forest_mod.Helpers;
using global::ModHelper;
using global::ModHelper.Interfaces;
using UnityEngine;

namespace forest_mod.Commands
{
    internal class ChangePlayerMouseSensitivity : IConsoleCommand
    {
        /// <summary>
        /// Baseline X sensitivity to restore. A value of 0 means it has not been captured yet, so
        /// the next Execute reads it from PlayerPrefs.
        /// </summary>
        private float baseUserMouseSensitivityX;

        private float baseUserMouseSensitivityY;

        public string Id => "change_user_mouse_sensitivityXY";

        public float BaseUserMouseSensitivityX => baseUserMouseSensitivityX;

        public float BaseUserMouseSensitivityY => baseUserMouseSensitivityY;

        public bool IsEventWasActivated { get; set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            // Arguments are read in the order X, Y, duration in seconds, with 0.5, 0.5 and 10
            // passed to the reader as fallbacks.
            float newUserSensitivityX = CommandsArgsReader.ReadFloat(argsIterator, 0.5f);
            float newUserSensitivityY = CommandsArgsReader.ReadFloat(argsIterator, 0.5f);
            int time = CommandsArgsReader.ReadInt(argsIterator, 10);
            // The baseline is captured only while the field is 0. Repeated commands therefore
            // restore the sensitivity from before the first command, not an override that is still
            // in effect.
            baseUserMouseSensitivityX = baseUserMouseSensitivityX == 0 ? PlayerPrefs.GetFloat("MouseSensitivity", 0.5f) : baseUserMouseSensitivityX;
            // Y falls back to the stored X preference, and then to 0.5 when neither preference is
            // stored.
            baseUserMouseSensitivityY = baseUserMouseSensitivityY == 0 ? PlayerPrefs.GetFloat("MouseSensitivityY", PlayerPrefs.GetFloat("MouseSensitivity", 0.5f)) : baseUserMouseSensitivityY;
            IsEventWasActivated = true;
            CreateRunTimer(time, newUserSensitivityX, newUserSensitivityY);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            // Checks X and Y sensitivity within 0 to 10 and the duration within 0 to 500. All
            // checks share one enumerator, so each check consumes the next argument.
            return CommandsValidator.IsValidFloat(argsIterator, 0f, 10f) && CommandsValidator.IsValidFloat(argsIterator, 0f, 10f) && CommandsValidator.IsValidFloat(argsIterator, 0f, 500f);
        }

        public void CreateRunTimer(int timer, float newUserSensitivityX, float newUserSensitivityY)
        {
            PlayerPreferences.MouseSensitivityX = newUserSensitivityX;
            PlayerPreferences.MouseSensitivityY = newUserSensitivityY;
            WriteLogsEverywhere.Log($"User's SensitivityX set to {newUserSensitivityX}, SensitivityY set to {newUserSensitivityY}");
            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = delegate
                {
                    PlayerPreferences.MouseSensitivityX = baseUserMouseSensitivityX;
                    PlayerPreferences.MouseSensitivityY = baseUserMouseSensitivityY;
                    WriteLogsEverywhere.Log($"User's SensitivityX set to {baseUserMouseSensitivityX}, SensitivityY set to {baseUserMouseSensitivityY}");
                }
            });
        }
    }
}
