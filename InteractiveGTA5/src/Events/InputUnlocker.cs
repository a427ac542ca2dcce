/*
 * Keeps the Enter control usable after another event has disabled input. Callers set the static
 * TargetVehicle and then fire EVENT_ID; Execute arms a 1.5 second grace delay and registers an
 * update handler. After the delay, each frame the handler ends the event once the player sits in
 * TargetVehicle, and otherwise re-enables Enter for that frame if it is disabled.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Пытается разблокировать ввод если он отключен. Эвент завершается, когда ped находится в транспорте TargetVehicle.
    /// </summary>
    public class InputUnlocker : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd
    {
        public const string EVENT_ID = "input_unlocker";
        public string Id => EVENT_ID;
        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Транспорт, при нахождении ped в котором эвент завершается.
        /// </summary>
        public static GTA.Vehicle TargetVehicle { get; set; }

        private float delayBeforeDisableEvent = 0f;

        public bool Execute(IEnumerable<string> args)
        {
            // Each Execute restarts the delay; at about 60 frames per second, 1.5 seconds is
            // roughly 90 updates before any check runs.
            delayBeforeDisableEvent = 1.5f;

            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(EVENT_ID, OnUpdate);

            IsActive = true;
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public void ForceEnd()
        {
            // Only the flag is cleared; the update handler then returns early until the next
            // Execute.
            IsActive = false;
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            if (delayBeforeDisableEvent >= 0f)
            {
                delayBeforeDisableEvent -= dt;
                return;
            }

            var player = GTA.Game.Player.Character;

            if (player.IsInVehicle() && player.CurrentVehicle == TargetVehicle)
            {
                IsActive = false;
                return;
            }

            if (!GTA.Game.IsControlEnabled(GTA.Control.Enter))
                GTA.Game.EnableControlThisFrame(GTA.Control.Enter);
        }
    }
}
