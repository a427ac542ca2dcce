/*
 * Periodically ragdolls pedestrians near the player for a timed period. Execute reads the duration
 * and force settings, sets IsActive and schedules a timer task whose finishAction only turns
 * IsActive off. OnUpdate ticks PedKnock every 6 seconds while active. The player is included only
 * when the second argument is 1. The force fields set by Execute are read by DoKickFromCar and its
 * delayed tasks.
 */
namespace InteractiveGTA5.Events
{
    using GTA;
    using GTA.Native;

    using ModHelper;
    using ModHelper.Interfaces;

    using System.Collections.Generic;
    using System;
    using GTA.Math;

    public class Ragdollogeddon : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get { return "ragdollogeddon"; } }
        public bool IsActive { get; private set; }

        public Ragdollogeddon()
        {
            periodic = new List<PeriodicAction>
            {
                new PeriodicAction(6f, PedKnock)
            };
        }

        /// <summary>
        /// Pushed forward 0.01 s after the first push; a value of 0 skips that push.
        /// </summary>
        private float extraPower = 50f;
        private readonly List<PeriodicAction> periodic;
        private bool isSelf;
        private float powerForward;
        private float powerUp;

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumer = args?.GetEnumerator();

            var argsReader = HelperServices.inst.commandArgsReader;

            // Argument order: duration (default 90), self flag (1 includes the player), forward
            // force (50, capped at 100), upward force (10), extra push (50).
            float timer = argsReader.ReadFloat(argsEnumer, 90f);
            int isSelfArg = argsReader.ReadInt(argsEnumer, 0);
            powerForward = argsReader.ReadFloat(argsEnumer, 50f);
            powerUp = argsReader.ReadFloat(argsEnumer, 10f);
            extraPower = argsReader.ReadFloat(argsEnumer, 50f);

            if(powerForward > 100f)
            {
                powerForward = 100f;
            }

            isSelf = isSelfArg == 1;
            // No Clear step is needed here, because a knock leaves nothing to clean up once the
            // timer ends.
            IsActive = true;

            ActivateRagdollogeddonTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateRagdollogeddonTimer(float time)
        {  
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
                {
                    id = this.Id,
                    durationInSec = time,
                    finishAction = () =>
                    {
                        IsActive = false;
                        Tools.Log("Ragdollogeddon ends");
                    },

                }, false );
        }

        private void DoKickFromCar(Ped ped)
        {
            Vehicle veh = ped.CurrentVehicle;
            if(veh == null)
            {
                return;
            }

            // Acts only when the ped is the driver of a vehicle that is not an aircraft.
            if (ped.IsInVehicle() && !HelperVehicles.IsAirsVehicle(veh) && ped.SeatIndex == VehicleSeat.Driver)
            {
                int vehHandle = veh.Handle;
                Function.Call((Hash)0x9E5B5E4D2CCD2259, vehHandle, 6);

                // The offset is flattened to 1.5 units horizontally ahead of the ped before the
                // ragdoll and the relative push, which is scaled by ScaleCoeffFPS.
                var pos = ped.ForwardVector.Normalized * 1.5f;
                pos.Z = 0;
                ped.Position += pos;
                Function.Call(Hash.SET_PED_TO_RAGDOLL, ped.Handle, 300, 2000, 1, true, false, false);
                ped.ApplyForceRelative(new Vector3(0, powerForward, powerUp) * Tools.ScaleCoeffFPS);

                RunApplyExtraPowerTask(ped, veh);
            }   
        }

        private void RunApplyExtraPowerTask(Ped ped, Vehicle veh)
        {
            // These tasks carry no id and run once: the extra push 0.01 s later, then collision
            // between ped and vehicle is restored at 0.2 s.
            HelperServices.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                durationInSec = 0.01f,
                finishAction = () =>
                {
                    if (extraPower != 0)
                    {
                        ped.ApplyForceRelative(new Vector3(0, extraPower, 0));
                    }
                },
            }, false);
            HelperServices.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                durationInSec = 0.2f,
                finishAction = () =>
                {
                    veh.SetNoCollision(ped, false);
                    ped.SetNoCollision(veh, false);
                },
            }, false);
        }

        private void DoKnock(Ped ped)
        {
            // Next(1, 800) returns 1 to 799, so the maximum ragdoll time falls between 1301 and
            // 2099 ms.
            var time = 1300 + Tools.rnd.Next(1, 800);

            // Enables ragdolling first, so peds that had it turned off still go down.
            ped.CanRagdoll = true;
            Function.Call(Hash.SET_PED_TO_RAGDOLL, ped.Handle, 300, time, 0, false, false, false);
        }

        private void PedKnock()
        {
            var player = Game.Player.Character;
            // Peds within 200 units of the player; nulls, animals and anyone in a vehicle are
            // skipped.
            foreach (var ped in World.GetNearbyPeds(player.Position, 200f))
            {
                if(ped == null || HelperPeds.PedIsAnimal(ped))
                {
                    continue;
                }

                if (ped == player)
                {
                    // The player is knocked only with the self flag set and when not playing as an
                    // animal.
                    if (isSelf && !EventsSharedData.GlobalAnimal)
                    {
                        ProcessEffectsForPlayers(ped);
                    }
                }
                else
                {
                    if(!ped.IsInVehicle())
                    {
                        DoKnock(ped);
                    }
                }
            }
        }

        private void ProcessEffectsForPlayers(Ped ped)
        {
            if (!ped.IsInVehicle())
            {
                DoKnock(ped);
            }
        }

        private void OnUpdate(object sender, float dt)
        {
            if(!IsActive)
            {
                return;
            }

            // Each action is wrapped on its own and errors are rate-limited, so a throwing knock
            // does not break the frame loop.
            foreach (var item in periodic)
            {
                try
                {
                    item.OnTick(dt);
                }
                catch (Exception e)
                {  
                    Tools.LimitedOnUpdateLogError(Id + " OnUpdate error " + e.Message + ", trace: " + e.StackTrace);
                }
            }
        }



        public float DurationInSec { get => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id); }

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
