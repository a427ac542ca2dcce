// Stands in for GTA V's .NET script hook (v3 API): the game's entities as plain data. Nothing
// moves by itself; forces, tasks and weapons are recorded so a run can read what a script did.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum ForceType { MinForce, MaxForceRot, MinForce2, MaxForceRot2, ForceNoRot, ForceRotPlusForce }

    public abstract class Entity
    {
        private static int lastHandle;

        protected Entity(Model model, Vector3 position)
        {
            // Handles count up from 1 across all entity kinds and are never reused, unlike the
            // game's.
            Handle = ++lastHandle;
            Model = model;
            Position = position;
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public Vector3 Position { get; set; }
        public Vector3 PositionNoOffset { get => Position; set => Position = value; }
        public Vector3 Rotation { get; set; }
        public Quaternion Quaternion { get; set; }
        public Vector3 Velocity { get; set; }
        public float Speed => Velocity.Length();
        public float Heading { get; set; }
        public int Health { get; set; } = 200;
        public int MaxHealth { get; set; } = 200;
        public bool IsDead => Health <= 0;
        public bool IsAlive => !IsDead;
        public bool IsPersistent { get; set; }
        public bool IsPositionFrozen { get; set; }
        public bool IsInvincible { get; set; }
        public bool IsBulletProof { get; set; }
        public bool IsFireProof { get; set; }
        public bool IsExplosionProof { get; set; }
        public bool IsCollisionProof { get; set; }
        public bool IsMeleeProof { get; set; }
        public bool IsSteamProof { get; set; }
        public bool IsSmokeProof { get; set; }
        public bool HasGravity { get; set; } = true;
        public bool HasCollided { get; set; }
        public bool IsInAir => HeightAboveGround > 1f;
        public bool IsInWater { get; set; }
        public int Opacity { get; set; } = 255;
        public int LodDistance { get; set; } = 100;
        /// <summary>
        /// Height is measured from one flat ground level for the whole world, not from the ground
        /// under the entity as in the game; IsInAir and IsOnAllWheels rest on it.
        /// </summary>
        public float HeightAboveGround => Position.Z - World.GroundHeight;
        public Entity AttachedTo { get; private set; }
        public List<(Vector3 force, Vector3 offset, ForceType type, bool relative)> Forces { get; } = new List<(Vector3, Vector3, ForceType, bool)>();

        /// <summary>Unit vector the entity faces, from its heading (0 faces north, +Y).</summary>
        public Vector3 ForwardVector
        {
            get
            {
                // The vector is built from the heading alone, so it never tilts with pitch as the
                // game's does; heading 90 gives about (-1, 0, 0), west.
                double a = Heading * System.Math.PI / 180.0;
                return new Vector3(-(float)System.Math.Sin(a), (float)System.Math.Cos(a), 0f);
            }
        }

        public Vector3 RightVector => new Vector3(ForwardVector.Y, -ForwardVector.X, 0f);

        public Vector3 GetOffsetPosition(Vector3 offset) => Position + RightVector * offset.X + ForwardVector * offset.Y + new Vector3(0f, 0f, offset.Z);

        public bool Exists() => World.Entities.Contains(this);

        public virtual void Delete()
        {
            World.Entities.Remove(this);
        }

        public void MarkAsNoLongerNeeded() { IsPersistent = false; }

        public bool IsInRange(Vector3 position, float range) => Position.DistanceTo(position) <= range;

        public bool IsAttached() => AttachedTo != null;

        /// <summary>
        /// The position is copied once, so the entity stays put when the other one moves later,
        /// unlike an attachment in the game.
        /// </summary>
        public void AttachTo(Entity entity, Vector3 position = default, Vector3 rotation = default)
        {
            AttachedTo = entity;
            Position = entity.Position + position;
            Rotation = rotation;
        }

        public void Detach() { AttachedTo = null; }

        public void ApplyForce(Vector3 direction, Vector3 rotation = default, ForceType forceType = ForceType.MaxForceRot)
        {
            Forces.Add((direction, rotation, forceType, false));
        }

        public void ApplyForceRelative(Vector3 direction, Vector3 rotation = default, ForceType forceType = ForceType.MaxForceRot)
        {
            Forces.Add((direction, rotation, forceType, true));
        }

        public Entity NoCollisionWith { get; private set; }

        public void SetNoCollision(Entity entity, bool toggle) { NoCollisionWith = toggle ? null : entity; }

        public static bool operator ==(Entity a, Entity b) => ReferenceEquals(a, b) || (a is object && b is object && a.Handle == b.Handle);
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public override bool Equals(object obj) => obj is Entity e && e.Handle == Handle;
        public override int GetHashCode() => Handle;
    }

    public sealed class Prop : Entity
    {
        public Prop(Model model, Vector3 position) : base(model, position) { }
    }

    public enum VehicleSeat { Any = -2, Driver = -1, Passenger = 0, LeftRear = 1, RightRear = 2 }

    public enum VehicleLockStatus { None, Unlocked, Locked }

    public sealed class Vehicle : Entity
    {
        public Vehicle(Model model, Vector3 position) : base(model, position)
        {
            Mods = new VehicleModCollection();
            // Every vehicle gets four doors and four wheels, whatever its model.
            Doors = Enumerable.Range(0, 4).Select(i => new VehicleDoor()).ToArray();
            Wheels = new VehicleWheelCollection();
        }

        public VehicleModCollection Mods { get; }
        public VehicleDoor[] Doors { get; }
        public VehicleWheelCollection Wheels { get; }
        public float EngineHealth { get; set; } = 1000f;
        public bool CanTiresBurst { get; set; } = true;
        public bool CanBeVisiblyDamaged { get; set; } = true;
        public bool IsUndriveable { get; set; }
        public bool IsBurnoutForced { get; set; }
        public bool IsOnAllWheels => HeightAboveGround < 1f;
        public VehicleLockStatus LockStatus { get; set; }
        public bool IsExploded { get; private set; }
        public Prop PropCollidingWith { get; set; }
        public Dictionary<VehicleSeat, Ped> Occupants { get; } = new Dictionary<VehicleSeat, Ped>();
        public int PassengerCount => Occupants.Keys.Count(s => s != VehicleSeat.Driver);
        public Ped Driver => GetPedOnSeat(VehicleSeat.Driver);
        public bool IsEngineRunning { get; set; }
        public bool IsDamaged => Health < MaxHealth || EngineHealth < 1000f;
        public List<Entity> Touching { get; } = new List<Entity>();

        public bool IsSeatFree(VehicleSeat seat) => GetPedOnSeat(seat) == null;

        public bool IsTouching(Entity entity) => Touching.Contains(entity);

        public Ped GetPedOnSeat(VehicleSeat seat) => Occupants.TryGetValue(seat, out var ped) ? ped : null;

        /// <summary>
        /// Only state changes: there is no blast, and occupants and nearby entities are unharmed,
        /// unlike in the game.
        /// </summary>
        public void Explode()
        {
            IsExploded = true;
            Health = 0;
            EngineHealth = -4000f;
        }

        public void Repair()
        {
            IsExploded = false;
            Health = MaxHealth;
            EngineHealth = 1000f;
            foreach (var wheel in Wheels) wheel.IsBursted = false;
        }
    }

    public class VehicleModCollection
    {
        public string LicensePlate { get; set; } = "";
        public System.Drawing.Color CustomPrimaryColor { get; set; }
        public System.Drawing.Color CustomSecondaryColor { get; set; }
    }

    public class VehicleDoor
    {
        public bool CanBeBroken { get; set; } = true;
        public bool IsOpen { get; private set; }

        public void Close(bool instantly = false) { IsOpen = false; }
    }

    public class VehicleWheel
    {
        public bool IsBursted { get; internal set; }

        public void Burst() { IsBursted = true; }
    }

    public class VehicleWheelCollection : List<VehicleWheel>
    {
        public VehicleWheelCollection() : base(Enumerable.Range(0, 4).Select(i => new VehicleWheel())) { }
    }

    public class Camera
    {
        private static int lastHandle;

        internal static readonly Camera Gameplay = new Camera();

        private Camera() { }

        public Camera(Vector3 position, Vector3 rotation, float fieldOfView)
        {
            Handle = ++lastHandle;
            Position = position;
            Rotation = rotation;
            FieldOfView = fieldOfView;
        }

        public int Handle { get; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
        public float FieldOfView { get; set; }
        public bool IsActive { get; set; }

        public bool Exists() => World.Cameras.Contains(this);

        public void Delete()
        {
            World.Cameras.Remove(this);
            if (World.RenderingCamera == this) World.RenderingCamera = null;
            IsActive = false;
        }
    }
}
