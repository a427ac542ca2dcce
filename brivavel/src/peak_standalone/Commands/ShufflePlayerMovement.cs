/*
 * Temporarily swaps the input bindings of the four movement actions in pairs, forward with
 * backward and left with right, and removes those overrides when a scheduled timer finishes.
 * Execute registers the timer before swapping. The finish action clears every binding override on
 * the same four actions, so restoring works even when a pair was skipped. GetActions fixes the
 * order that ShuffleBinds relies on by index. ForceEnd asks the scheduler to finish the task at
 * once, which runs the same restore path.
 */
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace peak_standalone.Commands
{
    // ReSharper disable once UnusedType.Global
    internal class ShufflePlayerMovement : SyncLocalCommand, IForceEnd
    {
        public string Id => "shuffle_player_movement";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsReader = ArgsReaderFactory.NewReader(args);
            var durationInSec = argsReader.ReadFloat();

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    this.IsActive = false;
                    this.RestoreInput();
                    Utils.logger.LogInfo(this.Id + " ends");
                }
            }, false);

            if (this.ShuffleBinds())
            {
                this.IsActive = true;
                return true;
            }

            return false;
        }

        private bool ShuffleBinds()
        {
            var actions = this.GetActions();

            // Indexes 0 and 1 are forward and backward, and 2 and 3 are left and right, following
            // the order in GetActions.
            this.SwapBinds(actions[0], actions[1]);
            this.SwapBinds(actions[2], actions[3]);

            return true;
        }

        private void SwapBinds(InputAction action1, InputAction action2)
        {
            if (action1 == null || action2 == null)
            {
                Utils.logger.LogError("SwapBinds got null bind list");
                return;
            }

            var list1 = action1.bindings;
            var list2 = action2.bindings;

            if (list1.Count <= 0 || list2.Count <= 0)
            {
                Utils.logger.LogError("SwapBinds got 0 binds");
                return;
            }

            // Pairs bindings by position and stops at the shorter list; with 3 and 2 bindings,
            // only indexes 0 and 1 are swapped.
            for (var i = 0; i < list1.Count && i < list2.Count; i++)
            {
                var bind1 = list1[i];
                var bind2 = list2[i];
                Utils.logger.LogInfo("rebind " + bind1.name + " from " + bind1.path + " to " + bind2.path);
                Utils.logger.LogInfo("rebind " + bind2.name + " from " + bind2.path + " to " + bind1.path);

                // Each override takes the other binding's base path, not its effective one, so a
                // second call while active applies the same swap again instead of undoing it.
                bind1.overridePath = bind2.path;
                bind2.overridePath = bind1.path;

                // InputBinding is a struct copy, so the edited copy must be written back by index
                // through ApplyBindingOverride before the action uses it.
                action1.ApplyBindingOverride(i, bind1);
                action2.ApplyBindingOverride(i, bind2);
            }
        }

        private void RestoreInput()
        {
            var actions = this.GetActions();

            foreach (var action in actions)
            {
                if (action == null)
                {
                    continue;
                }

                var list = action.bindings;
                for (var i = 0; i < list.Count; i++)
                {
                    var bind = list[i];
                    // A null overridePath, once applied, removes the override and returns the
                    // binding to its base path.
                    bind.overridePath = null;
                    Utils.logger.LogInfo("reset bind " + bind.name + " to " + bind.path);
                    action.ApplyBindingOverride(i, bind);
                }
            }
        }

        private List<InputAction> GetActions()
        {
            return new List<InputAction>
            {
                CharacterInput.action_moveForward,
                CharacterInput.action_moveBackward,
                CharacterInput.action_moveLeft,
                CharacterInput.action_moveRight
            };
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(this.Id);
        }
    }
}
