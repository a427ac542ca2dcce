/*
 * Drops random cars from above the player at a rate set in the settings, and keeps the tracked
 * cars moving. The constructor hooks OnUpdate into the shared update emitter, and Start and Stop
 * switch spawning on and off. Spawns are queued through the entity service, whose callbacks add
 * cars to vehicleList and remove them, and each update then adjusts the Y velocity of every
 * tracked car.
 */
using GardaTec.Tools;
using GTA;
using GTA.Math;
using GTA.Native;
using System;
using System.Collections.Generic;

namespace GardaTec.Services
{
    internal class CarRainSpawner
    {
        private bool isActivated;
        private float currentTime;
        private readonly List<Vehicle> vehicleList = new List<Vehicle>();

        public CarRainSpawner()
        {
            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("rain_spawner", OnUpdate);
        }

        public void Start()
        {
            isActivated = true;
        }

        public void Stop()
        {
            isActivated = false;
            // This only forgets the tracked cars; later delete callbacks for them find nothing to
            // remove.
            vehicleList.Clear();
        }

        private void SpawnCar()
        {
            int car = MathHelper.rnd.Next(HelperVehicles.Cars.Count);
            float offsetZ = MathHelper.RandomRange(15, 25);
            float offset = MathHelper.RandomRange(80, 100);
            float forwardOnCollide = 30;
            ServiceProvider.inst.entityService.AddSpawnToQueue("car_rain", new EntityService.SpawnInfo()
            {
                hash = HelperVehicles.Cars[car],
                offset = offset,
                offsetZ = offsetZ,
                forwardForceOnCollide = forwardOnCollide,
                onSpawnCreated = OnCarSpawned,
                onBeforeSpawnDeleted = OnDeleted
            });
        }

        private void OnCarSpawned(Vehicle car)
        {
            vehicleList.Add(car);
        }

        private void OnDeleted(Vehicle car)
        {
            vehicleList.Remove(car);
        }

        private void OnUpdate(object sender, float dt)
        {
            var rainRate = ServiceProvider.inst.settingsService.Settings.RainRate;
            if (!isActivated || rainRate <= 0f)
            {
                return;
            }

            currentTime += dt;
            if (currentTime > rainRate)
            {
                // The timer restarts at a random 0–2 s instead of zero, so with a rate of 5 s the
                // next car comes after 3 to 5 s.
                currentTime = MathHelper.RandomRange(0, 2);
                SpawnCar();
            }

            TouchVehicales();
        }

        private void TouchVehicales()
        {
            var vehiclePos = Game.Player.Character.Position.Z + 1;
            foreach (var vehicle in vehicleList)
            {
                // Cars at or below one unit above the player's height are pushed to a Y speed of
                // -18, and all others to -12. This happens only when the size of their Y speed is
                // below that value, so faster cars moving in either direction are left alone.
                if (vehicle.Position.Z <= vehiclePos && IsSpeedLower(vehicle.Velocity.Y, -18))
                {
                    vehicle.Velocity = new Vector3(vehicle.Velocity.X, -18, vehicle.Velocity.Z);
                }
                else if (IsSpeedLower(vehicle.Velocity.Y, -12))
                {
                    vehicle.Velocity = new Vector3(vehicle.Velocity.X, -12, vehicle.Velocity.Z);
                }
            }
        }

        private bool IsSpeedLower(float speed, float targetSpeed)
        {
            return Math.Abs(speed) < Math.Abs(targetSpeed);
        }
    }
}
