/*
 * Console command that mirrors movement input for a timed period. Execute reads a duration
 * (default 30 seconds), sets isActive, registers OnUpdate under the "shuffle_keys" key and appends
 * a timer task whose finish action clears isActive. While the flag is set, OnUpdate turns each
 * held on-foot or vehicle direction into the opposite axis value and swaps accelerate with brake.
 */
using System.Collections.Generic;
using GardaTec.Services;
using GardaTec.Tools;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using ModHelper;
using WebSocketSharp;
using ModHelper.Interfaces;
using GTA.NaturalMotion;
using Control = GTA.Control;

namespace GardaTec.Events
{
    internal class ShuffleKeys: ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "shuffle_keys";

        private readonly ServiceProvider serviceProvider = ServiceProvider.inst;
        
        /// <summary>
        /// Shared by Execute, OnUpdate and the timer's finish action; OnUpdate does nothing while
        /// it is false.
        /// </summary>
        private bool isActive = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            
            // The first argument is the duration in seconds, with 30 as the default passed to the
            // reader. A null args list gives a null enumerator.
            var timer =  serviceProvider.commandArgsReader.ReadInt(argsEnumerator, 30);
            
            if (!isActive) isActive = true;
            ActivateShuffleKeysTimer(timer);
            
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }


        private void OnUpdate(object sender, float dt)
        {
            // No input is rewritten while inactive or while the player is dead.
            if (!isActive || Game.Player.IsDead) return;

            // Holding the left-only control writes +1 to the combined axis, and right writes -1,
            // so the ped moves the other way. The up/down axis and the vehicle axes below follow
            // the same pattern.
            if (Game.IsControlPressed(GTA.Control.MoveLeftOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.MoveLeftRight, 1f);
            }
            else if (Game.IsControlPressed(GTA.Control.MoveRightOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.MoveLeftRight, -1f);
            }

            if (Game.IsControlPressed(GTA.Control.MoveUpOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.MoveUpDown, 1f);

            }
            else if (Game.IsControlPressed(GTA.Control.MoveDownOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.MoveUpDown, -1f);
            }


            if (Game.IsControlPressed(GTA.Control.VehicleMoveLeftOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.VehicleMoveLeftRight, 1f);
            }
            else if (Game.IsControlPressed(GTA.Control.VehicleMoveRightOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.VehicleMoveLeftRight, -1f);
            }

            if (Game.IsControlPressed(GTA.Control.VehicleMoveUpOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.VehicleMoveUpDown, 1f);
            }
            else if (Game.IsControlPressed(GTA.Control.VehicleMoveDownOnly))
            {
                Game.SetControlValueNormalized(GTA.Control.VehicleMoveUpDown, -1f);
            }

            // If accelerate is held and brake is enabled, accelerate is disabled for this frame
            // and full brake is injected. Otherwise a held brake is disabled and full acceleration
            // is injected instead.
            if (Game.IsControlPressed(GTA.Control.VehicleAccelerate) && Game.IsControlEnabled(GTA.Control.VehicleBrake))
            {
                Game.DisableControlThisFrame(GTA.Control.VehicleAccelerate);
                Game.SetControlValueNormalized(GTA.Control.VehicleBrake, 1f);
            }
            else if (Game.IsControlPressed(GTA.Control.VehicleBrake))
            {
                Game.DisableControlThisFrame(GTA.Control.VehicleBrake);
                Game.SetControlValueNormalized(GTA.Control.VehicleAccelerate, 1f);
            }
        }

        public void ActivateShuffleKeysTimer(int timer)
        {
            // Each activation registers the handler and appends a timer task tagged with this
            // command's Id. When the task finishes it clears isActive, which makes OnUpdate return
            // early.
            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("shuffle_keys", OnUpdate);

            serviceProvider.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,

                finishAction = () =>
                {
                    isActive = false;
                    serviceProvider.logger.LogInfo("Shuffle keys timer end");
                }
            });
        }
    }
}
