/*
 * Runs a timed event that turns peds near the player into hostile attackers and keeps re-tasking
 * them. Activation creates a relationship group set to hate the player's group and raises
 * EventsSharedData.GlobalAllAttack. It also publishes a delegate that deletes the recruits, then
 * starts the timer. Every 0.02 s, OnUpdate recruits each non-persistent ped within 50 units
 * through SetPedState, which makes the ped persistent and adds it to clearedPeds, and re-tasks
 * existing recruits through LogicPedsNoVeh. While GlobalFlagIsIgnoreAll is set it releases
 * recruits and calms fighters instead. The finish action clears tasks and persistence on surviving
 * on-foot recruits and lowers GlobalAllAttack.
 */
using GTA;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class PedsAttack : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "peds_attack";
        public bool IsActive { get; private set; }

        private const float checkPeriod = 0.02f;
        private float lastCheckTime;

        /// <summary>
        /// A group under this name is added on every activation, and recruits are moved into it.
        /// </summary>
        private readonly string groupName = "GANG_123";
        private readonly float pedFoundRange = 50;
        private RelationshipGroup pedGroup;
        private bool isJacking = false;

        /// <summary>
        /// Peds recruited by SetPedState; replaced with a new list on each activation and emptied
        /// while GlobalFlagIsIgnoreAll is seen.
        /// </summary>
        private List<Ped> clearedPeds;

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();

            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 120f);

            IsActive = true;

            ActivatePedsAttackTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivatePedsAttackTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            lastCheckTime = checkPeriod;

            clearedPeds = new List<Ped>(30);

            pedGroup = World.AddRelationshipGroup(groupName);
            // The true argument sets the hate relation both ways between the player's group and
            // the recruit group.
            Game.Player.Character.RelationshipGroup.SetRelationshipBetweenGroups(
                pedGroup,
                Relationship.Hate,
                true
                );
            // PedsHaveWeapon reads this flag and orders the non-persistent peds it arms to fight
            // the player.
            EventsSharedData.GlobalAllAttack = true;

            // Published for other code to call: deletes every recruit still in clearedPeds, and
            // the ?. skips null entries.
            EventsSharedData.GlobalRemoveIsPersistentPedsFromAllAttack = () =>
            {
                if (clearedPeds != null)
                {
                    foreach (var p in clearedPeds)
                    {
                        p?.Delete();
                    }
                }
            };

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;

                    if (clearedPeds != null)
                    {
                        foreach (var p in clearedPeds)
                        {
                            // Only live recruits on foot are released: dropping persistence lets
                            // the game manage them again, and their tasks are cleared. Dead
                            // recruits and recruits in vehicles keep their state.
                            if (p.Exists() && p.IsAlive && !p.IsInVehicle())
                            {
                                p.IsPersistent = false;
                                p.Task.ClearAll();
                            }
                        }
                    }

                    EventsSharedData.GlobalAllAttack = false;

                    Tools.Log("PedsAttack ends");
                }
            };

            HelperServices.inst.scheduleManager.AppendTimerTask(timerTaskData);
        }

        /// <summary>
        /// Turns a ped into a recruit. It maxes combat ability, equips a knuckle duster with no
        /// ammo, locks task and weapon choice, blocks non-temporary events, marks the ped
        /// persistent, moves it into pedGroup and records it. The first order depends on positions.
        /// A ped on foot is sent to jack the player's last vehicle if the player is in one, or
        /// otherwise to fight hated targets within 200. A ped already in a vehicle drives to where
        /// the player stands now.
        /// </summary>
        private void SetPedState(Ped ped)
        {
            Tools.DebugLog($"set ped state {ped.Handle}");
            Ped player = Game.Player.Character;

            Function.Call(Hash.SET_PED_COMBAT_ABILITY, ped.Handle, 100);
            Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, ped.Handle, 3);
            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, ped.Handle, 5, true);
            ped.Task.ClearAll();
            ped.IsEnemy = true;
            ped.AlwaysKeepTask = true;
            ped.CanSwitchWeapons = false;
            ped.Weapons.Give(WeaponHash.KnuckleDuster, 0, true, false);
            ped.DropsEquippedWeaponOnDeath = false;
            // Persistence doubles as the recruit marker: OnUpdate only recruits non-persistent
            // peds, so this keeps a ped from being recruited twice.
            ped.IsPersistent = true;
            ped.RelationshipGroup = pedGroup;

            clearedPeds.Add(ped);

            Function.Call(Hash.TASK_SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, ped.Handle, true);
            Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, ped.Handle, true);
            Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, ped.Handle, 0, false);
            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, ped.Handle, 46, true);

            if (!ped.IsInVehicle())
            {
                if (player.IsInVehicle())
                {
                    ped.Task.EnterVehicle(player.LastVehicle, VehicleSeat.Driver, -1, 1f, EnterVehicleFlags.AllowJacking);
                }
                else
                {
                    ped.Task.FightAgainstHatedTargets(200f);
                }
            }
            else
            {
                // A one-off drive order to the player's position at this moment, at speed 81.
                // LogicPedsNoVeh skips peds in vehicles, so it does not follow this up.
                ped.Task.DriveTo(ped.LastVehicle, player.Position, 0, 81f, DrivingStyle.AvoidTrafficExtremely);
            }

            Tools.DebugLog("set ped state ends");
        }

        private void LogicPedsInVeh(Ped ped)
        {
           
        }

        /// <summary>
        /// Re-tasks one on-foot recruit per pass. With the player in a vehicle, recruits are sent
        /// to jack it only on a pass that starts with isJacking false. With the player on foot, a
        /// recruit with a usable gun shoots, one within 3 units without a gun fights, and any other
        /// recruit farther than 6 units runs to the player.
        /// </summary>
        private void LogicPedsNoVeh(Ped ped)
        {
            Ped player = Game.Player.Character;

            if (ped.IsInVehicle() || ped.IsDead || ped.Handle == player.Handle)
            {
                return;
            }

            if (player.IsInVehicle())
            {
                Tools.DebugLog($"no veh {ped.Handle} (player in veh)");

                // isJacking is set after each pass, so while the player stays in a vehicle only
                // the first pass issues enter-vehicle tasks, to every recruit in it.
                if (!isJacking)
                {
                    ped.Task.EnterVehicle(player.LastVehicle, VehicleSeat.Driver, -1, 1f, EnterVehicleFlags.AllowJacking);
                    return;
                }
            }
            else
            {
                Tools.DebugLog($"no veh {ped.Handle} (player not in veh)");

                float distance = player.Position.DistanceTo(ped.Position);

                // Being closer than 3 units counts as found on its own; a usable gun sets found
                // below at any distance.
                bool found = distance < 3;

                var pedWeapon = ped.Weapons.Current;
                var bestWeapon = ped.Weapons.BestWeapon;

                // A missing or empty current weapon is swapped for the ped's best weapon, and
                // pedWeapon follows so the check below sees the new one.
                if (pedWeapon == null || pedWeapon.Ammo <= 0)
                {
                    if (pedWeapon != bestWeapon)
                    {
                        ped.Weapons.Select(bestWeapon);
                        pedWeapon = bestWeapon;
                    }
                }

                bool weaponIsValid = false;

                // The display names "NULL" and "WT_INVALID" are excluded, so only a named weapon
                // with ammo counts as usable.
                if (pedWeapon != null && pedWeapon.Ammo > 0 && pedWeapon.DisplayName != "NULL" && pedWeapon.DisplayName != "WT_INVALID")
                {
                    found = true;
                    weaponIsValid = true;
                }

                if (found)
                {
                    if (weaponIsValid)
                    {
                        // Only a ped that is not already firing has its current task cleared
                        // before the shoot order.
                        if (!ped.IsShooting)
                        {
                            ped.Task.ClearAll();
                        }

                        double rnd = Tools.rnd.NextDouble();
                        // Aims at the player's current position for 5000 ms, with the default
                        // pattern 80% of the time and burst fire otherwise. The order is reissued
                        // every pass, so the aim point follows the player.
                        ped.Task.ShootAt(player.Position, 5000, rnd < 0.8 ? FiringPattern.Default : FiringPattern.BurstFire);
                    }
                    else
                    {
                        // Avoids restarting a fight that is already aimed at the player.
                        if (!ped.IsInCombatAgainst(player))
                        {
                            ped.Task.FightAgainstHatedTargets(200f);
                        }
                    }
                }
                else
                {
                    // Between 3 and 6 units, a ped without a usable gun gets no new order; for
                    // example, one 4.5 units away keeps its current task.
                    if (distance > 6)
                    {
                        // Runs to a random point within 1 unit of the player rather than the exact
                        // position.
                        ped.Task.RunTo(player.Position.Around(1), false);
                    }
                }

                Tools.DebugLog("no veh ends");
            }
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            // With checkPeriod 0.02 and dt of about 0.0167 (60 fps), the counter passes the period
            // on every second update, so a pass runs about every other frame.
            if (lastCheckTime < checkPeriod)
            {
                lastCheckTime += dt;
                return;
            }

            lastCheckTime = 0;

            // While the shared ignore-all flag is up, every recruit's tasks are cleared and the
            // list is emptied, but those peds stay persistent, so they are not recruited again.
            // Nearby non-persistent peds fighting the player are also cleared, and no recruiting
            // happens on this pass.
            if (EventsSharedData.GlobalFlagIsIgnoreAll)
            {
                foreach (var p in clearedPeds)
                {
                    p.Task.ClearAll();
                }

                clearedPeds.Clear();

                Ped player = Game.Player.Character;
                var peds = World.GetNearbyPeds(player.Position, pedFoundRange);

                foreach (var ped in peds)
                {
                    if (HelperPeds.PedIsAnimal(ped) || ped.IsPersistent || ped.IsDead || ped.Handle == player.Handle || !ped.IsInCombatAgainst(player))
                    {
                        continue;
                    }
                    ped.Task.ClearAll();
                }

                return;
            }

            Ped pl = Game.Player.Character;
            var nearbyPeds = World.GetNearbyPeds(pl.Position, pedFoundRange);
            foreach (var ped in nearbyPeds)
            {
                if (ped == null || HelperPeds.PedIsAnimal(ped))
                {
                    continue;
                }

                // Recruits go through the re-tasking logic; other peds are recruited only if they
                // are not persistent.
                if (clearedPeds.Contains(ped))
                {
                    LogicPedsNoVeh(ped);
                    LogicPedsInVeh(ped);
                }
                else
                {
                    if (!ped.IsPersistent)
                    {
                        SetPedState(ped);
                    }
                }
            }

            // This is recorded only after every recruit of the pass has been processed.
            isJacking = Game.Player.Character.IsInVehicle();
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
