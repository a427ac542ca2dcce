/*
 * Console command player_jump that multiplies the player's jump speed for a number of seconds and
 * sets fall damage to 999 for the same time. The base values are read from the patch classes once
 * per active change. A timer task under the command Id writes both back when it finishes and
 * clears isActive.
 */
using System.Collections;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class PlayerJump : IConsoleCommand
    {
        public string Id => "player_jump";
        private float basePlayerJump;
        private float basePlayerFallDamage;
        private float currentJump;
        private bool isActive;


        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;
            float jump = reader.ReadFloat(argsIter, 1f);
            int duration = reader.ReadInt(argsIter, 30);


            ChangeJump(jump, duration);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
        public void ChangeJump(float jump, int timer)
        {
            // A different multiplier first ends the running timer task under this Id.
            if (currentJump != jump)
            {
                Helper.LoggerFactory.Logger.Log($"current jump: {currentJump} new jump {jump} finish task");
                Helper.ScheduleFactory.Instance.FinishImmediatlyTimerTask(Id);
            }

            // Base values are captured only while inactive, so the multiplier scales the recorded
            // speed instead of compounding. A base of 5 with jump 2 gives 10, and a later jump 3
            // gives 15, not 30.
            if (!isActive)
            {
                basePlayerJump = Patch.JumpPatcher.JumpSpeed;
                basePlayerFallDamage = Patch.PlayerPatcher.FallDamage;
                Helper.LoggerFactory.Logger.Log($"Base Player Jump: {basePlayerJump} Fall Damage: {basePlayerFallDamage}");
                currentJump = jump;
                isActive = true;
            }


            Patch.JumpPatcher.JumpSpeed = basePlayerJump * jump;
            Patch.PlayerPatcher.FallDamage = 999f;
            Helper.LoggerFactory.Logger.Log($"Player Jump set: {Patch.JumpPatcher.JumpSpeed} Fall damage {Patch.PlayerPatcher.FallDamage}");

            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    Patch.JumpPatcher.JumpSpeed = basePlayerJump;
                    Patch.PlayerPatcher.FallDamage = basePlayerFallDamage;
                    isActive = false;
                    Helper.LoggerFactory.Logger.Log("Godemode is set to false");
                }
            }, false);
        }

    }
}
