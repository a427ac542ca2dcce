/*
 * Makes the player's last vehicle nearly transparent for a set time. Each frame it also repairs
 * the vehicle and passes POWER to two player natives. The timer's finish action undoes this: full
 * opacity on the vehicles and 1 for both natives. OnUpdate keeps lastInvisibleVeh in step with the
 * player's last vehicle.
 */
using GTA;
using GTA.Native;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Windows.Forms;

namespace InteractiveGTA5.Events
{
    public class VehicleInvisible : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        /// <summary>
        /// Value passed to both player natives every frame. The finish action passes 1 instead.
        /// </summary>
        private const int POWER = 999;

        /// <summary>
        /// Vehicle faded most recently by OnUpdate. When the player's last vehicle changes, this
        /// one is set back to 255 before being replaced.
        /// </summary>
        private Vehicle lastInvisibleVeh;

        public string Id { get { return "vehicle_invisible"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120);

            IsActive = true;
            ActivateVehicleInvisibleTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleInvisibleTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // The vehicle present at start and the last one in use are restored to full opacity at
            // the end; vehicles in between are reset by the update loop as the player switches.
            var veh = GTA.Game.Player.Character.LastVehicle;
            if (veh != null)
            {
                // Opacity runs from 0 to 255, so 17 leaves the vehicle barely visible. OnUpdate
                // sets the same value again every frame.
                var op = 17;
                if (veh.Opacity != op)
                    veh.Opacity = op;
            }

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    
                    // veh is the vehicle captured at activation, which may differ from
                    // lastInvisibleVeh.
                    if (veh != null)
                        veh.Opacity = 255;
                    if (lastInvisibleVeh != null && lastInvisibleVeh.Exists())
                        lastInvisibleVeh.Opacity = 255;
                    
                    var player = GTA.Game.Player;
                    // Both natives get 1 for the player, in place of the POWER value set each
                    // frame.
                    Function.Call(unchecked((Hash)(-6553281179779846388L)), player.Handle, 1f);
                    Function.Call((Hash)5503652662492472418L, player.Handle, 1f);

                    Tools.Log("VehicleInvisible ends");
                },
            }, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            var player = GTA.Game.Player;
            var veh = player?.Character?.LastVehicle;
            if (veh != null)
            {
                veh.Opacity = 17;
                // On a vehicle switch, the previous one goes back to full opacity before tracking
                // moves to the new one.
                if (lastInvisibleVeh != veh)
                {
                    if (lastInvisibleVeh != null && lastInvisibleVeh.Exists())
                        lastInvisibleVeh.Opacity = 255;
                    lastInvisibleVeh = veh;
                }

                // Any damage is undone on the frame it is seen.
                if (veh.IsDamaged)
                    veh.Repair();

                Function.Call(unchecked((Hash)(-6553281179779846388L)), player.Handle, (float)POWER);
                Function.Call((Hash)5503652662492472418L, player.Handle, (float)POWER);
            }
        }

        public float DurationInSec
        {
            get
            {
                return HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);
            }
        }
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
