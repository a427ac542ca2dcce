/*
 * Runs a timed event that, once a second, arms each not-yet-armed human ped within 150 units of
 * the player with a random weapon and ammo. ignoredPeds holds the handles already armed and starts
 * with the player's handle, so the player is never touched. Execute reads a duration, passing 90
 * as the default, and starts a timer whose finish action clears IsActive and nulls the list. When
 * PedsAttack has raised EventsSharedData.GlobalAllAttack, newly armed non-persistent peds are also
 * ordered to fight the player.
 */
using GTA;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGTA5.Events
{
    public class PedsHaveWeapon : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "peds_have_weapon";
        public bool IsActive { get; private set; }

        private const float checkPeriod = 1;
        private float lastCheckTime;

        /// <summary>
        /// Handles armed in this activation, plus the player's; a fresh list each activation, so
        /// peds can be armed again next time.
        /// </summary>
        private List<int> ignoredPeds;

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();

            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 90f);

            IsActive = true;

            ActivatePedsHaveWeaponTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivatePedsHaveWeaponTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            ignoredPeds = new List<int>(30) { Game.Player.Character.Handle };

            // Starting at the period makes the first active update arm peds immediately.
            lastCheckTime = checkPeriod;

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    ignoredPeds = null;
                    Tools.Log("PedsHaveWeapon ends");
                }
            };

            HelperServices.inst.scheduleManager.AppendTimerTask(timerTaskData);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            if (lastCheckTime < checkPeriod)
            {
                lastCheckTime += dt;
                return;
            }

            Ped player = Game.Player.Character;

            lastCheckTime = 0;

            foreach (var p in World.GetNearbyPeds(player.Position, 150f))
            {
                if (p == null || HelperPeds.PedIsAnimal(p) || ignoredPeds.Contains(p.Handle))
                {
                    continue;
                }
                Tools.DebugLog($"weapon ped {p.Handle}");

                // Picks the value of a random entry in HelperWeapons.Weapons; the upper bound of
                // Next is exclusive, so the index stays in range.
                int index = Tools.rnd.Next(HelperWeapons.Weapons.Count);
                var weapon = HelperWeapons.Weapons.ElementAt(index).Value;

                // A rejected pick skips the ped without recording it, so the ped gets a new random
                // pick on the next pass.
                if (!p.Weapons.IsWeaponValid(weapon))
                {
                    Tools.Log($"not valid weapon {weapon}");
                    continue;
                }

                // Recorded before arming, so each ped is armed at most once per activation.
                ignoredPeds.Add(p.Handle);

                Tools.DebugLog($"weapon {weapon}");

                List<WeaponHash> meleeWeaphons = new List<WeaponHash>()
                {
                    WeaponHash.HeavySniperMk2,
                    WeaponHash.Snowball,
                    WeaponHash.Ball,
                    WeaponHash.Parachute,
                    WeaponHash.PetrolCan,
                    WeaponHash.StickyBomb,
                    WeaponHash.Crowbar,
                    WeaponHash.Unarmed,
                    WeaponHash.NightVision
                };

                // Any pick on this list is replaced with a pistol.
                if (meleeWeaphons.Contains(weapon))
                {
                    weapon = WeaponHash.Pistol;
                }

                // Gives 80 to 249 rounds, since the upper bound is exclusive, and the count is
                // then capped at the equipped weapon's MaxAmmo; for example, a draw of 200 against
                // a max of 150 gives 150.
                int ammo = Tools.rnd.Next(80, 250);

                // Non-persistent peds lose their own weapons first; persistent ones, including
                // PedsAttack recruits, keep them and get this one added.
                if (!p.IsPersistent)
                {
                    p.Weapons.RemoveAll();
                }

                p.CanSwitchWeapons = false;
                // Given with 1 round and equipped, so Weapons.Current on the next line is this
                // weapon when its MaxAmmo is read.
                p.Weapons.Give(weapon, 1, true, true);

                int maxAmmo = p.Weapons.Current.MaxAmmo;

                if (ammo > maxAmmo)
                {
                    ammo = maxAmmo;
                }        

                // Overwrites the single starting round with the capped count.
                Function.Call(Hash.SET_PED_AMMO, p.Handle, (int)weapon, ammo);

                // Persistent peds are skipped here, which leaves PedsAttack recruits under that
                // event's own tasking.
                if (EventsSharedData.GlobalAllAttack && !p.IsPersistent)
                {
                    p.Task.ClearAllImmediately();
                    p.Task.FightAgainst(player);
                }
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
