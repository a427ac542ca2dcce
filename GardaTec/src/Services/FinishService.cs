/*
 * Watches the player's Y position every half second and, once the player reaches the finish, runs
 * a countdown that sends the player back to the start and records a win. Both positions come from
 * the container spawner at construction. InitCheckFinishTask registers two update handlers:
 * OnUpdate starts or stops the timer and sets isFinishLineCross, and TimerUpdate counts only while
 * the timer is active. OnUpdate does nothing until isActivated is true.
 */
using System;
using System.Linq;
using GTA;
using GTA.Native;
using ModHelper.Interfaces;
using GardaTec.Data;
using GTA.UI;
using ModHelper.Service.DataIO.Events;
using GTA.Math;

namespace GardaTec.Services
{
    class FinishService
    {
        private const float CHECK_TIME = 0.5f;
        private const float FINISH_PLAYER_OFFSET = 8f;

        public bool isActivated = false;
        public bool isTimerActivated = false;
        public bool isFinishLineCross = false;

        float currentTime = 0;
        float currentTimerTime = 0f;

        GTA.Math.Vector3 finishPos;
        GTA.Math.Vector3 finishLinePos;

        /// <summary>
        /// At least 1 second, even if the setting is zero or negative.
        /// </summary>
        private float FinishTimer => Math.Max(ServiceProvider.inst.settingsService.Settings.WinTimerInSec, 1);

        public FinishService()
        {
            var containerSpawner = ServiceProvider.inst.containerSpawner;
            var offset = new GTA.Math.Vector3(0, FINISH_PLAYER_OFFSET, 0);
            // Subtracting the offset moves both thresholds 8 units toward lower Y, so they trigger
            // before the player reaches the spawner positions.
            finishPos = containerSpawner.finishPosition - offset;
            finishLinePos = containerSpawner.finishStartPosition - offset;
        }

        public void InitCheckFinishTask()
        {
            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("finish_service_update", OnUpdate);
            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("finish_service_timer", TimerUpdate);
        }

        private void StartTimer()
        {
            isTimerActivated = true;
        }

        private void StopTimer()
        {
            isTimerActivated = false;
            currentTimerTime = 0;
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!isActivated)
            {
                return;
            }

            currentTime += dt;
            if (currentTime > CHECK_TIME)
            {
                currentTime = 0f;

                var playerPos = GTA.Game.Player.Character.Position;

                // Checked every 0.5 s; while the player stays past the finish, the subtitle
                // repeats and the timer keeps running, and stepping back resets the timer to zero.
                if (playerPos.Y >= finishPos.Y)
                {
                    ServiceProvider.inst.logger.LogInfo("Triggered finish congratulation");
                    Screen.ShowSubtitle("Congratulation!", 5000);
                    StartTimer();
                } else
                {
                    StopTimer();
                }

                isFinishLineCross = playerPos.Y >= finishLinePos.Y;

            }
        }

        private void TimerUpdate(object sender, float dt)
        {
            if (!isTimerActivated)
            {
                return;
            }

            currentTimerTime += dt;

            // Example: with WinTimerInSec 10 and 3.6 s elapsed, the subtitle shows 10 - 4 = 6;
            // once elapsed time passes 10, the player is teleported and a win is added.
            if(currentTimerTime > FinishTimer)
            {
                currentTimerTime = 0f;
                Screen.ShowSubtitle("Time end", 3000);
                // OnUpdate restarts the timer on its next check if the player is still past the
                // finish.
                isTimerActivated = false;

                ServiceProvider.inst.teleportationService.CharacterStartPosition();
                ServiceProvider.inst.winCounterService.AddWin();
            } else
            {
                double _left = FinishTimer - Math.Round(currentTimerTime);
                Screen.ShowSubtitle($"Time left {_left}", 2000);
            }
        }
    }
}
