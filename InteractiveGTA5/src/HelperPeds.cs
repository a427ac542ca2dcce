/*
 * Spawns, configures and picks peds for a GTA V script. Init fills a lookup table from lowercase
 * names to ped model hashes. Each spawn method requests the model, frees room when the ped budget
 * check fails, creates the ped with one retry after removing more peds, registers it for later
 * despawn and attaches a particle effect. SpawnPed and SpawnEnemy build on SpawnPedAroundPos using
 * the player's position. The two random pickers filter nearby peds and hand the rest to a shared
 * random chooser.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using static InteractiveGTA5.HashExtention;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGTA5
{
    public class HelperPeds
    {
        /// <summary>
        /// Model list that PedIsAnimal checks, so these peds are skipped by the random pickers.
        /// </summary>
        public static GTA.PedHash[] Animals =
        {
            PedHash.Boar,
            PedHash.Cat,
            PedHash.ChickenHawk,
            PedHash.Chimp,
            PedHash.Chop,
            PedHash.Cormorant,
            PedHash.Cow,
            PedHash.Coyote,
            PedHash.Crow,
            PedHash.Deer,
            PedHash.Dolphin,
            PedHash.Fish,
            PedHash.Hen,
            PedHash.HammerShark,
            PedHash.Humpback,
            PedHash.Husky,
            PedHash.KillerWhale,
            PedHash.MountainLion,
            PedHash.Pig,
            PedHash.Pigeon,
            PedHash.Poodle,
            PedHash.Pug,
            PedHash.Rabbit,
            PedHash.Rat,
            PedHash.Retriever,
            PedHash.Rhesus,
            PedHash.Rottweiler,
            PedHash.Seagull,
            PedHash.Shepherd,
            PedHash.Stingray,
            PedHash.TigerShark,
            PedHash.Westy
        };

        public enum PedComponents
        {
            Face = 0,
            Head = 1,
            Hair = 2,
            Torso = 3,
            Legs = 4,
            Hands = 5,
            Shoes = 6,
            Special1 = 7,
            Special2 = 8,
            Special3 = 9,
            Textures = 10,
            Torso2 = 11
        }

        /// <summary>
        /// Stays empty until Init runs, and its keys are lowercase names, so callers must lowercase
        /// a name before looking it up.
        /// </summary>
        public static Dictionary<string, PedHash> PedHashes { get; } = new Dictionary<string, PedHash>();

        public static void Init()
        {
            // The ContainsKey check means Add never throws on a repeated name, and a second call
            // to Init adds nothing.
            foreach (PedHash _hash in Enum.GetValues(typeof(PedHash)))
            {
                string _name = _hash.ToString().ToLowerInvariant();
                if (!PedHashes.ContainsKey(_name))
                    PedHashes.Add(_name, _hash);
            }

            // Names already taken by PedHash keep their PedHash value, so FixedPedHash only
            // supplies names PedHash lacks; the cast carries the underlying integer over.
            foreach (FixedPedHash _fHash in Enum.GetValues(typeof(FixedPedHash)))
            {
                string _name = _fHash.ToString().ToLowerInvariant();
                if (!PedHashes.ContainsKey(_name))
                    PedHashes.Add(_name, (PedHash)_fHash);
            }
        }

        /// <summary>
        /// Returns null when the model fails to load within 1000 ms or when both creation attempts
        /// fail. With the defaults, the ped stands 5 units ahead of the player and faces 90 degrees
        /// off the player's heading.
        /// </summary>
        public static Ped SpawnPedForward(PedHash hash, float forwardOffset = 5f, float additionalHeading = 90f, bool isAddInMarkList = true)
        {
            Ped _pedPlayer = Game.Player.Character;
            Model model = new Model(hash);
            if (!model.Request(1000))
            {
                Tools.LogError("error, can't load model");
                return null;
            }

            // A failed budget check only triggers the removal of 20 peds; spawning goes ahead
            // either way.
            if (!Tools.IsCanSpawnPed())
            {
                Tools.ForceRemovePedsByCount(20);
            }

            float _heading = _pedPlayer.Heading;
            // The forward vector is scaled by the offset, so with an offset of 5 the point is 5
            // units straight ahead of the player.
            Vector3 _pos = _pedPlayer.Position + _pedPlayer.ForwardVector * forwardOffset;
            Ped _ped = World.CreatePed(model, _pos, _heading + additionalHeading);

            // A failed first attempt removes 10 more peds and tries again once at the same spot.
            if (!Tools.IsValidSpawnedEntity(_ped))
            {
                Tools.ForceRemovePedsByCount(10);
                _ped = World.CreatePed(model, _pos, _heading + additionalHeading);
            }

            // The retry may still fail, so a null or zero-handle ped is rejected here and the model
            // released before returning.
            if (!Tools.IsValidSpawnedEntity(_ped))
            {
                model.MarkAsNoLongerNeeded();
                Tools.LogError("error ped limit, can't spawn");
                return null;
            }

            if (isAddInMarkList)
            {
                Tools.AddPedToDespawnTrackList(_ped);
            }
            // Released only after a ped exists; a failed model load returns before this point.
            model.MarkAsNoLongerNeeded();
            HelperFX.CreatePTFX("scr_rcbarry1", "scr_alien_disintegrate", _ped, Vector3.Zero, Vector3.Zero, 1f, -1);

            return _ped;
        }

        /// <summary>
        /// Places the ped at a random point on a ring around basePos. For example, min 10, max 30
        /// and a draw of 0.5 give a radius of 20, and the angle falls anywhere from 0 to 360
        /// degrees.
        /// </summary>
        public static Ped SpawnPedAroundPos(PedHash hash, Vector3 basePos, float minRadius, float maxRadius, float offsetZ = 0f, bool isNeedMark = true, bool isLongRemove = false)
        {
            Model model = new Model(hash);

            if (!model.Request(2000))
            {
                Tools.LogError("error, can't load model");
                return null;
            }

            if (!Tools.IsCanSpawnPed())
            {
                Tools.ForceRemovePedsByCount(20);
            }

            double _angle = 360D * Tools.rnd.NextDouble();
            double _radius = minRadius + (maxRadius - minRadius) * Tools.rnd.NextDouble();
            Vector3 _spawnPos = HelperCoords.PointOnCircle(basePos, (float)_radius, (float)_angle);

            // Snaps to a sidewalk point within 1 unit. Failing that, it snaps to a street point
            // within 1 unit. Otherwise the raw ring point is kept.
            Vector3 _posForveh = World.GetNextPositionOnSidewalk(_spawnPos);
            if (_posForveh.DistanceTo(_spawnPos) > 1f)
            {
                _posForveh = World.GetNextPositionOnStreet(_spawnPos, false);
                if (_posForveh.DistanceTo(_spawnPos) < 1f)
                    _spawnPos = _posForveh;
            }
            else
            {
                _spawnPos = _posForveh;
            }

            // The ped always starts at heading 0, raised by offsetZ above the chosen point.
            Ped veh = World.CreatePed(model, _spawnPos + new Vector3(0f, 0f, offsetZ), 0f);

            if (!Tools.IsValidSpawnedEntity(veh))
            {
                Tools.ForceRemovePedsByCount(10);
                veh = World.CreatePed(model, _spawnPos + new Vector3(0f, 0f, offsetZ), 0f);
            }

            if (!Tools.IsValidSpawnedEntity(veh))
            {
                Tools.LogError("error, can't spawn ped");
                return null;
            }

            // With isNeedMark false the ped goes on neither list; isLongRemove picks the long
            // despawn list over the normal one.
            if (isNeedMark)
            {
                if (isLongRemove)
                    Tools.AddPedToLongDespawnTrackList(veh);
                else
                    Tools.AddPedToDespawnTrackList(veh);
            }
            HelperFX.CreatePTFX("scr_rcbarry1", "scr_alien_disintegrate", veh, Vector3.Zero, Vector3.Zero, 1f, -1);
            model.MarkAsNoLongerNeeded();

            return veh;
        }

        public static Ped SpawnPed(PedHash hash, float minRadius, float maxRadius, float offsetZ = 0f, bool isNeedMark = true, bool isLongRemove = false)
        {
            Ped _pedPlayer = Game.Player.Character;

            return SpawnPedAroundPos(hash, _pedPlayer.Position, minRadius, maxRadius, offsetZ, isNeedMark, isLongRemove);
        }

        /// <summary>
        /// Returns null when spawning fails. The group name is hashed into the relationship group,
        /// and the ped is set to fight the player.
        /// </summary>
        public static Ped SpawnEnemy(PedHash hash, float minRange, float maxRange, string group = "GANG_1")
        {
            Ped ped = SpawnPed(hash, minRange, maxRange, 0f, true, false);
            if (ped == null)
            {
                Tools.LogError("error ped limit, can't spawn");
                return null;
            }
            // Tasks are cleared first so that the fight task given below is the ped's only task.
            ped.Task.ClearAll();
            Ped player = Game.Player.Character;

            ped.NeverLeavesGroup = true;
            int groupEnemy = Game.GenerateHash(group);
            ped.RelationshipGroup = groupEnemy;
            ped.IsEnemy = true;
            ped.DropsEquippedWeaponOnDeath = false;
            ped.CanSwitchWeapons = false;
            // Blocking non-temporary events keeps the ped from reacting to its surroundings. Zero
            // flee attributes and a combat ability of 100 make it stay and fight.
            Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, ped.Handle, 1);
            Function.Call(Hash.TASK_SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, ped.Handle, 1);
            Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, ped.Handle, 0, 0);
            Function.Call(Hash.SET_PED_COMBAT_ABILITY, ped.Handle, 100);
            ped.Task.FightAgainst(player);
            // Set after FightAgainst so the ped keeps that task.
            ped.AlwaysKeepTask = true;
            return ped;
        }

        /// <summary>
        /// Task calls made inside actions are recorded into the open sequence. The order matters:
        /// open, record, set repeat, close, hand to the ped, then clear the sequence id.
        /// </summary>
        public static unsafe void SetTask(Ped ped, Action actions, bool isRepeat = true)
        {
            int seq = 0;
            // The native writes the new sequence id through this pointer, which is why the method
            // is unsafe.
            Function.Call(Hash.OPEN_SEQUENCE_TASK, (void*)&seq);
            actions();
            Function.Call(Hash.SET_SEQUENCE_TO_REPEAT, seq, isRepeat);
            Function.Call(Hash.CLOSE_SEQUENCE_TASK, seq);
            Function.Call(Hash.TASK_PERFORM_SEQUENCE, ped, seq);
            Function.Call(Hash.CLEAR_SEQUENCE_TASK, (void*)&seq);
        }

        public static void GiveWeaponToPed(Ped ped, WeaponHash hash, int ammo)
        {
            // If the ped already holds the weapon, only ammo is added. Otherwise the weapon is
            // given with both flags set to true.
            if (ped.Weapons.HasWeapon(hash))
            {
                Function.Call(Hash.ADD_AMMO_TO_PED, ped.Handle, (int)hash, ammo);
            }
            else
            {
                ped.Weapons.Give(hash, ammo, true, true);
            }
        }

        public static bool PedIsAnimal(Ped ped)
        {
            // Either test alone is enough, so listed models and any non-human ped both count as
            // animals.
            return Animals.Contains((PedHash)ped.Model.Hash) || ped.IsHuman == false;
        }

        /// <summary>
        /// Skips the player, persistent peds, dead peds, handles in customIgnore and animals.
        /// Returns null when nothing is left.
        /// </summary>
        public static Ped GetRandomPed(float range, List<int> customIgnore = null)
        {
            Ped player = Game.Player.Character;
            Ped[] listPeds = World.GetNearbyPeds(player.Position, range);
            List<Ped> newList = new List<Ped>();
            foreach (Ped ped in listPeds)
            {
                if (ped == player || ped.IsPersistent || ped.IsDead || (customIgnore != null && customIgnore.Contains(ped.Handle)))
                    continue;
                if (PedIsAnimal(ped))
                    continue;
                newList.Add(ped);
            }
            listPeds = newList.ToArray();
            if (listPeds.Length < 1)
                return null;

            return HelperEntities.GetRandomObj(listPeds) as Ped;
        }

        /// <summary>
        /// Same filters as GetRandomPed, and it also skips any ped sitting in a vehicle.
        /// </summary>
        public static Ped GetRandomPedNoVeh(float range, List<int> customIgnore = null)
        {
            Ped player = Game.Player.Character;
            Ped[] listPeds = World.GetNearbyPeds(player.Position, range);
            List<Ped> newList = new List<Ped>();
            foreach (Ped ped in listPeds)
            {
                if (ped == player || ped.IsPersistent || ped.IsDead || (customIgnore != null && customIgnore.Contains(ped.Handle)))
                    continue;
                if (PedIsAnimal(ped))
                    continue;
                if (ped.IsInVehicle())
                    continue;
                newList.Add(ped);
            }
            listPeds = newList.ToArray();
            if (listPeds.Length < 1)
                return null;

            return HelperEntities.GetRandomObj(listPeds) as Ped;
        }
    }
}
