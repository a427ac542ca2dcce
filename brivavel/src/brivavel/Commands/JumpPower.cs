/*
 * Scales the game's normal and spring-boots jump speeds by a factor for a limited time. It writes
 * them through HarmonyLib Traverse and restores them from the baseline captured on the first call.
 * A factor different from the previous one is scheduled through NewTimerTask, and a repeat of the
 * same factor through AppendTimerTask. The finish action puts both speeds back and clears
 * IsActive.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using brivavel.Services;
using HarmonyLib;

namespace brivavel.Commands
{
    internal class JumpPower : IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "jump_power";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// isInitiated is never reset, so the baseline speeds are read once per instance. Later
        /// calls always scale from that baseline rather than from an already scaled value.
        /// </summary>
        private bool isInitiated = false;
        private float lastPower = 0f;
        private float oldBoostedJumpSpeed = 0f;
        private float oldJumpSpeed = 0f;

        public bool Execute(IEnumerable<string> args)
        {
            if (!isInitiated)
            {
                isInitiated = true;
                oldJumpSpeed = GameManager.PlayerMovementSettings.JumpUpwardsSpeed;
                oldBoostedJumpSpeed = GameManager.ItemSettings.SpringBootsJumpUpwardsSpeed;
            }

            var reader = ArgsReaderFactory.NewReader(args);
            float durationTimeInSec = reader.ReadFloat(30f);
            // The default factor 0 sets both speeds to 0. With a baseline JumpUpwardsSpeed of 10,
            // a factor of 1.5 gives 15.
            float jumpPower = reader.ReadFloat(0f);

            // lastPower starts at 0, so a first call with the default factor takes the
            // AppendTimerTask branch.
            bool timerHasChange = lastPower != jumpPower;
            lastPower = jumpPower;

            SetJumpSpeed(oldJumpSpeed * jumpPower);
            SetBoostedJumpSpeed(oldBoostedJumpSpeed * jumpPower);
            
            IsActive = true;
            var timerTaskData = new TimerTaskData
            {
                id = Id,
                durationInSec = durationTimeInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    SetJumpSpeed(oldJumpSpeed);
                    SetBoostedJumpSpeed(oldBoostedJumpSpeed);
                    Utils.logger.LogInfo(Id + " ends");
                }
            };

            if (timerHasChange)
            {
                ServiceProvider.inst.scheduleManager.NewTimerTask(timerTaskData);
            }
            else
            {
                ServiceProvider.inst.scheduleManager.AppendTimerTask(timerTaskData);
            }
            return true;
        }

        private void SetJumpSpeed(float speed)
        {
            Traverse.Create(GameManager.PlayerMovementSettings).Property("JumpUpwardsSpeed").SetValue(speed);
        }

        private void SetBoostedJumpSpeed(float speed)
        {
            Traverse.Create(GameManager.ItemSettings).Property("SpringBootsJumpUpwardsSpeed").SetValue(speed);
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
