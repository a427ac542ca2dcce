/*
 * Runs a timed riot that disrupts nearby traffic and pedestrians. A console command starts it by
 * registering OnUpdate under Id and adding a timer task; the timer's finish action turns IsActive
 * off and empties the two handle lists. While the riot is active and the player is alive, each
 * frame advances every PeriodicAction. Their callbacks pick random vehicles or peds around the
 * player and then damage engines, burst tyres, push cars forward, ragdoll peds, or arm peds with
 * molotovs or pistols. The two handle lists are shared state: the arming callbacks add to them,
 * PedAction skips anyone in them, and IsNeedIgnore decides whether arming avoids the other list.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;

namespace InteractiveGTA5.Events
{
    public class PedsRiot : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "peds_riot";
        public bool IsActive { get; private set; }

        /// <summary>
        /// Handles of peds that GivePistol has picked. The capacity of 30 only presizes the list;
        /// it can grow past that.
        /// </summary>
        private readonly List<int> pedsWithPistolTask;
        private readonly List<int> pedsWithMolotovTask;

        /// <summary>
        /// OnUpdate ticks these entries in order with the frame delta. Each entry pairs a float
        /// with a callback.
        /// </summary>
        private readonly List<PeriodicAction> periodic;

        public PedsRiot()
        {
            pedsWithPistolTask = new List<int>(30);
            pedsWithMolotovTask = new List<int>(30);
            // FireCar, BreakTires and CloseFireCar each appear twice, so each of them has two
            // independent entries that tick separately.
            periodic = new List<PeriodicAction>()
            {
                new PeriodicAction(1f, PedAction),

                // car events

                new PeriodicAction(5f, FireCar),
                new PeriodicAction(3f, BreakTires),
                new PeriodicAction(5f, CloseFireCar),
                new PeriodicAction(5f, FireCar),
                new PeriodicAction(3f, BreakTires),
                new PeriodicAction(5f, CloseFireCar),
                new PeriodicAction(1f, ForceSpeed),
                new PeriodicAction(5f, PedKnock),

                // killers events

                new PeriodicAction(2f, GiveMolotov),
                new PeriodicAction(3f, GivePistol),

            };
        }
        /// <summary>
        /// args may be null, in which case a null enumerator is passed to ReadFloat with a default
        /// of 120. IsActive is set before the timer is created, so the next OnUpdate already runs
        /// the actions.
        /// </summary>
        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 120f);
            IsActive = true;
            ActivatePedsRiotTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivatePedsRiotTimer(float timer)
        {
            // OnUpdate stays registered after the timer ends; the IsActive flag, cleared in the
            // finish action, is what stops the actions.
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(this.Id, OnUpdate);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Clearing the lists lets a later run pick the same peds again and lets
                    // PedAction reach them again.
                    IsActive = false;
                    pedsWithMolotovTask.Clear();
                    pedsWithPistolTask.Clear();
                    Tools.Log("PedsRiot ends");
                }
            }, false);

        }

        private void FireCar()
        {
            Tools.DebugLog("start FireCar");

            // Picks a vehicle within 120 units of the player; null means none was found, and the
            // step only logs.
            var veh = HelperVehicles.GetRandomVeh(120f);
            if (veh != null)
            {
                Tools.DebugLog($"{veh.Handle}");
                // Next(700, 900) returns 700 to 899, so engine health becomes a value between -700
                // and -899; for example, a roll of 812 gives -812.
                veh.EngineHealth = -(Tools.rnd.Next(700, 900));
                Tools.DebugLight(veh, Color.DarkRed, 2000);
            }

            Tools.DebugLog("end FireCar");
        }

        private void GiveMolotov()
        {
            Tools.DebugLog("start GiveMolotov");

            // When IsNeedIgnore is true, peds that already have a pistol task are excluded, so one
            // ped does not receive both tasks. Otherwise no exclusion list is passed.
            var ped = IsNeedIgnore() ? HelperPeds.GetRandomPedNoVeh(60f, pedsWithPistolTask) : HelperPeds.GetRandomPedNoVeh(60f, null);
            if (ped == null)
            {
                Tools.DebugLog("GiveMolotov can't find valid ped");
                return;
            }
            // The handle is recorded before the proximity check below, so a ped skipped there is
            // still kept out of PedAction.
            if (!pedsWithMolotovTask.Contains(ped.Handle))
            {
                pedsWithMolotovTask.Add(ped.Handle);
            }
            var playerPos = Game.Player.Character.Position;
            // When the shared all-attack flag is on, peds closer than 10 units to the player are
            // left alone.
            var needSkipPed = EventsSharedData.GlobalAllAttack && ped.Position.DistanceTo(playerPos) < 10f;

            if (ped != null && !needSkipPed)
            {
                Tools.DebugLog($"{ped.Handle}");
                // Locking weapon switching keeps the ped on the molotov it is handed next.
                ped.CanSwitchWeapons = false;
                var w = ped.Weapons.Current;
                // targeted event, need guaranteed effect
                if (w.Hash == WeaponHash.Molotov && w.Ammo == 0)
                {
                    // A held molotov with no ammo is refilled in place. In every other case the
                    // ped is given 5 molotovs and they are equipped.
                    w.Ammo = 5;
                }
                else
                {
                    ped.Weapons.Give(WeaponHash.Molotov, 5, true, true);
                }
                // The target is any entity within 80 units of the ped, and the ped throws at that
                // entity's current position rather than at the entity itself.
                var target = HelperEntities.GetRandomObj(World.GetNearbyEntities(ped.Position, 80f));
                if (target != null)
                {
                    ped.Task.ClearAll();
                    // Existing tasks are cleared first so the 20000 ms shoot task takes over.
                    ped.Task.ShootAt(target.Position, 20000, FiringPattern.Default);
                    Tools.DebugLight(ped, Color.Yellow, 2000);
                    Tools.DebugLight(target, Color.Yellow, 2000);
                }
            }
            Tools.DebugLog("end GiveMolotov");
        }

        private void GivePistol()
        {
            Tools.DebugLog("start GivePistol");

            // Mirrors the molotov selection: when IsNeedIgnore is true, peds with a molotov task
            // are excluded.
            var ped = IsNeedIgnore() ? HelperPeds.GetRandomPedNoVeh(60f, pedsWithMolotovTask) : HelperPeds.GetRandomPedNoVeh(60f, null);
            if (ped == null)
            {
                Tools.DebugLog("GiveMolotov can't find valid ped");
                return;
            }
            if (!this.pedsWithPistolTask.Contains(ped.Handle))
            {
                pedsWithPistolTask.Add(ped.Handle);
            }
            // Unlike GiveMolotov, when the all-attack flag is on, this skips arming for any picked
            // ped at any distance. The handle is still recorded above.
            var needSkipPed = EventsSharedData.GlobalAllAttack;

            if (ped != null && !needSkipPed)
            {
                Tools.DebugLog($"{ped.Handle}");
                ped.CanSwitchWeapons = false;
                var w = ped.Weapons.Current;
                // targeted event, need guaranteed effect
                if (w.Hash == WeaponHash.Pistol && w.Ammo <= 10)
                {
                    // A held pistol with 10 rounds or fewer is topped up to 40. Otherwise the ped
                    // is given a pistol with 40 rounds and it is equipped.
                    w.Ammo = 40;
                }
                else
                {
                    ped.Weapons.Give(WeaponHash.Pistol, 40, true, true);
                }
                Entity[] pedList = World.GetNearbyPeds(ped.Position, 80f);
                // Candidates come only from peds within 80 units, so the shoot task follows a ped
                // rather than aiming at a fixed point.
                Ped target = HelperEntities.GetRandomObj(pedList) as Ped;

                if (target != null)
                {
                    ped.Task.ClearAll();
                    ped.Task.ShootAt(target, 20000, FiringPattern.Default);
                    Tools.DebugLight(ped, Color.Yellow, 2000);
                    Tools.DebugLight(target, Color.Yellow, 2000);
                }
            }
            Tools.DebugLog("end GivePistol");

        }

        /// <summary>
        /// Returns true when arming should avoid peds in the other task list. For example, 4 peds
        /// within 60 units gives true at once; with 6 or more peds the result is a coin flip.
        /// </summary>
        private bool IsNeedIgnore()
        {
            // guaranteed effect for singleplayer
            var pedsAround = World.GetNearbyPeds(Game.Player.Character.Position, 60f);
            var needIgnore = pedsAround.Length < 6;
            if (!needIgnore)
            {
                // Next(0, 2) yields 0 or 1, which gives a one-in-two chance.
                needIgnore = Tools.rnd.Next(0, 2) == 0;
            }
            return needIgnore;
        }

        private void PedKnock()
        {
            Tools.DebugLog("start ped knock");

            var ped = HelperPeds.GetRandomPedNoVeh(50f, null);
            if (ped != null)
            {
                // Only peds on foot are ragdolled; any other picked ped is left untouched.
                if (ped.IsOnFoot)
                {
                    Tools.DebugLog($"{ped.Handle}");
                    Function.Call(Hash.SET_PED_TO_RAGDOLL, ped.Handle, 300, 2000, 0, false, false, false);
                    Tools.DebugLight(ped, Color.DarkKhaki, 2000);
                }
            }
            Tools.DebugLog("end ped knock");
        }

        private void CloseFireCar()
        {
            Tools.DebugLog("start CloseFireCar");

            // Applies the same engine damage as FireCar, but only within 40 units of the player,
            // so these fires land closer.
            var veh = HelperVehicles.GetRandomVeh(40f);
            if (veh != null)
            {
                Tools.DebugLog($"{ veh.Handle}");
                veh.EngineHealth = -(Tools.rnd.Next(700, 900));
                Tools.DebugLight(veh, Color.Red, 2000);
            }
            Tools.DebugLog("end CloseFireCar");
        }
        private void ForceSpeed()
        {
            Tools.DebugLog("start ForceSpeed");

            var veh = HelperVehicles.GetRandomVeh(60f);
            // Vehicles without passengers are ignored, so only occupied ones are shoved.
            if (veh != null && veh.PassengerCount > 0)
            {
                Tools.DebugLog($"{veh.Handle}");
                // A force of 45 to 54 along the vehicle's own Y axis pushes it forward in its own
                // frame.
                veh.ApplyForceRelative(new Vector3(0f, Tools.rnd.Next(45, 55), 0f), Vector3.Zero, ForceType.MaxForceRot);
                Tools.DebugLight(veh, Color.Blue, 2000);
            }

            Tools.DebugLog("end ForceSpeed");
        }

        private void BreakTires()
        {
            Tools.DebugLog("start BreakTires");

            var veh = HelperVehicles.GetRandomVeh(160f);
            if (veh != null)
            {
                Tools.DebugLog($"{veh.Handle}");
                veh.CanTiresBurst = true;
                var wheels = veh.Wheels;
                // Bursts up to eight wheels; a vehicle with fewer wheels stops at its own wheel
                // count.
                for (var i = 0; i < wheels.Count && i < 8; i++)
                {
                    wheels[i].Burst();
                }

                Tools.DebugLight(veh, Color.DarkGreen, 2000);
            }

            Tools.DebugLog("end BreakTires");
        }

        private void PedAction()
        {
            var playerPed = Game.Player.Character;
            // Scans every ped within 200 units of the player each time this runs.
            var nodes = World.GetNearbyPeds(playerPed.Position, 200f);
            Tools.DebugLog("start ped action");
            foreach (var ped in nodes)
            {
                if (!HelperPeds.PedIsAnimal(ped))
                {
                    // Skips the player, persistent and dead peds, and anyone already given a
                    // molotov or pistol task, so those peds are not sent the native call below.
                    if (ped.Handle != playerPed.Handle
                        && !ped.IsPersistent
                        && !ped.IsDead
                        && !pedsWithMolotovTask.Contains(ped.Handle)
                        && !pedsWithPistolTask.Contains(ped.Handle))
                    {
                        Tools.DebugLog($"{ped.Handle}");

                        // The native hash and its integer argument are applied unchanged to each
                        // qualifying non-animal ped.
                        Function.Call((Hash)0xDACE1BE37D88AF67, ped, 16777216);
                    }
                }
            }
            Tools.DebugLog("end ped action");
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }
            // Nothing ticks while the player is dead; the actions resume once the player is alive
            // again.
            if (Game.Player.IsDead)
            {
                return;
            }
            foreach (var p in periodic)
            {
                // Each action is wrapped separately, so an exception in one is logged through the
                // limited logger and the remaining actions still tick this frame.
                try
                {
                    p.OnTick(dt);
                }
                catch (Exception e)
                {
                    Tools.LimitedOnUpdateLogError(this.Id + " OnUpdate error " + e.Message + ", trace: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// The duration is read from the schedule manager by Id; this class keeps no timer of its
        /// own.
        /// </summary>
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        /// <summary>
        /// Ends the timer task under Id early. The cleanup lives in the finish action registered in
        /// ActivatePedsRiotTimer.
        /// </summary>
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
