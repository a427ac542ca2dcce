/*
 * Console command player_fov that changes the camera field of view for a number of seconds and
 * then restores it. ChangeFOV records the camera's starting FOV once per active change and applies
 * the target through SetFov, which turns it into the game's FOV setting. It then registers a timer
 * task under the command Id whose finish action applies the recorded value again and clears
 * isActive.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class PlayerFOV : IConsoleCommand
    {

        public string Id => "player_fov";
        private float basePlayerFov;
        private float currentFov;
        private bool isActive;

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            float fov = reader.ReadFloat(argsIter, 75f);
            int duration = reader.ReadInt(argsIter, 30);


            ChangeFOV(fov, duration);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void SetFov(float fov)
        {
            Helper.LoggerFactory.Logger.Log($"Player Fov set: {GreenHellGame.Instance.m_Settings.m_FOVChange}");

            // This local shadows the currentFov field and holds the camera's default FOV.
            float currentFov = CameraManager.Get().GetDefaultFOV();
            float settingFov = 0f;
            // The target becomes an offset from the default FOV, with a different scale on each
            // side of 75. For example, if the default is 75, a target of 110 gives 35 × 1.4666 /
            // 35 = 1.4666, and a target of 65 gives -10 × -0.5 / -10 = -0.5.
            if (fov > 75)
            {
                settingFov = (fov - currentFov) * 1.4666f / 35f;
            }
            else
            {
                settingFov = (fov - currentFov) * -0.5f / -10f;
            }

            GreenHellGame.Instance.m_Settings.m_FOVChange = settingFov;
            GreenHellGame.Instance.m_Settings.ApplyFOVChange();
        }

        public void ChangeFOV(float fov, int timer)
        {
            // A request for a different value first ends the running timer task under this Id.
            if (currentFov != fov)
            {
                Helper.LoggerFactory.Logger.Log($"current fov: {currentFov} new fov {fov} finish task");
                Helper.ScheduleFactory.Instance.FinishImmediatlyTimerTask(Id);
            }

            // Recording the base only while no change is active keeps a second call from capturing
            // an already changed FOV as the base.
            if (!isActive)
            {
                basePlayerFov = Camera.main.fieldOfView;
                Helper.LoggerFactory.Logger.Log($"Base Player Fov: {basePlayerFov}");
                currentFov = fov;
                isActive = true;
            }

            SetFov(fov);

            Helper.LoggerFactory.Logger.Log($"Player Fov set: {fov}");

            // When the value is unchanged, nothing is finished first and a further timer task is
            // appended under the same Id.
            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // The restore goes through SetFov, so the recorded camera FOV is mapped by the
                    // same scales as a target.
                    SetFov(basePlayerFov);
                    isActive = false;
                    Helper.LoggerFactory.Logger.Log($"Player Fov return to base: {basePlayerFov}");
                }
            }, false);
        }
    }
}
