/*
 * Two timed player buffs built the same way as DrainStamina. Execute registers a per-update
 * handler under the command Id, appends a timer task with the same Id whose finish action clears
 * IsActive, and then sets IsActive. While it is active, one buff renews invincibility on the local
 * player each update and the other refills the controller's stamina to its start value. ForceEnd
 * asks the scheduler to finish the timer early.
 */
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using System.Collections.Generic;
using UnityEngine;

namespace REPO_standalone.Commands
{
    class Invincible : IRepoStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "invincible_player";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            // The duration in seconds is the only argument read.
            float dur = a.ReadFloat();

            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = dur,
                finishAction = () =>
                {
                    IsActive = false;
                    Utils.logger.LogInfo(Id + " ends");
                },
            });
            IsActive = true;

            return true;
        }

        void OnUpdate(object sender, float dtInSec)
        {
            if (!IsActive)
                return;

            // Only the local player is protected. Dead players and a missing or disabled health
            // component are skipped, so InvincibleSet is not called on them.
            var p = GameUtils.LocalPlayer;
            if (p == null || !GameUtils.IsPlayerAlive(p))
                return;

            var hp = p.playerHealth;
            if (hp == null || !hp.enabled)
                return;

            // This is applied again on every update, so the protection is renewed for as long as
            // IsActive stays true.
            hp.InvincibleSet(5f);
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }

    class InfiniteStamina : IRepoStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "infinite_player_stamina";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            float dur = a.ReadFloat();

            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = dur,
                finishAction = () =>
                {
                    IsActive = false;
                    Utils.logger.LogInfo(Id + " ends");
                },
            });
            IsActive = true;

            return true;
        }

        void OnUpdate(object sender, float dtInSec)
        {
            if (!IsActive)
                return;

            PlayerController pc = PlayerController.instance;
            // Stamina is reset to EnergyStart on each update while the buff is active, so spending
            // it has no lasting effect.
            if (pc != null) 
                pc.EnergyCurrent = pc.EnergyStart;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
