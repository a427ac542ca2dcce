// Stands in for GTA V's .NET script hook (v3 API): the world as plain data: the entities that
// exist, cameras, weather, time of day, explosions and bullets. The ground is flat at
// GroundHeight; a ray meets it or nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum Weather { Unknown = -1, ExtraSunny, Clear, Clouds, Smog, Foggy, Overcast, Raining, ThunderStorm, Clearing, Neutral, Snowing, Blizzard, Snowlight, Christmas, Halloween }
    public enum ExplosionType { Grenade = 0, Boat = 14, Train = 38 }
    [Flags] public enum IntersectFlags { Map = 1, Vehicles = 2, Peds = 4, Objects = 16, Everything = -1 }

    public struct RaycastResult
    {
        public RaycastResult(bool didHit, Vector3 hitPosition) { DidHit = didHit; HitPosition = hitPosition; }

        /// <summary>Only the flat ground is hit here, never an entity.</summary>
        public Entity HitEntity => null;

        public bool DidHit { get; }
        public Vector3 HitPosition { get; }
    }

    public static class World
    {
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<Camera> Cameras = new List<Camera>();
        public static readonly List<(Vector3 position, ExplosionType type, float radius)> Explosions = new List<(Vector3, ExplosionType, float)>();
        public static readonly List<(Vector3 from, Vector3 to, int damage)> Bullets = new List<(Vector3, Vector3, int)>();
        public static readonly Dictionary<(int, int), Relationship> Relationships = new Dictionary<(int, int), Relationship>();
        public static float GroundHeight = 0f;

        public static Weather Weather { get; set; } = Weather.ExtraSunny;
        public static TimeSpan CurrentTimeOfDay { get; set; } = TimeSpan.FromHours(12);
        public static bool Blackout { get; set; }
        private static Camera renderingCamera;

        /// <summary>The scripted camera rendering; with none, the gameplay camera (handle 0).</summary>
        public static Camera RenderingCamera
        {
            get => renderingCamera ?? Camera.Gameplay;
            set
            {
                if (renderingCamera != null) renderingCamera.IsActive = false;
                renderingCamera = value;
                if (value != null) value.IsActive = true;
            }
        }

        public static int VehicleCapacity { get; set; } = 300;
        public static int PedCapacity { get; set; } = 256;
        public static int PropCapacity { get; set; } = 2300;
        public static int VehicleCount => Entities.OfType<Vehicle>().Count();
        public static int PedCount => Entities.OfType<Ped>().Count();
        public static int PropCount => Entities.OfType<Prop>().Count();

        private static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            return entity;
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f)
        {
            // A model of no known class may be a vehicle this stand-in does not list.
            if (!model.IsValid || model.IsPed || VehicleCount >= VehicleCapacity) return null;
            return Add(new Vehicle(model, position) { Heading = heading });
        }

        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
        {
            if (!model.IsValid || PedCount >= PedCapacity) return null;
            return Add(new Ped(model, position) { Heading = heading });
        }

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            if (!model.IsValid || PropCount >= PropCapacity) return null;
            if (placeOnGround) position.Z = GroundHeight;
            return Add(new Prop(model, position));
        }

        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fieldOfView)
        {
            var camera = new Camera(position, rotation, fieldOfView);
            Cameras.Add(camera);
            return camera;
        }

        public static RelationshipGroup AddRelationshipGroup(string name) => new RelationshipGroup(Game.GenerateHash(name));

        public static Ped[] GetAllPeds() => Entities.OfType<Ped>().ToArray();
        public static Vehicle[] GetAllVehicles() => Entities.OfType<Vehicle>().ToArray();

        private static T[] Nearby<T>(Vector3 position, float radius, Model[] models) where T : Entity =>
            Entities.OfType<T>().Where(e => e.IsInRange(position, radius) && (models.Length == 0 || models.Contains(e.Model))).ToArray();

        public static Entity[] GetNearbyEntities(Vector3 position, float radius) => Nearby<Entity>(position, radius, Array.Empty<Model>());
        public static Ped[] GetNearbyPeds(Vector3 position, float radius, params Model[] models) => Nearby<Ped>(position, radius, models);
        public static Ped[] GetNearbyPeds(Ped ped, float radius, params Model[] models) => Nearby<Ped>(ped.Position, radius, models).Where(p => p != ped).ToArray();
        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius, params Model[] models) => Nearby<Vehicle>(position, radius, models);
        public static Vehicle[] GetNearbyVehicles(Ped ped, float radius, params Model[] models) => Nearby<Vehicle>(ped.Position, radius, models);

        /// <summary>The nearest point of the flat ground below or above the position.</summary>
        public static Vector3 GetNextPositionOnSidewalk(Vector3 position) => new Vector3(position.X, position.Y, GroundHeight);

        public static Vector3 GetNextPositionOnStreet(Vector3 position, bool unoccupied = false) => new Vector3(position.X, position.Y, GroundHeight);

        public static RaycastResult Raycast(Vector3 source, Vector3 direction, float maxDistance, IntersectFlags options, Entity ignoreEntity = null)
        {
            // options and ignoreEntity are ignored, and only the plane at GroundHeight can be hit,
            // never map geometry or entities as in the game's shape test.
            var dir = direction.Normalized;
            if (dir.Z >= 0f || source.Z < GroundHeight) return new RaycastResult(false, Vector3.Zero);
            float distance = (source.Z - GroundHeight) / -dir.Z;
            return distance <= maxDistance ? new RaycastResult(true, source + dir * distance) : new RaycastResult(false, Vector3.Zero);
        }

        public static void AddExplosion(Vector3 position, ExplosionType type, float radius, float cameraShake, Ped owner = null, bool isAudible = true, bool isInvisible = false)
        {
            // Records the explosion only; nothing is damaged, and owner, camera shake, sound and
            // visibility are dropped.
            Explosions.Add((position, type, radius));
        }

        public static void ShootBullet(Vector3 sourcePosition, Vector3 targetPosition, Ped owner, WeaponAsset weaponAsset, int damage, float speed = -1f)
        {
            // Records the bullet only; no entity is hit or damaged, and owner, weapon and speed
            // are dropped.
            Bullets.Add((sourcePosition, targetPosition, damage));
        }

        /// <summary>
        /// Draws and records nothing, while the script hook draws the line for one frame.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class GameplayCamera
    {
        /// <summary>
        /// A fixed offset, 4 back along world Y and 1.5 up from the player's ped whatever its
        /// heading, not a real camera's position; Rotation changes nothing here.
        /// </summary>
        public static Vector3 Position => Game.Player.Character.Position + new Vector3(0f, -4f, 1.5f);
        public static Vector3 Rotation { get; set; }
        public static Vector3 Direction => Game.Player.Character.ForwardVector;
    }

    public static class Audio
    {
        public static readonly List<string> Played = new List<string>();

        public static int PlaySoundFrontend(string soundFile, string soundSet = null)
        {
            Played.Add(soundSet + "/" + soundFile);
            // The id is the count of sounds played so far, from 1 up, not a game sound id; no
            // sound plays.
            return Played.Count;
        }

        public static void ReleaseSound(int id) { }
    }
}

namespace GTA.Chrono
{
    public struct GameClockTime
    {
        public GameClockTime(TimeSpan time) { Time = time; }

        public TimeSpan Time { get; }

        public static GameClockTime FromHms(int hours, int minutes, int seconds) => new GameClockTime(new TimeSpan(hours, minutes, seconds));
    }

    public static class GameClock
    {
        public static GameClockTime TimeOfDay
        {
            get => new GameClockTime(World.CurrentTimeOfDay);
            set => World.CurrentTimeOfDay = value.Time;
        }
    }
}
