/*
 * Launches a random vehicle from in front of the camera each frame the player fires, for a timed
 * period. Execute sets IsActive, registers OnUpdate and appends a schedule timer under this Id
 * whose finish action clears IsActive. DurationInSec and ForceEnd both go through the schedule
 * manager by that same Id.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Math;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class CarBullets : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get; } = "car_bullets";
        public bool IsActive { get; private set; }

        /// <summary>
        /// Pool of vehicle model hashes; one is chosen at random for each shot.
        /// </summary>
        private readonly VehicleHash[] carPool = new VehicleHash[]
        {
            (VehicleHash)4081974053u, (VehicleHash)1126868326u, (VehicleHash)3945366167u, (VehicleHash)2166734073u,
            (VehicleHash)4246935337u, (VehicleHash)3025077634u, (VehicleHash)3854198872u, (VehicleHash)2859047862u,
            (VehicleHash)2815302597u, (VehicleHash)3631668194u, (VehicleHash)1770332643u, (VehicleHash)3057713523u,
            (VehicleHash)2633113103u, (VehicleHash)534258863u, (VehicleHash)1897744184u, (VehicleHash)2186977100u,
            (VehicleHash)2434067162u, (VehicleHash)2071877360u, (VehicleHash)2370534026u, (VehicleHash)92612664u,
            (VehicleHash)4173521127u, (VehicleHash)1233534620u, (VehicleHash)2230595153u, (VehicleHash)3449006043u,
            (VehicleHash)433954513u, (VehicleHash)1645267888u, (VehicleHash)1933662059u, (VehicleHash)3087195462u,
            (VehicleHash)2249373259u, (VehicleHash)2762269779u, (VehicleHash)3105951696u, (VehicleHash)989381445u,
            (VehicleHash)1741861769u, (VehicleHash)2198148358u, (VehicleHash)1356124575u, (VehicleHash)101905590u,
            (VehicleHash)1871995513u, (VehicleHash)1254014755u, (VehicleHash)2945871676u, (VehicleHash)2044532910u,
            (VehicleHash)4240635011u, (VehicleHash)2139203625u, (VehicleHash)2403970600u, (VehicleHash)2038858402u,
            (VehicleHash)668439077u, (VehicleHash)2600885406u, (VehicleHash)2252616474u, (VehicleHash)1721676810u,
            (VehicleHash)840387324u, (VehicleHash)3579220348u, (VehicleHash)4008920556u, (VehicleHash)3932816511u
        };

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            // One optional argument, the duration in seconds, defaulting to 120.
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120f);
            IsActive = true;
            ActivateCarBulletsTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void ActivateCarBulletsTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            // The timer's finishAction is what turns the event off; OnUpdate stays registered but
            // returns early once IsActive is false.
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("car bullets ends");
                }
            }, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            Ped player = GTA.Game.Player.Character;
            Weapon weapon = player.Weapons.Current;

            if (weapon != null)
            {
                var wHash = weapon.Hash;

                // Fires on every frame in which the player is shooting a weapon other than the
                // four excluded explosive ones, so automatic fire can spawn a vehicle on many
                // consecutive frames.
                if (player.IsShooting &&
                    wHash != WeaponHash.StickyBomb &&
                    wHash != WeaponHash.Grenade &&
                    wHash != WeaponHash.GrenadeLauncher &&
                    wHash != WeaponHash.RPG)
                {
                    VehicleHash carType = carPool[Tools.rnd.Next(carPool.Length)];
                    Model vehModel = new Model(carType);

                    // Waits up to 1000 for the model to load; if it does not load, no vehicle is
                    // created this frame.
                    if (vehModel.Request(1000))
                    {
                        var gameForw = GTA.Native.Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_COORD);
                        var vehDimensions = vehModel.Dimensions;

                        var vehSize = GTA.Math.Vector3.Subtract(vehDimensions.Item2, vehDimensions.Item1);
                        // Spawn distance ahead of the camera is the camera-to-player distance plus
                        // 1.3 plus the vehicle's length. For example, 4 + 1.3 + 4.5 gives 9.8, so
                        // the vehicle appears just past the player.
                        var offsetPos = HelperCoords.GetCoordsFromCam(gameForw.DistanceTo(player.Position) + 1.3f + vehSize.Y);

                        Tools.Log($"{Tools.IsCanSpawnVeh()}");
                        // When spawning is not allowed, 20 vehicles are removed first.
                        if (!Tools.IsCanSpawnVeh())
                        {
                            Tools.ForceRemoveVehiclesByCount(20);
                        }

                        Vehicle veh = World.CreateVehicle(vehModel, offsetPos, 0f);
                        // If the first creation is not a valid entity, 10 more vehicles are
                        // removed and the creation is retried once.
                        if (!Tools.IsValidSpawnedEntity(veh))
                        {
                            Tools.LogUI("111");
                            Tools.ForceRemoveVehiclesByCount(10);
                            veh = World.CreateVehicle(vehModel, offsetPos, 0f);
                        }

                        // If creation still yielded null, the model is released before returning.
                        if (veh == null)
                        {
                            vehModel.MarkAsNoLongerNeeded();
                            return;
                        }

                        Tools.AddVehToLongDespawnTrackList(veh);

                        // The vehicle is aligned to the camera rotation so that the relative force
                        // below pushes it along the view direction.
                        veh.Rotation = GTA.Native.Function.Call<Vector3>(Hash.GET_GAMEPLAY_CAM_ROT, 2);
                        HelperVehicles.SetNumberPlate(veh, "");
                        // A 300 force along the vehicle's forward axis, applied at an offset 0.65
                        // behind its center.
                        veh.ApplyForceRelative(new GTA.Math.Vector3(0f, 300f, 0f), new GTA.Math.Vector3(0f, -0.65f, 0), ForceType.MaxForceRot);

                        vehModel.MarkAsNoLongerNeeded();

                        // For vehicles that HelperVehicles.IsOnlineVeh reports, the doors are
                        // locked 0.2 seconds after spawning.
                        if (HelperVehicles.IsOnlineVeh(carType))
                        {
                            HelperServices.inst.scheduleManager.NewTimerTask(new TimerTaskData()
                            {
                                durationInSec = 0.2f,
                                finishAction = () =>
                                {
                                    HelperVehicles.LockDoors(veh);
                                }
                            }, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the remaining or configured duration from the schedule manager under this Id.
        /// </summary>
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            // Asks the schedule manager to finish the timer at once, which goes through the same
            // finishAction that clears IsActive.
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
