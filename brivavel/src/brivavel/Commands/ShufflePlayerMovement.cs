/*
 * Scrambles the player's Move action for a time by swapping the paths of fixed binding pairs
 * through binding overrides. When the timer finishes, it clears every override on that action.
 * Execute schedules the timer with AppendTimerTask before shuffling. ShuffleBinds returns true, so
 * Execute then sets IsActive and returns true.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class ShufflePlayerMovement : IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "shuffle_player_movement";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(30f);

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () => 
                { 
                    IsActive = false;
                    RestoreInput();
                    Utils.logger.LogInfo(Id + " ends");
                },
            });

            if (ShuffleBinds())
            {
                IsActive = true;
                return true;
            }

            return false;
        }

        private bool ShuffleBinds()
        {
            var moveAction = PlayerInput.Controls.Gameplay.Move;

            // Indexes 0 and 5 are left as they are. Only the pairs 1–2, 3–4, 6–7 and 8–9 are
            // exchanged.
            SwapBinds(moveAction, 1, 2);
            SwapBinds(moveAction, 3, 4);

            SwapBinds(moveAction, 6, 7);
            SwapBinds(moveAction, 8, 9);

            return true;
        }

        private void SwapBinds(InputAction action, int bindIndex1, int bindIndex2)
        {

            var bindings = action.bindings;
            // A pair with either index past the end of the binding list is logged and skipped, and
            // the other pairs are still applied.
            if (bindIndex1 >= bindings.Count || bindIndex2 >= bindings.Count)
            {
                Utils.logger.LogWarning($"rebind wrong indexes {bindIndex1}, {bindIndex2} of {bindings.Count}");
                return;
            }

            var val1 = bindings[bindIndex1];
            var val2 = bindings[bindIndex2];
            Utils.logger.LogInfo($"rebind {val1.name} from {val1.path} to {val2.path}");
            Utils.logger.LogInfo($"rebind {val2.name} from {val2.path} to {val1.path}");
            // InputBinding is a struct, so val1 and val2 are copies that only take effect through
            // ApplyBindingOverride. Each override is set from the other binding's original path,
            // not its override. A second shuffle while active therefore produces the same mapping
            // instead of undoing the first.
            val1.overridePath = val2.path;
            val2.overridePath = val1.path;
            action.ApplyBindingOverride(bindIndex1, val1);
            action.ApplyBindingOverride(bindIndex2, val2);
        }

        private void RestoreInput()
        {
            var moveAction = PlayerInput.Controls.Gameplay.Move;
            var bindings = moveAction.bindings;
            for (int i = 0, total = bindings.Count; i < total; i++)
            {
                var bind = bindings[i];
                // Clears overridePath on every binding of Move, not just the swapped ones, so each
                // binding returns to its own path.
                bind.overridePath = null;
                Utils.logger.LogInfo($"reset bind {bind.name} to {bind.path}");
                moveAction.ApplyBindingOverride(i, bind);
            }
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
