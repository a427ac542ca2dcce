/*
 * Console commands that change players' health and stamina. Each command reads its arguments in a
 * fixed order through CommandArgsReaderWrapper, so callers must pass values in that order.
 * Targeted commands start with a bool that GameUtils.GetAlivePlayerEventTargets uses to pick the
 * players, while the group commands work on GameUtils.AlivePlayers. DrainStamina pairs a
 * per-update handler with a timed task under the same Id, and its IsActive flag links the two.
 */
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace REPO_standalone.Commands
{
    class HurtPlayer : IRepoStandaloneCommand, IConsoleCommand
    {
        public string Id => "hurt_player_amount";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            // Argument order is the all-players flag, then the damage, then the noko flag; passing
            // them in another order misreads them.
            bool allPlayers = a.ReadBool();
            int damage = a.ReadInt();
            bool noko = a.ReadBool();

            foreach (var p in GameUtils.GetAlivePlayerEventTargets(allPlayers))
            {
                Utils.logger.LogInfo(Id + " process " + GameUtils.GetPlayerName(p));

                int hp = GameUtils.GetPlayerHealth(p.playerHealth);
                int trueDamage = damage;

                // With noko set, damage that would bring health to zero is cut so the player keeps
                // 1 HP: hp 30 with damage 50 becomes 29. At hp 1 the cut leaves 0 damage, so that
                // player is skipped instead of hurt.
                if (noko && hp <= trueDamage)
                {
                    trueDamage = hp - 1;
                    if (trueDamage == 0)
                    {
                        Utils.logger.LogInfo("skipped damage, too low hp");
                        continue;
                    }
                }

                // The damage is applied through HurtOther with a zero vector position, after the
                // noko cut above.
                p.playerHealth.HurtOther(trueDamage, Vector3.zero, false, -1, false);
            }

            return true;
        }
    }
    class HealPlayer : IRepoStandaloneCommand, IConsoleCommand
    {
        public string Id => "heal_player_amount";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            // Argument order is the all-players flag, then the heal amount.
            bool allPlayers = a.ReadBool();
            int heal = a.ReadInt();

            foreach (var p in GameUtils.GetAlivePlayerEventTargets(allPlayers))
                p.playerHealth.HealOther(heal, true);

            return true;
        }
    }
    class AveragePlayersHealth : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "avg_players_hp";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            var players = GameUtils.AlivePlayers;
            // This early return keeps the average below from dividing by zero.
            if (players.Count == 0)
                return true;
            // Integer division truncates the result: healths 50 and 75 sum to 125 and average to
            // 62.
            int avg = players.Select(p => GameUtils.GetPlayerHealth(p.playerHealth)).Sum() / players.Count;

            foreach (var p in players)
                GameUtils.SetHealthAmount(p, avg, true);

            return true;
        }

        /// <summary>
        /// The target player is ignored, so the network path averages every alive player, the same
        /// as the console path.
        /// </summary>
        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            return Execute(args);
        }
    }

    class DrainStamina : IRepoStandaloneCommand, IConsoleCommand, IForceEnd
    {
        float power = 0f;
        public string Id => "drain_player_stamina";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            var dur = a.ReadFloat();
            // power is the drain rate per second, used by OnUpdate until the timer ends.
            power = a.ReadFloat();

            // The handler and the timer share Id. When the timer's finishAction clears IsActive,
            // the handler stays registered but returns without doing anything.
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

            var p = PlayerController.instance.EnergyCurrent;
            // The drain scales with frame time: power 10 over a 0.5 s frame removes 5. Energy is
            // clamped so it never goes below 0.
            PlayerController.instance.EnergyCurrent = Mathf.Max(0f, p - (power * dtInSec));
        }

        public void ForceEnd()
        {
            // Ending early goes through the scheduler with the shared Id instead of setting
            // IsActive directly.
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }

    class ShufflePlayersHealth : IRepoStandaloneCommand, IConsoleCommand
    {
        public string Id => "shuffle_players_hp";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            var players = GameUtils.AlivePlayers;
            // Healths are collected in player order, shuffled, and then written back by index, so
            // the same values are spread again across the same players.
            var pHP = Utils.ShuffleForceRandom(players.Select(p => GameUtils.GetPlayerHealth(p.playerHealth)));

            for (int i = 0; i < players.Count; i++)
                GameUtils.SetHealthAmount(players[i], pHP[i], true);

            return true;
        }
    }
    class SetRandomHealth : IRepoStandaloneCommand, IConsoleCommand
    {
        public string Id => "player_set_random_hp";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            bool noko = a.ReadBool();

            foreach (var p in GameUtils.GetAlivePlayerEventTargets(allPlayers))
            {
                int maxHP = GameUtils.GetPlayerMaxHealth(p.playerHealth);
                // If Next(n) returns 0..n-1, as System.Random does, the result runs from 1 to
                // maxHP, for example 1..100 for a max of 100, and is never 0.
                int trueHP = 1 + Utils.rnd.Next(maxHP);

                // The noko flag read above is passed straight to SetHealthAmount for each target.
                GameUtils.SetHealthAmount(p, trueHP, noko);
            }


            return true;
        }
    }

    class SetHealth : IRepoStandaloneCommand, IConsoleCommand
    {
        public string Id => "player_set_health_pc";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            CommandArgsReaderWrapper a = new(args);
            bool allPlayers = a.ReadBool();
            // pc is handed unchanged to SetHealthPercentage, together with the noko flag read
            // after it.
            float pc = a.ReadFloat();
            bool noko = a.ReadBool();

            foreach (var p in GameUtils.GetAlivePlayerEventTargets(allPlayers))
            {
                GameUtils.SetHealthPercentage(p, pc, noko);
            }
            return true;
        }
    }
}
