// Stands in for GTA V's .NET script hook (v3 API): peds, the player, their weapons, tasks and
// groups as plain data. Tasks are recorded by name; weapons are kept per ped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum ParachuteState { None = -1, Wearing, Deploying, Gliding, LandingOrFallingToDoom }
    public enum FiringPattern : uint { Default = 1, BurstFire = 2 }
    public enum DrivingStyle { Normal, AvoidTrafficExtremely }
    public enum EnterVehicleFlags { None = 0, AllowJacking = 8 }
    public enum Relationship { Respect = 0, Like = 1, Neutral = 3, Dislike = 4, Hate = 5 }
    public enum PedConfigFlagToggles { }
    public enum RagdollType { Normal = 0, StiffLegs = 1, NarrowLegs = 2, WideLegs = 3 }

    public sealed class Ped : Entity
    {
        public Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new TaskInvoker(this);
            Weapons = new WeaponCollection(this);
        }

        public TaskInvoker Task { get; }
        public WeaponCollection Weapons { get; }
        public int Armor { get; set; }
        public float MaxSpeed { get; set; } = 10f;
        public bool IsHuman => Model.IsHumanPed;
        public bool IsEnemy { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool CanRagdoll { get; set; } = true;
        public bool CanSwitchWeapons { get; set; } = true;
        public bool DropsEquippedWeaponOnDeath { get; set; } = true;
        public bool NeverLeavesGroup { get; set; }
        public bool CanBeDraggedOutOfVehicle { get; set; } = true;
        public bool CanBeKnockedOffBike { get; set; } = true;
        public bool BlocksAnyDamageButHasReactions { get; set; }
        public int Money { get; set; }
        public int RagdollTime { get; private set; }
        public bool IsRunning { get; set; }
        public bool IsSprinting { get; set; }
        public bool IsJumping { get; set; }
        public bool IsClimbing { get; set; }
        public bool IsFalling { get; set; }
        public bool IsGettingUp { get; set; }
        public bool IsGoingIntoCover { get; set; }
        public bool IsShooting { get; set; }
        public bool IsInParachuteFreeFall { get; set; }
        public ParachuteState ParachuteState { get; set; } = ParachuteState.None;
        public PedGroup PedGroup { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }
        public bool IsOnFoot => CurrentVehicle == null;
        public Vehicle LastVehicle { get; private set; }
        public VehicleSeat SeatIndex { get; private set; } = VehicleSeat.Any;
        public int BloodDamageClears { get; private set; }
        public Dictionary<int, bool> ConfigFlags { get; } = new Dictionary<int, bool>();

        /// <summary>The vehicle the ped sits in; setting it seats the ped as driver.</summary>
        public Vehicle CurrentVehicle
        {
            get => currentVehicle;
            set
            {
                if (value == null) { currentVehicle?.Occupants.Remove(SeatIndex); currentVehicle = null; return; }
                SetIntoVehicle(value, VehicleSeat.Driver);
            }
        }
        private Vehicle currentVehicle;

        public bool IsInVehicle() => currentVehicle != null;

        public bool IsInVehicle(Vehicle vehicle) => currentVehicle == vehicle;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            currentVehicle?.Occupants.Remove(SeatIndex);
            currentVehicle = vehicle;
            LastVehicle = vehicle;
            SeatIndex = seat == VehicleSeat.Any ? VehicleSeat.Driver : seat;
            vehicle.Occupants[SeatIndex] = this;
            Position = vehicle.Position;
        }

        public void Kill() { Health = 0; }

        public bool IsInCombatAgainst(Ped target) => Task.Tasks.Any(t => t.StartsWith("FightAgainst") && ReferenceEquals(t.Target, target));

        /// <summary>
        /// Both this and ClearVisibleDamage only count calls in BloodDamageClears; no damage state
        /// exists here, while the script hook clears the ped's blood and visible damage in the
        /// game.
        /// </summary>
        public void ClearBloodDamage() { BloodDamageClears++; }

        public void ClearVisibleDamage() { BloodDamageClears++; }

        public void SetConfigFlag(PedConfigFlagToggles flag, bool value) { ConfigFlags[(int)flag] = value; }

        public void SetConfigFlag(int flag, bool value) { ConfigFlags[flag] = value; }

        public bool Ragdoll(int duration = -1, RagdollType type = RagdollType.Normal)
        {
            RagdollTime = duration;
            return CanRagdoll;
        }
    }

    /// <summary>Tasks given to a ped, newest last; clearing empties the list.</summary>
    public class TaskInvoker
    {
        private readonly Ped ped;

        public TaskInvoker(Ped ped) { this.ped = ped; }

        public List<PedTask> Tasks { get; } = new List<PedTask>();

        private void Add(string name, object target = null) { Tasks.Add(new PedTask(name, target)); }

        /// <summary>
        /// Both clear calls only empty Tasks; in the game the immediate one also stops the ped's
        /// current animation at once.
        /// </summary>
        public void ClearAll() { Tasks.Clear(); }
        public void ClearAllImmediately() { Tasks.Clear(); }
        /// <summary>
        /// Each task call only appends its name and target to Tasks, and the ped does not act;
        /// radius, timeout, duration, firing pattern, seat, speed, style and flags are dropped,
        /// where the script hook passes them to the game's task natives.
        /// </summary>
        public void Jump() { Add(nameof(Jump)); }
        public void FightAgainst(Ped target) { Add(nameof(FightAgainst), target); }
        public void FightAgainstHatedTargets(float radius) { Add(nameof(FightAgainstHatedTargets)); }
        public void RunTo(Vector3 position, bool ignorePaths = false, int timeout = -1) { Add(nameof(RunTo), position); }
        public void ShootAt(Vector3 position, int duration = -1, FiringPattern pattern = FiringPattern.Default) { Add(nameof(ShootAt), position); }
        public void ShootAt(Ped target, int duration = -1, FiringPattern pattern = FiringPattern.Default) { Add(nameof(ShootAt), target); }
        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat = VehicleSeat.Any, int timeout = -1, float speed = 1f, EnterVehicleFlags flag = EnterVehicleFlags.None) { Add(nameof(EnterVehicle), vehicle); }
        public void DriveTo(Vehicle vehicle, Vector3 target, float radius, float speed, DrivingStyle style = DrivingStyle.Normal) { Add(nameof(DriveTo), target); }
    }

    public class PedTask
    {
        public PedTask(string name, object target) { Name = name; Target = target; }

        public string Name { get; }
        public object Target { get; }

        public bool StartsWith(string name) => Name.StartsWith(name);
    }

    public class Weapon
    {
        public Weapon(WeaponHash hash, int ammo) { Hash = hash; Ammo = ammo; }

        public WeaponHash Hash { get; }
        public int Ammo { get; set; }
        public int AmmoInClip { get; set; }
        public int MaxAmmo { get; set; } = 9999;
        public string DisplayName => Hash.ToString();
        public List<WeaponComponent> Components { get; } = new List<WeaponComponent>();
    }

    public class WeaponCollection : IEnumerable<Weapon>
    {
        private readonly Ped owner;
        private readonly Dictionary<WeaponHash, Weapon> weapons = new Dictionary<WeaponHash, Weapon>();

        public WeaponCollection(Ped owner)
        {
            this.owner = owner;
            Current = new Weapon(WeaponHash.Unarmed, 0);
        }

        public Weapon Current { get; private set; }
        public int Count => weapons.Count;
        public Weapon BestWeapon => weapons.Values.OrderByDescending(w => w.Ammo).FirstOrDefault() ?? Current;

        public Weapon this[WeaponHash hash] => weapons.TryGetValue(hash, out var w) ? w : null;

        public bool HasWeapon(WeaponHash hash) => weapons.ContainsKey(hash);

        /// <summary>The game knows every weapon hash, listed here or not.</summary>
        public bool IsWeaponValid(WeaponHash hash) => true;

        public Weapon Give(WeaponHash hash, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            if (!weapons.TryGetValue(hash, out var weapon))
                weapons[hash] = weapon = new Weapon(hash, 0);
            // isAmmoLoaded is ignored, and ammo only adds to the stored count, with no cap at
            // MaxAmmo as the game applies.
            weapon.Ammo += ammo;
            if (equipNow) Current = weapon;
            return weapon;
        }

        public bool Select(Weapon weapon) => weapon != null && Select(weapon.Hash);

        public bool Select(WeaponHash hash)
        {
            if (hash == WeaponHash.Unarmed) { Current = new Weapon(WeaponHash.Unarmed, 0); return true; }
            if (!weapons.TryGetValue(hash, out var weapon)) return false;
            Current = weapon;
            return true;
        }

        public void RemoveAll()
        {
            weapons.Clear();
            Current = new Weapon(WeaponHash.Unarmed, 0);
        }

        public IEnumerator<Weapon> GetEnumerator() => weapons.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WeaponComponent
    {
        public WeaponComponent(WeaponComponentHash hash) { ComponentHash = hash; }

        public WeaponComponentHash ComponentHash { get; }
        public bool Active { get; set; }
    }

    public enum WeaponComponentHash : uint { Invalid = 0 }

    public struct WeaponAsset
    {
        public WeaponAsset(WeaponHash hash) { Hash = (int)hash; }

        public WeaponAsset(int hash) { Hash = hash; }

        public int Hash { get; }
    }

    public class PedGroup
    {
        private static int lastHandle;

        public PedGroup() { Handle = ++lastHandle; }

        public int Handle { get; }
        public List<Ped> Members { get; } = new List<Ped>();
        public int MemberCount => Members.Count;

        /// <summary>
        /// The leader flag is ignored: the ped is only listed and pointed at this group, while the
        /// script hook makes it the leader when the flag is set.
        /// </summary>
        public void Add(Ped ped, bool leader) { Members.Add(ped); ped.PedGroup = this; }
    }

    public struct RelationshipGroup
    {
        public RelationshipGroup(int hash) { Hash = hash; }

        public int Hash { get; }

        public static implicit operator RelationshipGroup(int hash) => new RelationshipGroup(hash);

        public void SetRelationshipBetweenGroups(RelationshipGroup other, Relationship relationship, bool bidirectionally = false)
        {
            World.Relationships[(Hash, other.Hash)] = relationship;
            if (bidirectionally) World.Relationships[(other.Hash, Hash)] = relationship;
        }
    }

    public sealed class Player
    {
        public Player(Ped character) { Character = character; }

        public int Handle => 0;
        public bool IsAlive => !IsDead;

        public Ped Character { get; internal set; }
        public int Money { get; set; }
        public int WantedLevel { get; set; }
        public int MaxArmor { get; set; } = 100;
        public bool IsDead => Character.IsDead;
        public bool CanControlCharacter { get; set; } = true;
        public bool IgnoredByEveryone { get; set; }
        public bool IgnoredByPolice { get; set; }
        public Vehicle LastVehicle => Character.LastVehicle;

        /// <summary>What the Set...ThisFrame calls asked for on the latest frame.</summary>
        public float RunSpeedMultiplier { get; private set; } = 1f;
        public float SwimSpeedMultiplier { get; private set; } = 1f;
        /// <summary>
        /// Nothing resets these each frame, so a flag stays in ThisFrame and a multiplier keeps its
        /// value until set again, unlike the game, where each such call lasts one frame.
        /// </summary>
        public HashSet<string> ThisFrame { get; } = new HashSet<string>();

        public void SetRunSpeedMultThisFrame(float mult) { RunSpeedMultiplier = mult; }
        public void SetSwimSpeedMultThisFrame(float mult) { SwimSpeedMultiplier = mult; }
        public void SetSuperJumpThisFrame() { ThisFrame.Add("SuperJump"); }
        public void SetExplosiveAmmoThisFrame() { ThisFrame.Add("ExplosiveAmmo"); }
        public void SetExplosiveMeleeThisFrame() { ThisFrame.Add("ExplosiveMelee"); }
        public void SetFireAmmoThisFrame() { ThisFrame.Add("FireAmmo"); }

        /// <summary>Swaps the player's ped for a new one of that model at the same place.</summary>
        public bool ChangeModel(Model model)
        {
            if (!model.IsValid) return false;
            var old = Character;
            Character = new Ped(model, old.Position) { Heading = old.Heading };
            World.Entities.Add(Character);
            World.Entities.Remove(old);
            return true;
        }
    }
}

namespace GTA.NaturalMotion
{
    /// <summary>Ragdoll behaviour messages; scripts name the namespace but send none.</summary>
    public abstract class Message { }
}
